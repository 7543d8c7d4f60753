/*
 * Turns a WPF Grid into an image-based toggle button that redraws itself by replacing its children
 * with one Image and, when Content is set, a TextBlock laid over it. The image comes from the
 * enabled, checked, mouse-over or disabled sources, depending on the current state. A mouse press
 * records the value IsChecked should take, and the release commits it through the IsChecked
 * setter, which raises Checked or Unchecked only on a real change; Click is then raised. Loaded,
 * IsEnabledChanged, the content setters and the mouse overrides all funnel into ShowStateImage.
 * XAML and bindings call SetValue directly and skip these CLR setters, so the Loaded redraw is
 * what first applies XAML-set values.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace CommonLibs
{
    public class UniversalButton : Grid
    {
        /// <summary>
        /// Same signature as RoutedEventHandler, but used for plain CLR events, so these events do
        /// not route through the element tree.
        /// </summary>
        public delegate void StateChangeHandler(object sender, RoutedEventArgs e);
        /// <summary>
        /// None of the image properties has a default, so an unset one is null, and ShowStateImage
        /// then keeps whatever is already shown.
        /// </summary>
        public static readonly DependencyProperty EnabledUncheckedProperty =
        DependencyProperty.Register("EnabledUnchecked", typeof(ImageSource), typeof(UniversalButton));
        public static readonly DependencyProperty EnabledCheckedProperty =
        DependencyProperty.Register("EnabledChecked", typeof(ImageSource), typeof(UniversalButton));
        public static readonly DependencyProperty EnabledMouseOverProperty =
        DependencyProperty.Register("EnabledMouseOver", typeof(ImageSource), typeof(UniversalButton));
        public static readonly DependencyProperty MouseOverInCheckedProperty =
        DependencyProperty.Register("MouseOverInChecked", typeof(ImageSource), typeof(UniversalButton));
        public static readonly DependencyProperty MouseOverInUncheckedProperty =
        DependencyProperty.Register("MouseOverInUnchecked", typeof(ImageSource), typeof(UniversalButton));
        public static readonly DependencyProperty DisabledProperty =
        DependencyProperty.Register("Disabled", typeof(ImageSource), typeof(UniversalButton));
        public static readonly DependencyProperty IsCheckedProperty =
        DependencyProperty.Register("IsChecked", typeof(bool), typeof(UniversalButton), new PropertyMetadata(default(bool)));
        public static readonly DependencyProperty ContentProperty =
        DependencyProperty.Register("Content", typeof(string), typeof(UniversalButton));
        /// <summary>
        /// The text defaults to 48 and ultra-bold; padding falls back to a zero Thickness.
        /// </summary>
        public static readonly DependencyProperty ContentSizeProperty =
        DependencyProperty.Register("ContentSize", typeof(double), typeof(UniversalButton), new PropertyMetadata(48.0));
        public static readonly DependencyProperty ContentWeightProperty =
        DependencyProperty.Register("ContentWeight", typeof(FontWeight), typeof(UniversalButton), new PropertyMetadata(FontWeights.UltraBold));
        public static readonly DependencyProperty ContentPaddingProperty =
        DependencyProperty.Register("ContentPadding", typeof(Thickness), typeof(UniversalButton));
        public static readonly DependencyProperty ContentHorizontalAlignmentProperty =
        DependencyProperty.Register("ContentHorizontalAlignment", typeof(HorizontalAlignment), typeof(UniversalButton), new PropertyMetadata(HorizontalAlignment.Center));
        /// <summary>
        /// ShowStateImage picks the text colour from the default, select or disable brush,
        /// according to IsEnabled and IsChecked.
        /// </summary>
        public static readonly DependencyProperty ContentDefaultBrushProperty =
        DependencyProperty.Register("ContentDefaultBrush", typeof(SolidColorBrush), typeof(UniversalButton));
        public static readonly DependencyProperty ContentMouseOverBrushProperty =
        DependencyProperty.Register("ContentMouseOverBrush", typeof(SolidColorBrush), typeof(UniversalButton));
        public static readonly DependencyProperty ContentSelectBrushProperty =
        DependencyProperty.Register("ContentSelectBrush", typeof(SolidColorBrush), typeof(UniversalButton));
        public static readonly DependencyProperty ContentDisableBrushProperty =
        DependencyProperty.Register("ContentDisableBrush", typeof(SolidColorBrush), typeof(UniversalButton));
        /// <summary>
        /// The value IsChecked takes on the next enabled mouse release; it is set on mouse enter
        /// and again on mouse press.
        /// </summary>
        private bool _isCheckedPreview;
        public UniversalButton()
        {
            // A non-null background lets the Grid receive mouse input over areas its children
            // leave empty.
            Background = Brushes.Transparent;
            // Goes through the setter, but the value stays false, so no event fires, and with no
            // image set yet nothing is drawn.
            IsChecked = false;
            Focusable = true;
            FocusVisualStyle = null;
            IsEnabledChanged += UniversalButton_IsEnabledChanged;
            // Deferred to Loaded so the first draw sees image and content values already applied
            // from markup.
            Loaded += UniversalButton_Loaded;
        }
        private void UniversalButton_Loaded(object sender, EventArgs e)
        {
            ShowStateImage();
        }
        public ImageSource EnabledUnchecked
        {
            get { return (ImageSource)GetValue(EnabledUncheckedProperty); }
            set { SetValue(EnabledUncheckedProperty, value); }
        }
        public ImageSource EnabledChecked
        {
            get { return (ImageSource)GetValue(EnabledCheckedProperty); }
            set { SetValue(EnabledCheckedProperty, value); }
        }
        public ImageSource EnabledMouseOver
        {
            get { return (ImageSource)GetValue(EnabledMouseOverProperty); }
            set { SetValue(EnabledMouseOverProperty, value); }
        }
        public ImageSource MouseOverInChecked
        {
            get { return (ImageSource)GetValue(MouseOverInCheckedProperty); }
            set { SetValue(MouseOverInCheckedProperty, value); }
        }
        public ImageSource MouseOverInUnchecked
        {
            get { return (ImageSource)GetValue(MouseOverInUncheckedProperty); }
            set { SetValue(MouseOverInUncheckedProperty, value); }
        }
        public ImageSource Disabled
        {
            get { return (ImageSource)GetValue(DisabledProperty); }
            set { SetValue(DisabledProperty, value); }
        }
        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set
            {
                // The old value is captured first so that an event fires only when the stored
                // value actually changes.
                bool wasChecked = IsChecked;
                SetValue(IsCheckedProperty, value);

                // Assigning true while already true raises nothing, but the image below is still
                // redrawn.
                if (IsChecked != wasChecked)
                {
                    if (value)
                    {
                        Checked?.Invoke(this, new RoutedEventArgs());
                    }
                    else
                    {
                        Unchecked?.Invoke(this, new RoutedEventArgs());
                    }
                }

                // While disabled, the Disabled image stays on screen; the new checked state shows
                // once IsEnabled turns true again.
                if (IsEnabled)
                {
                    ShowStateImage(IsChecked ? EnabledChecked : EnabledUnchecked);
                }
            }
        }
        public string Content
        {
            get { return (string)GetValue(ContentProperty); }
            set
            {
                SetValue(ContentProperty, value);
                // Rebuilds the children so the text change appears at once; if the current state
                // image is null, the old children stay.
                ShowStateImage();
            }
        }
        public double ContentSize
        {
            get { return (double)GetValue(ContentSizeProperty); }
            set
            {
                SetValue(ContentSizeProperty, value);
                ShowStateImage();
            }
        }
        public FontWeight ContentWeight
        {
            get { return (FontWeight)GetValue(ContentWeightProperty); }
            set
            {
                SetValue(ContentWeightProperty, value);
                ShowStateImage();
            }
        }
        public Thickness ContentPadding
        {
            get { return (Thickness)GetValue(ContentPaddingProperty); }
            set
            {
                SetValue(ContentPaddingProperty, value);
                ShowStateImage();
            }
        }
        public HorizontalAlignment ContentHorizontalAlignment
        {
            get { return (HorizontalAlignment)GetValue(ContentHorizontalAlignmentProperty); }
            set
            {
                SetValue(ContentHorizontalAlignmentProperty, value);
                ShowStateImage();
            }
        }
        public SolidColorBrush ContentDefaultBrush
        {
            get { return (SolidColorBrush)GetValue(ContentDefaultBrushProperty); }
            set { SetValue(ContentDefaultBrushProperty, value); }
        }
        public SolidColorBrush ContentMouseOverBrush
        {
            get { return (SolidColorBrush)GetValue(ContentMouseOverBrushProperty); }
            set { SetValue(ContentMouseOverBrushProperty, value); }
        }
        public SolidColorBrush ContentSelectBrush
        {
            get { return (SolidColorBrush)GetValue(ContentSelectBrushProperty); }
            set { SetValue(ContentSelectBrushProperty, value); }
        }
        public SolidColorBrush ContentDisableBrush
        {
            get { return (SolidColorBrush)GetValue(ContentDisableBrushProperty); }
            set { SetValue(ContentDisableBrushProperty, value); }
        }
        public event StateChangeHandler Checked;
        public event StateChangeHandler Unchecked;
        public event StateChangeHandler Click;
        /// <summary>
        /// Enabling or disabling switches between the Disabled image and the checked or unchecked
        /// image, and changes the text brush too.
        /// </summary>
        private void UniversalButton_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ShowStateImage();
        }
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);

            if (IsEnabled && Focusable)
            {
                // Set here as well as on press, so a release that follows an enter without a press
                // inside still toggles. Example: unchecked on enter gives a preview of true, and a
                // release then checks the button.
                _isCheckedPreview = !IsChecked;

                // Distinct hover images are used only when both are supplied; otherwise
                // EnabledMouseOver is shown for either state, and if that is null the image does
                // not change.
                if (MouseOverInChecked != null && MouseOverInUnchecked != null)
                {
                    ShowStateImage(IsChecked ? MouseOverInChecked : MouseOverInUnchecked);
                }
                else
                {
                    ShowStateImage(EnabledMouseOver);
                }
            }
        }
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);

            if (IsEnabled && Focusable)
            {
                // Restores the image for the current checked state, replacing any hover image.
                ShowStateImage(IsChecked ? EnabledChecked : EnabledUnchecked);
            }
        }
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);

            if (IsEnabled && Focusable)
            {
                // Recomputed on press because IsChecked may have been changed in code since the
                // pointer entered. Focus lets the element take keyboard focus; no key handling
                // exists here.
                _isCheckedPreview = !IsChecked;
                Focus();
            }
        }
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);

            if (IsEnabled && Focusable)
            {
                // Example: unchecked, press sets the preview to true, and release sets IsChecked
                // to true, which raises Checked and shows EnabledChecked before Click fires. Click
                // is raised on each enabled release, even when the state did not change.
                IsChecked = _isCheckedPreview;

                Click?.Invoke(this, new RoutedEventArgs());
            }
        }
        /// <summary>
        /// Public redraw for the current enabled and checked state; callers can use it after
        /// changing properties whose setters do not redraw, such as the brushes.
        /// </summary>
        public void ShowStateImage()
        {
            if (IsEnabled)
            {
                ShowStateImage(IsChecked ? EnabledChecked : EnabledUnchecked);
            }
            else
            {
                ShowStateImage(Disabled);
            }
        }
        /// <summary>
        /// A null source returns early, so the existing image and text are left as they were
        /// instead of being cleared.
        /// </summary>
        private void ShowStateImage(ImageSource src)
        {
            if (src == null)
            {
                return;
            }

            // Each call discards the old Image and TextBlock and builds new ones, so the children
            // never accumulate.
            Children.Clear();

            Children.Add(new Image()
            {
                Stretch = Stretch.Fill,
                Source = src
            });

            if (Content != null)
            {
                // Both children share the single Grid cell, so the text draws on top of the
                // stretched image, centred vertically. Text colour: disabled uses
                // ContentDisableBrush, checked uses ContentSelectBrush, and otherwise
                // ContentDefaultBrush.
                Children.Add(new TextBlock()
                {
                    Text = Content,
                    FontWeight = ContentWeight,
                    FontSize = ContentSize,
                    Foreground = IsEnabled ? IsChecked ? ContentSelectBrush : ContentDefaultBrush : ContentDisableBrush,
                    Padding = ContentPadding,
                    HorizontalAlignment = ContentHorizontalAlignment,
                    VerticalAlignment = VerticalAlignment.Center
                });
            }
        }
    }
}

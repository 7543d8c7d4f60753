using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace CommonLibs
{
    /// <summary>
    /// A toggle drawn with the host page's CheckButton and UncheckButton pictures (28 x 28).
    /// IsChecked binds two-way by default, as on every ToggleButton.
    /// </summary>
    public class CheckButton : ToggleButton
    {
        public CheckButton()
        {
            var image = new FrameworkElementFactory(typeof(Image), "image");
            image.SetValue(FrameworkElement.WidthProperty, 28.0);
            image.SetValue(FrameworkElement.HeightProperty, 28.0);
            image.SetResourceReference(Image.SourceProperty, "UncheckButton");
            var template = new ControlTemplate(typeof(CheckButton)) { VisualTree = image };
            var trigger = new Trigger { Property = IsCheckedProperty, Value = true };
            trigger.Setters.Add(new Setter(Image.SourceProperty, new DynamicResourceExtension("CheckButton"), "image"));
            template.Triggers.Add(trigger);
            Template = template;
            HorizontalAlignment = HorizontalAlignment.Left;
        }
    }
}

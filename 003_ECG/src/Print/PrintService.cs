/*
 * Lays out a study's report pages from its file and hands them to three outputs: the printer,
 * preview bitmaps, or a PDF. PrintOptions takes its values from the saved settings. The PDF path
 * reuses the preview bitmaps and embeds each as a JPEG.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using CommonLibs;
using Database;
using ECG.FileFormat;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace ECG.Print
{
    /// <summary>
    /// The print settings a report is drawn with.
    /// </summary>
    public class PrintOptions
    {
        /// <summary>
        /// Each property starts from the saved setting when an instance is made, so a PrintOptions
        /// is a snapshot; later setting changes do not reach an existing one.
        /// </summary>
        public int PaperSize { get; set; } = Properties.Settings.Default.pageSize;
        public bool MaskingHospital { get; set; } = Properties.Settings.Default.maskingHospital;
        public bool MaskingPatient { get; set; } = Properties.Settings.Default.maskingPatient;
        public bool HRVParameter { get; set; } = Properties.Settings.Default.printHRV;
        public bool Interpretation { get; set; } = Properties.Settings.Default.printInterpretation;
        public bool CapitalLetter { get; set; } = Properties.Settings.Default.printCapslock;
        public bool Comments { get; set; } = Properties.Settings.Default.printComments;
        public int Lead { get; set; } = Properties.Settings.Default.longtermLead;
        public SignalGainEnum Gain { get; set; } = (SignalGainEnum)Properties.Settings.Default.ecgGain;
    }

    /// <summary>
    /// Lays out a long-term study's report pages (DocumentLongterm, 30 strips of 20 s a page) or a
    /// resting study's page (DocumentResting) and prints them, renders them to bitmaps, or writes
    /// them to a PDF.
    /// </summary>
    public class PrintService
    {
        private readonly bool _isVet;

        public PrintService(bool isVet)
        {
            _isVet = isVet;
        }

        public static string AgeUnitString(AgeEnum unit)
        {
            return Utils.CalendarUnit(unit);
        }

        /// <summary>
        /// Prints the study's report pages on the printer the user picks.
        /// </summary>
        public void Print(StudyListItem item)
        {
            var dialog = new PrintDialog();
            // ShowDialog returns a nullable bool; anything but true, including a dialog closed
            // without choice, prints nothing.
            if (dialog.ShowDialog() != true)
            {
                return;
            }
            var document = new FixedDocument();
            foreach (var page in RenderPages(item.FileName))
            {
                // Each laid-out page goes into its own FixedPage of the same size, so the printed
                // page keeps the report's size.
                var fixedPage = new FixedPage { Width = page.Width, Height = page.Height };
                fixedPage.Children.Add(page);
                document.Pages.Add(new PageContent { Child = fixedPage });
            }
            dialog.PrintDocument(document.DocumentPaginator, Path.GetFileName(item.FileName));
        }

        public List<RenderTargetBitmap> MakePreviewBitmaps(FileListItem item)
        {
            var bitmaps = new List<RenderTargetBitmap>();
            foreach (var page in RenderPages(item.FileName))
            {
                bitmaps.Add(Utils.GetBitmapFrom(page));
            }
            return bitmaps;
        }

        /// <summary>
        /// Writes the study's report pages to a PDF, one page per report page.
        /// </summary>
        public void PrintToPDF(FileListItem item, string path)
        {
            using var document = new PdfDocument();
            foreach (var bitmap in MakePreviewBitmaps(item))
            {
                var encoder = new JpegBitmapEncoder { QualityLevel = 90 };
                encoder.Frames.Add(BitmapFrame.Create(bitmap));
                using var stream = new MemoryStream();
                encoder.Save(stream);
                // Rewinds the stream after encoding so XImage reads the JPEG from its start.
                stream.Position = 0;
                var page = document.AddPage();
                // Points are 1/72 inch and WPF pixels 1/96 inch, so a bitmap 1123 px wide gives a
                // page 842.25 pt wide, and the image fills the page exactly.
                page.Width = XUnit.FromPoint(bitmap.PixelWidth * 72.0 / 96.0);
                page.Height = XUnit.FromPoint(bitmap.PixelHeight * 72.0 / 96.0);
                using var graphics = XGraphics.FromPdfPage(page);
                using var image = XImage.FromStream(stream);
                graphics.DrawImage(image, 0, 0, page.Width.Point, page.Height.Point);
            }
            document.Save(path);
        }

        /// <summary>
        /// Lazy: the file is read only when enumeration starts, and each page is laid out as it is
        /// requested. All pages share one file and one options snapshot.
        /// </summary>
        private IEnumerable<DocumentLongterm> RenderPages(string fileName)
        {
            var file = new LongtermFile();
            using (var stream = File.OpenRead(fileName))
            {
                file.ReadStream(stream);
            }
            var options = new PrintOptions();
            var paper = Utils.GetPaperSizeLandscape(options.PaperSize);
            // One strip per 20 s and 30 strips a page. A 1-hour study gives 180 strips and (180 +
            // 29) / 30 = 6 pages. A 10-second one gives 1 strip and 1 page. A zero period still
            // yields one page.
            var strips = (int)Math.Ceiling(Utils.SecondsFrom(file.GetStudyInfo().Period) / 20.0);
            var total = Math.Max(1, (strips + 29) / 30);
            for (var page = 0; page < total; page++)
            {
                // A 10-second record gets the resting layout, which draws all its leads on the
                // single page.
                var document = file.GetStudyInfo().Period == RecordPeriodEnum._10S ? new DocumentResting() : new DocumentLongterm();
                document.File = file;
                document.Options = options;
                document.CurrentPage = page;
                document.TotalPages = total;
                document.IsVet = _isVet;
                document.Width = paper.Width;
                document.Height = paper.Height;
                // RenderPage fills the page before Measure, Arrange and UpdateLayout. That way the
                // visual is laid out at paper size when it is printed or rendered to a bitmap.
                document.RenderPage(page);
                document.Measure(paper);
                document.Arrange(new Rect(paper));
                document.UpdateLayout();
                yield return document;
            }
        }
    }
}

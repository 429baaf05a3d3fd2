/*
 * Turns specimen sheet snapshots into printed pages or an A4 PDF, and splits sample text into
 * chunks that fit a fixed text box. Each page snapshot becomes a laid-out WPF page sized to A4.
 * For printing, that page is scaled into the printer's printable area. For PDF, it is rasterized
 * to a temporary PNG at double resolution and drawn over a full A4 page. Both paths need at least
 * one page and share CreatePage, which must run measure and arrange before anything renders. The
 * paginator finds fitting chunks by binary search over rune boundaries, then backs up to
 * whitespace.
 */
using PdfSharp;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using FontWerk.Controls;
using FontWerk.Models;
using WpfDataObject = System.Windows.DataObject;
using WpfSize = System.Windows.Size;
using WpfPrintDialog = System.Windows.Controls.PrintDialog;

namespace FontWerk.Services
{
    public sealed class SpecimenSheetOutputService : ISpecimenSheetOutputService
    {
        /// <summary>
        /// A4 at 96 DIP per inch: 8.27 in × 96 ≈ 794 wide, 11.69 in × 96 ≈ 1123 high.
        /// </summary>
        private const double A4WidthDip = 794.0;
        private const double A4HeightDip = 1123.0;
        /// <summary>
        /// 192 DPI, twice the WPF base of 96, so exported images carry twice the pixel density of
        /// screen layout.
        /// </summary>
        private const double ExportDpi = 96.0 * 2.0;

        /// <summary>
        /// Returns false when the user cancels the dialog and true once the document is handed to
        /// the printer; throws on a null or empty snapshot before any dialog appears.
        /// </summary>
        public bool Print(SpecimenSheetSnapshot snapshot)
        {
            ArgumentNullException.ThrowIfNull(snapshot);
            if (snapshot.Pages.Count == 0)
                throw new InvalidOperationException("The specimen sheet does not contain any pages.");

            ApplicationLog.Info($"Printing specimen sheet for '{snapshot.FontName}' with {snapshot.Pages.Count} page(s).");
            var dialog = new WpfPrintDialog();
            if (dialog.ShowDialog() != true)
                return false;

            var document = new FixedDocument();
            // The paginator page size matches the printable area, so each fixed page covers only
            // the region the printer can mark.
            document.DocumentPaginator.PageSize = new WpfSize(dialog.PrintableAreaWidth, dialog.PrintableAreaHeight);
            foreach (var pageSnapshot in snapshot.Pages)
            {
                var page = CreatePage(pageSnapshot);
                // Uniform stretch keeps the A4 aspect ratio while fitting the printable area, so
                // one axis may be left with spare space rather than distorting the page.
                var viewbox = new System.Windows.Controls.Viewbox
                {
                    Width = dialog.PrintableAreaWidth,
                    Height = dialog.PrintableAreaHeight,
                    Stretch = Stretch.Uniform,
                    Child = page
                };
                var fixedPage = new FixedPage
                {
                    Width = dialog.PrintableAreaWidth,
                    Height = dialog.PrintableAreaHeight
                };
                FixedPage.SetLeft(viewbox, 0);
                FixedPage.SetTop(viewbox, 0);
                fixedPage.Children.Add(viewbox);
                // The fixed page is not hosted in a window, so layout is forced here; without it
                // the page could print with unarranged content.
                fixedPage.Measure(new WpfSize(dialog.PrintableAreaWidth, dialog.PrintableAreaHeight));
                fixedPage.Arrange(new Rect(0, 0, dialog.PrintableAreaWidth, dialog.PrintableAreaHeight));
                fixedPage.UpdateLayout();
                var content = new PageContent();
                content.Child = fixedPage;
                document.Pages.Add(content);
            }

            dialog.PrintDocument(document.DocumentPaginator, snapshot.FontName);
            return true;
        }

        /// <summary>
        /// Pages in the resulting PDF are bitmaps of the rendered WPF page, not vector text.
        /// </summary>
        public void ExportPdf(SpecimenSheetSnapshot snapshot, string filePath)
        {
            ArgumentNullException.ThrowIfNull(snapshot);
            if (snapshot.Pages.Count == 0)
                throw new InvalidOperationException("The specimen sheet does not contain any pages.");
            if (string.IsNullOrWhiteSpace(filePath))
                throw new ArgumentException("A PDF target file path is required.", nameof(filePath));

            ApplicationLog.Info($"Exporting specimen sheet PDF for '{snapshot.FontName}' with {snapshot.Pages.Count} page(s) to '{filePath}'.");
            var directory = Path.GetDirectoryName(filePath);
            // GetDirectoryName yields an empty string for a bare file name, in which case nothing
            // is created and the path is resolved against the current directory.
            if (!string.IsNullOrWhiteSpace(directory))
                Directory.CreateDirectory(directory);
            var tempDirectory = Path.Combine(Path.GetTempPath(), "FontWerk");
            Directory.CreateDirectory(tempDirectory);

            using var document = new PdfDocument();
            document.Info.Title = snapshot.FontName;
            document.Info.Creator = "FontWerk";

            foreach (var pageSnapshot in snapshot.Pages)
            {
                // A fresh GUID name per page keeps temporary files from colliding across pages or
                // concurrent exports.
                var imagePath = Path.Combine(tempDirectory, $"specimen-{Guid.NewGuid():N}.png");
                try
                {
                    var page = CreatePage(pageSnapshot);
                    RenderPageToPng(page, imagePath);
                    var pdfPage = document.AddPage();
                    pdfPage.Size = PageSize.A4;
                    // These using declarations end with the try block, so the image file is
                    // released before the finally block deletes it.
                    using var graphics = XGraphics.FromPdfPage(pdfPage);
                    using var image = XImage.FromFile(imagePath);
                    // The image is stretched to the full page in points; 794×1123 has nearly the
                    // same aspect ratio as A4, so the distortion is negligible.
                    graphics.DrawImage(image, 0, 0, pdfPage.Width.Point, pdfPage.Height.Point);
                }
                finally
                {
                    TryDelete(imagePath);
                }
            }

            // The file is written only after every page succeeds; any exception above propagates
            // and nothing is saved.
            document.Save(filePath);
        }

        /// <summary>
        /// Shared by printing and PDF export; layout is forced because the control is never shown
        /// on screen, and rendering an unmeasured element would produce an empty or misplaced
        /// image.
        /// </summary>
        internal static SpecimenSheetPage CreatePage(SpecimenSheetPageSnapshot snapshot)
        {
            var page = new SpecimenSheetPage
            {
                DataContext = snapshot,
                Width = A4WidthDip,
                Height = A4HeightDip
            };
            page.Measure(new WpfSize(A4WidthDip, A4HeightDip));
            page.Arrange(new Rect(0, 0, A4WidthDip, A4HeightDip));
            page.UpdateLayout();
            return page;
        }

        private static void RenderPageToPng(FrameworkElement page, string filePath)
        {
            // 794 / 96 × 192 = 1588 pixels wide; likewise 1123 gives 2246 pixels high.
            var widthPixels = (int)Math.Ceiling(A4WidthDip / 96.0 * ExportDpi);
            var heightPixels = (int)Math.Ceiling(A4HeightDip / 96.0 * ExportDpi);
            var bitmap = new RenderTargetBitmap(widthPixels, heightPixels, ExportDpi, ExportDpi, PixelFormats.Pbgra32);
            bitmap.Render(page);
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using var stream = File.Create(filePath);
            encoder.Save(stream);
        }

        /// <summary>
        /// Deletion failures are logged and swallowed, so a leftover temporary file never fails an
        /// otherwise successful export.
        /// </summary>
        private static void TryDelete(string filePath)
        {
            try
            {
                if (File.Exists(filePath))
                    File.Delete(filePath);
            }
            catch (Exception exception)
            {
                ApplicationLog.Warning($"Temporary specimen render file could not be deleted: {filePath}", exception);
            }
        }
    }

    internal static class SpecimenSheetTextPaginator
    {
        /// <summary>
        /// The box that sample text must fit, in DIP: wrapping width and maximum height.
        /// </summary>
        private const double SampleTextWidthDip = 710.0;
        private const double SampleTextHeightDip = 812.0;

        /// <summary>
        /// Null or empty text yields a single empty chunk, so callers always get at least one page.
        /// Chunks concatenate back to the original text exactly.
        /// </summary>
        public static IReadOnlyList<string> Paginate(string text, System.Windows.Media.FontFamily fontFamily, double fontSize)
        {
            if (string.IsNullOrEmpty(text))
                return [string.Empty];

            var boundaries = BuildRuneBoundaries(text);
            var chunks = new List<string>();
            // The last boundary index marks the end of the text, so the loop stops once start
            // reaches it.
            for (var start = 0; start < boundaries.Count - 1;)
            {
                var end = FindLargestFittingBoundary(text, boundaries, start, fontFamily, fontSize);
                // When not even one rune fits, one rune is forced so the loop always advances
                // instead of spinning forever.
                if (end <= start)
                    end = Math.Min(start + 1, boundaries.Count - 1);
                // The final chunk runs to the end of the text and needs no natural break.
                if (end < boundaries.Count - 1)
                    end = PreferNaturalBreak(text, boundaries, start, end);

                var from = boundaries[start];
                var to = boundaries[end];
                chunks.Add(text[from..to]);
                start = end;
            }

            return chunks.Count == 0 ? [string.Empty] : chunks;
        }

        private static IReadOnlyList<int> BuildRuneBoundaries(string text)
        {
            // Entry i is the UTF-16 offset after i runes. For example, "a😀b" gives 0, 1, 3, 4, so
            // slicing between entries never splits a surrogate pair.
            var boundaries = new List<int>(text.Length + 1) { 0 };
            var position = 0;
            foreach (var rune in text.EnumerateRunes())
            {
                position += rune.Utf16SequenceLength;
                boundaries.Add(position);
            }
            return boundaries;
        }

        private static int FindLargestFittingBoundary(string text, IReadOnlyList<int> boundaries, int startBoundaryIndex, System.Windows.Media.FontFamily fontFamily, double fontSize)
        {
            // Binary search assumes fitting is monotonic: once a prefix overflows, every longer
            // prefix does too. It returns the start index when nothing fits.
            var low = startBoundaryIndex + 1;
            var high = boundaries.Count - 1;
            var best = startBoundaryIndex;

            while (low <= high)
            {
                var middle = low + (high - low) / 2;
                var candidate = text[boundaries[startBoundaryIndex]..boundaries[middle]];
                if (Fits(candidate, fontFamily, fontSize))
                {
                    best = middle;
                    low = middle + 1;
                }
                else
                {
                    high = middle - 1;
                }
            }

            return best;
        }

        private static int PreferNaturalBreak(string text, IReadOnlyList<int> boundaries, int startBoundaryIndex, int fittingBoundaryIndex)
        {
            // Only the last 30 percent of a fitting chunk is searched for whitespace, and chunks
            // under 12 runes are left as they are.
            const double MinimumFillRatio = 0.70;
            var fittingLength = fittingBoundaryIndex - startBoundaryIndex;
            if (fittingLength < 12)
                return fittingBoundaryIndex;

            // For 20 fitting runes, the minimum is start + 14, so candidates start + 20 down to
            // start + 15 are tried.
            var minimumBoundaryIndex = startBoundaryIndex + Math.Max(1, (int)Math.Floor(fittingLength * MinimumFillRatio));
            for (var candidateBoundaryIndex = fittingBoundaryIndex; candidateBoundaryIndex > minimumBoundaryIndex; candidateBoundaryIndex--)
            {
                // This is the UTF-16 offset of the last rune the candidate chunk would include, so
                // a break keeps the whitespace at the end of the current chunk.
                var lastIncludedUtf16Index = boundaries[candidateBoundaryIndex - 1];
                var rune = Rune.GetRuneAt(text, lastIncludedUtf16Index);
                if (Rune.IsWhiteSpace(rune))
                    return candidateBoundaryIndex;
            }

            return fittingBoundaryIndex;
        }

        /// <summary>
        /// A chunk fits when its wrapped height at the sample width does not exceed the sample
        /// height.
        /// </summary>
        private static bool Fits(string text, System.Windows.Media.FontFamily fontFamily, double fontSize)
        {
            try
            {
                var formattedText = new FormattedText(
                    text,
                    System.Globalization.CultureInfo.CurrentCulture,
                    System.Windows.FlowDirection.LeftToRight,
                    new Typeface(fontFamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal),
                    fontSize,
                    System.Windows.Media.Brushes.Black,
                    1.0)
                {
                    MaxTextWidth = SampleTextWidthDip
                };
                return formattedText.Height <= SampleTextHeightDip;
            }
            catch
            {
                // Conservative fallback when font metrics cannot be queried.
                var charactersPerLine = Math.Max(1, (int)(SampleTextWidthDip / Math.Max(1.0, fontSize * 0.55)));
                var estimatedLines = Math.Ceiling(Math.Max(1, text.Length) / (double)charactersPerLine);
                var estimatedHeight = estimatedLines * Math.Max(1.0, fontSize * 1.25);
                return estimatedHeight <= SampleTextHeightDip;
            }
        }
    }
}

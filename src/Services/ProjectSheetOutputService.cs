/*
 * Turns a project sheet snapshot into output pages, either sent to a printer chosen in the print
 * dialog or written as a PDF file. Both paths build each page with CreatePage at a fixed A4 layout
 * size. Printing scales that page into the printable area, while PDF export rasterises it to a
 * temporary PNG and stretches the image over an A4 page, so the PDF holds pixels rather than
 * selectable text.
 */
using System.IO;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using FontWerk.Controls;
using FontWerk.Models;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace FontWerk.Services;

public sealed class ProjectSheetOutputService : IProjectSheetOutputService
{
    // 192 DPI = physical A4 size at approximately 2x screen resolution.
    private const double A4WidthDip = 794;
    /// <summary>
    /// 794 x 1123 device-independent units is A4 (210 x 297 mm) at WPF's 96 units per inch, rounded
    /// to whole units.
    /// </summary>
    private const double A4HeightDip = 1123;
    private const double ExportDpi = 192;

    /// <summary>
    /// Returns false when the user cancels the dialog and true once the document has been handed to
    /// the printer; an empty sheet throws before the dialog opens.
    /// </summary>
    public bool Print(ProjectSheetSnapshot snapshot)
    {
        ArgumentNullException.ThrowIfNull(snapshot);
        if (snapshot.Pages.Count == 0) throw new InvalidOperationException("The project sheet does not contain any pages.");

        ApplicationLog.Info($"Printing project sheet '{snapshot.DisplayTitle}' with {snapshot.Pages.Count} page(s).");
        var dialog = new PrintDialog();
        if (dialog.ShowDialog() != true) return false;

        var document = new FixedDocument();
        document.DocumentPaginator.PageSize = new System.Windows.Size(dialog.PrintableAreaWidth, dialog.PrintableAreaHeight);

        foreach (var pageSnapshot in snapshot.Pages)
        {
            var control = CreatePage(pageSnapshot);
            // Uniform stretch scales the A4 layout to the printable area while keeping its aspect
            // ratio, so any spare width or height stays empty.
            var viewbox = new Viewbox
            {
                Width = dialog.PrintableAreaWidth,
                Height = dialog.PrintableAreaHeight,
                Stretch = Stretch.Uniform,
                Child = control
            };

            var fixedPage = new FixedPage
            {
                Width = dialog.PrintableAreaWidth,
                Height = dialog.PrintableAreaHeight
            };

            FixedPage.SetLeft(viewbox, 0);
            FixedPage.SetTop(viewbox, 0);
            fixedPage.Children.Add(viewbox);

            // The page is never shown in a window, so layout is forced here; without it the
            // viewbox and its child would have no size when printed.
            fixedPage.Measure(new System.Windows.Size(dialog.PrintableAreaWidth, dialog.PrintableAreaHeight));
            fixedPage.Arrange(new System.Windows.Rect(0, 0, dialog.PrintableAreaWidth, dialog.PrintableAreaHeight));
            fixedPage.UpdateLayout();

            var content = new PageContent();
            ((System.Windows.Markup.IAddChild)content).AddChild(fixedPage);
            document.Pages.Add(content);
        }

        dialog.PrintDocument(document.DocumentPaginator, snapshot.DisplayTitle);
        return true;
    }

    /// <summary>
    /// The file is written only after every page has rendered, so a failure partway through leaves
    /// no PDF from this call.
    /// </summary>
    public void ExportPdf(ProjectSheetSnapshot snapshot, string filePath)
    {
        ArgumentNullException.ThrowIfNull(snapshot);
        if (snapshot.Pages.Count == 0) throw new InvalidOperationException("The project sheet does not contain any pages.");
        if (string.IsNullOrWhiteSpace(filePath)) throw new ArgumentException("A PDF target file path is required.", nameof(filePath));
        ApplicationLog.Info($"Exporting project sheet '{snapshot.DisplayTitle}' with {snapshot.Pages.Count} page(s) to '{filePath}'.");

        var directory = Path.GetDirectoryName(filePath);
        if (!string.IsNullOrWhiteSpace(directory)) Directory.CreateDirectory(directory);

        var temporaryDirectory = Path.Combine(Path.GetTempPath(), "FontWerk");
        Directory.CreateDirectory(temporaryDirectory);

        using var document = new PdfDocument();
        document.Info.Title = snapshot.DisplayTitle;
        document.Info.Creator = "FontWerk";

        foreach (var pageSnapshot in snapshot.Pages)
        {
            var imagePath = Path.Combine(temporaryDirectory, $"project-sheet-{Guid.NewGuid():N}.png");
            try
            {
                var control = CreatePage(pageSnapshot);
                RenderPageToPng(control, imagePath);

                var pdfPage = document.AddPage();
                pdfPage.Size = PdfSharp.PageSize.A4;

                using var graphics = XGraphics.FromPdfPage(pdfPage);
                using var image = XImage.FromFile(imagePath);
                // The 1588 x 2246 pixel image is drawn over the page's full width and height in
                // points, filling the A4 page edge to edge.
                graphics.DrawImage(image, 0, 0, pdfPage.Width.Point, pdfPage.Height.Point);
            }
            finally
            {
                // The using declarations end with the try block, so the image file is released
                // before it is deleted.
                TryDelete(imagePath);
            }
        }

        document.Save(filePath);
    }

    /// <summary>
    /// Forces layout at A4 size because the control is rendered without ever joining a visible
    /// window.
    /// </summary>
    internal static ProjectSheetPage CreatePage(ProjectSheetPageSnapshot snapshot)
    {
        var control = new ProjectSheetPage
        {
            DataContext = snapshot,
            Width = A4WidthDip,
            Height = A4HeightDip
        };

        control.Measure(new System.Windows.Size(A4WidthDip, A4HeightDip));
        control.Arrange(new System.Windows.Rect(0, 0, A4WidthDip, A4HeightDip));
        control.UpdateLayout();
        return control;
    }

    private static void RenderPageToPng(System.Windows.FrameworkElement page, string filePath)
    {
        // 794 * 192 / 96 = 1588 and 1123 * 2 = 2246 pixels, which is twice the 96-DPI density.
        var pixelWidth = (int)Math.Ceiling(A4WidthDip * ExportDpi / 96.0);
        var pixelHeight = (int)Math.Ceiling(A4HeightDip * ExportDpi / 96.0);
        var renderTarget = new RenderTargetBitmap(pixelWidth, pixelHeight, ExportDpi, ExportDpi, PixelFormats.Pbgra32);
        renderTarget.Render(page);

        var encoder = new PngBitmapEncoder();
        encoder.Frames.Add(BitmapFrame.Create(renderTarget));
        using var stream = File.Create(filePath);
        encoder.Save(stream);
    }

    /// <summary>
    /// A failed cleanup is only logged, so it never replaces the export's own result or exception.
    /// </summary>
    private static void TryDelete(string filePath)
    {
        try { if (File.Exists(filePath)) File.Delete(filePath); }
        catch (Exception exception)
        {
            ApplicationLog.Warning("Temporary project-sheet render file could not be deleted: " + filePath, exception);
        }
    }
}

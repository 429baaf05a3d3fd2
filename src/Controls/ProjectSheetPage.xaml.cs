/*
 * Code-behind that only loads the project sheet page's XAML markup. The markup lays out one A4
 * page of a ProjectSheetPageSnapshot on white: the font's display name as title, the folder and
 * project data, the font's names, style, weight, stretch, version, manufacturer, designer,
 * PostScript name, hash, path and error, then the coverage scope, summary and missing glyphs with a
 * preview in the font itself (missing characters in red), the conflict texts, and a footer with the
 * creation time and page number.
 */
using System.Windows.Controls;

namespace FontWerk.Controls;

public partial class ProjectSheetPage : UserControl
{
    public ProjectSheetPage()
    {
        InitializeComponent();
    }
}

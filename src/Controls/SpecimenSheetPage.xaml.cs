/*
 * Code-behind that only loads the specimen page's XAML markup. The markup lays out one A4 page of
 * a SpecimenSheetPageSnapshot on white: the font name in its own preview family at the measured
 * title size, then file name, version, PostScript name and range name. An overview page shows the
 * uppercase, lowercase, number, punctuation, currency and range rows; a sample-text page shows its
 * chunk of sample text at the specimen size, in a 710-unit-wide column that matches the box the
 * paginator fits the text to. Missing characters are painted red by FontCoverageTextBlock. The
 * footer gives the creation time and the page number.
 */
using System.Windows.Controls;

namespace FontWerk.Controls;

public partial class SpecimenSheetPage : UserControl
{
    public SpecimenSheetPage()
    {
        InitializeComponent();
    }
}

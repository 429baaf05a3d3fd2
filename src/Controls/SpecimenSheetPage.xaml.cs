/*
 * Code-behind that only loads the specimen page's XAML markup.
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

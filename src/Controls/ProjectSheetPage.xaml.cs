/*
 * Code-behind that only loads the page's empty XAML markup.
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

/*
 * Shows the about dialog, bound to the view model passed in by injection.
 */
using FontWerk.ViewModels;

namespace FontWerk.Views;

public partial class AboutDialog
{
    public AboutDialog(AboutViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }
}

/*
 * Hosts the main view model and drives what bindings cannot: Loaded runs InitializeCommand, the
 * folder tree's selection is pushed into SelectedFontFolder, and drag and drop hands dropped files
 * and folders, or a font row dragged onto a folder node, to the view model. ApplyStartupPresentation
 * restores the saved placement and keeps a sign-in start out of the way. Closing stores the current
 * placement and, when MinimizeToNotificationArea is on, hides the window behind a notification-area
 * icon whose menu reopens it or shuts the application down.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using FontWerk.Models;
using FontWerk.Services;
using FontWerk.ViewModels;
using Microsoft.Extensions.DependencyInjection;

namespace FontWerk.Views;

/// <summary>
/// The main FontWerk window.
/// </summary>
public partial class MainWindow : Window
{
    private readonly MainViewModel _viewModel;
    private System.Windows.Forms.NotifyIcon? _notifyIcon;
    /// <summary>
    /// Set once the window may really close; until then Closing cancels and decides asynchronously.
    /// </summary>
    private bool _closeConfirmed;
    private bool _isHandlingClose;
    private Point _dragStartPoint;
    private FontFileInfo? _dragFont;

    /// <summary>
    /// Initializes a new main window.
    /// </summary>
    public MainWindow(MainViewModel viewModel)
    {
        InitializeComponent();
        _viewModel = viewModel;
        DataContext = viewModel;
    }

    /// <summary>
    /// Restores the saved bounds and maximized state. A start at Windows sign-in then minimizes the
    /// window, or hides it in the notification area when MinimizeToNotificationArea is on.
    /// </summary>
    public void ApplyStartupPresentation(bool startupFromWindowsSignin, AppSettings settings)
    {
        var placement = settings.MainWindowPlacement;
        if (placement.HasBounds)
        {
            Left = placement.Left.GetValueOrDefault();
            Top = placement.Top.GetValueOrDefault();
            Width = placement.Width.GetValueOrDefault();
            Height = placement.Height.GetValueOrDefault();
        }

        if (placement.IsMaximized)
        {
            WindowState = WindowState.Maximized;
        }

        if (!startupFromWindowsSignin)
        {
            return;
        }

        if (settings.MinimizeToNotificationArea)
        {
            HideToNotificationArea();
        }
        else
        {
            WindowState = WindowState.Minimized;
        }
    }

    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
        if (_viewModel.InitializeCommand.CanExecute(null))
        {
            await _viewModel.InitializeCommand.ExecuteAsync(null);
        }
    }

    private async void OnClosing(object? sender, CancelEventArgs e)
    {
        if (_closeConfirmed)
        {
            return;
        }

        // Closing cannot wait for the settings work, so this close is cancelled and repeated once
        // the placement is stored.
        e.Cancel = true;
        if (_isHandlingClose)
        {
            return;
        }

        _isHandlingClose = true;
        var minimizeToNotificationArea = false;
        try
        {
            // Loaded fresh and saved last, so the stored placement is not overwritten by an older
            // settings copy; the notification-area choice is read from the same fresh copy.
            var settingsService = App.Services.GetRequiredService<ISettingsService>();
            var settings = await settingsService.LoadAsync();
            minimizeToNotificationArea = settings.MinimizeToNotificationArea;
            // RestoreBounds holds the normal-state bounds even while maximized or minimized; it is
            // empty when there are none, and the stored placement is then left as it was.
            var bounds = RestoreBounds;
            if (!bounds.IsEmpty)
            {
                settings.MainWindowPlacement = new WindowPlacementSettings
                {
                    Left = bounds.Left,
                    Top = bounds.Top,
                    Width = bounds.Width,
                    Height = bounds.Height,
                    IsMaximized = WindowState == WindowState.Maximized
                };
            }

            await settingsService.SaveAsync(settings);
        }
        catch (Exception ex)
        {
            // A failed save must not keep the window from closing.
            ApplicationLog.Error("Saving the main window placement failed.", ex);
        }
        finally
        {
            _isHandlingClose = false;
        }

        if (minimizeToNotificationArea)
        {
            HideToNotificationArea();
            return;
        }

        _closeConfirmed = true;
        Close();
    }

    private void OnClosed(object? sender, EventArgs e)
    {
        _notifyIcon?.Dispose();
        _notifyIcon = null;
    }

    private void HideToNotificationArea()
    {
        if (_notifyIcon is null)
        {
            var menu = new System.Windows.Forms.ContextMenuStrip();
            menu.Items.Add("Öffnen", null, (_, _) => ShowFromNotificationArea());
            menu.Items.Add("Beenden", null, (_, _) => ExitFromNotificationArea());
            _notifyIcon = new System.Windows.Forms.NotifyIcon
            {
                Icon = System.Drawing.SystemIcons.Application,
                Text = "FontWerk",
                ContextMenuStrip = menu
            };
            _notifyIcon.DoubleClick += (_, _) => ShowFromNotificationArea();
        }

        _notifyIcon.Visible = true;
        Hide();
    }

    private void ShowFromNotificationArea()
    {
        Show();
        if (WindowState == WindowState.Minimized)
        {
            WindowState = WindowState.Normal;
        }

        Activate();
        if (_notifyIcon is not null)
        {
            _notifyIcon.Visible = false;
        }
    }

    private void ExitFromNotificationArea()
    {
        // The placement was stored when the window was hidden. Shutdown closes the window and runs
        // App.OnExit's cleanup.
        _closeConfirmed = true;
        Application.Current.Shutdown();
    }

    private void OnFolderSelectionChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
    {
        _viewModel.SelectedFontFolder = e.NewValue as FontFolderViewModel;
    }

    private void OnFontListPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        _dragStartPoint = e.GetPosition(this);
        _dragFont = FindAncestor<ListViewItem>(e.OriginalSource)?.DataContext as FontFileInfo;
    }

    private void OnFontListPreviewMouseMove(object sender, MouseEventArgs e)
    {
        if (_dragFont is null || e.LeftButton != MouseButtonState.Pressed)
        {
            return;
        }

        var offset = _dragStartPoint - e.GetPosition(this);
        if (Math.Abs(offset.X) < SystemParameters.MinimumHorizontalDragDistance
            && Math.Abs(offset.Y) < SystemParameters.MinimumVerticalDragDistance)
        {
            return;
        }

        var font = _dragFont;
        _dragFont = null;
        DragDrop.DoDragDrop((DependencyObject)sender, new DataObject(typeof(FontFileInfo), font), DragDropEffects.Link);
    }

    private void OnDragOver(object sender, DragEventArgs e)
    {
        // Files and folders may be dropped anywhere; a font row only onto a folder node.
        if (e.Data.GetDataPresent(DataFormats.FileDrop))
        {
            e.Effects = DragDropEffects.Copy;
        }
        else if (e.Data.GetDataPresent(typeof(FontFileInfo)) && FindDropFolder(e.OriginalSource) is not null)
        {
            e.Effects = DragDropEffects.Link;
        }
        else
        {
            e.Effects = DragDropEffects.None;
        }

        e.Handled = true;
    }

    private async void OnDrop(object sender, DragEventArgs e)
    {
        var folder = FindDropFolder(e.OriginalSource);
        if (e.Data.GetData(DataFormats.FileDrop) is string[] paths)
        {
            await _viewModel.AddDroppedExternalLibraryPathsAsync(paths, folder);
        }
        else if (folder is not null && e.Data.GetData(typeof(FontFileInfo)) is FontFileInfo font)
        {
            await _viewModel.AssignFontToFolderAsync(folder, font);
        }
    }

    private static FontFolderViewModel? FindDropFolder(object source) =>
        FindAncestor<TreeViewItem>(source)?.DataContext as FontFolderViewModel;

    /// <summary>
    /// Walks up from a hit element, which may be a text run outside the visual tree, to the
    /// nearest element of type T.
    /// </summary>
    private static T? FindAncestor<T>(object source)
        where T : DependencyObject
    {
        var current = source as DependencyObject;
        while (current is not null and not T)
        {
            current = current is Visual or Visual3D
                ? VisualTreeHelper.GetParent(current)
                : LogicalTreeHelper.GetParent(current);
        }

        return current as T;
    }
}

/*
 * Maps the app's theme setting to WPF's ThemeMode, with any other value following the system
 * theme, and does nothing when no application is running.
 */
using System.Windows;
using FontWerk.Models;

namespace FontWerk.Services;

public sealed class ResourceDictionaryThemeService : IThemeService
{
    public void ApplyTheme(AppTheme theme)
    {
        var application = Application.Current;
        if (application is null) return;
        application.ThemeMode = theme switch
        {
            AppTheme.Light => ThemeMode.Light,
            AppTheme.Dark => ThemeMode.Dark,
            _ => ThemeMode.System
        };
    }
}

/*
 * Boots the application through a generic host. On startup it hooks global exception logging,
 * builds and starts the host with the registrations in ConfigureServices, loads settings to apply
 * language and theme, and initializes the font library. It then clears stale preview cache and
 * resolves and shows the main window. The static Services accessor exposes the host's container
 * and throws when no host is set. On exit the host is detached first, tracked-font cleanup and
 * host stop run synchronously off the UI thread, and the host is always disposed.
 */
using System.Windows;
using System.Net.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using System;
using System.Linq;
using System.Threading.Tasks;
using FontWerk.Models;
using FontWerk.Services;
using FontWerk.ViewModels;
using FontWerk.Views;

namespace FontWerk;

/// <summary>
/// Interaction logic for App.xaml
/// </summary>
public partial class App : Application
{
    private IHost? _host;

    /// <summary>
    /// Throws rather than returning null, so resolving before OnStartup builds the host or after
    /// OnExit clears _host fails loudly.
    /// </summary>
    public static IServiceProvider Services =>
        ((App)Current)._host?.Services
        ?? throw new InvalidOperationException("Application host has not been initialized.");

    protected override async void OnStartup(StartupEventArgs e)
    {
        // Handlers are attached before anything else, so failures anywhere in the rest of startup
        // are logged.
        RegisterGlobalExceptionHandlers();
        FontWerk.Services.ApplicationLog.Info("FontWerk is starting.");
        base.OnStartup(e);

        _host = Microsoft.Extensions.Hosting.Host
            .CreateDefaultBuilder(e.Args)
            .ConfigureServices(ConfigureServices)
            .Build();

        await _host.StartAsync();

        var settingsService = Services.GetRequiredService<ISettingsService>();
        var localizationService = Services.GetRequiredService<ILocalizationService>();
        var themeService = Services.GetRequiredService<IThemeService>();

        // Settings must be loaded before language and theme are applied and the window is created,
        // so the window opens already styled.
        var settings = await settingsService.LoadAsync();
        localizationService.ApplyLanguage(settings.Language);
        themeService.ApplyTheme(settings.Theme);
        var fontLibraryService = Services.GetRequiredService<IFontLibraryService>();
        await fontLibraryService.InitializeAsync();
        FontPreviewCache.TryCleanStaleCache();

        var mainWindow = Services.GetRequiredService<MainWindow>();
        MainWindow = mainWindow;
        mainWindow.Show();
        // The window gets whether the process was launched with a --startup argument, matched
        // case-insensitively, so it can present itself differently together with the loaded
        // settings.
        var startupFromWindowsSignin = e.Args.Any(arg => string.Equals(arg, "--startup", StringComparison.OrdinalIgnoreCase));
        mainWindow.ApplyStartupPresentation(startupFromWindowsSignin, settings);
        FontWerk.Services.ApplicationLog.Info("FontWerk startup completed.");
    }

    protected override void OnExit(ExitEventArgs e)
    {
        FontWerk.Services.ApplicationLog.Info("FontWerk is shutting down.");
        // Clearing _host before cleanup makes Services throw from here on, so nothing resolves
        // from a host that is being stopped.
        var host = _host;
        _host = null;

        if (host is not null)
        {
            try
            {
                // OnExit is synchronous, so the async work runs on a pool thread and is blocked
                // on; awaiting on the UI thread's context here could deadlock. Deactivation runs
                // before StopAsync, which is given 3 seconds.
                Task.Run(async () =>
                {
                    await DeactivateTemporaryFontsOnExitAsync(host.Services).ConfigureAwait(false);
                    await host.StopAsync(TimeSpan.FromSeconds(3)).ConfigureAwait(false);
                }).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                // A failure is only logged, and disposal still runs in finally.
                FontWerk.Services.ApplicationLog.Error("An error occurred during shutdown cleanup.", ex);
            }
            finally
            {
                host.Dispose();
            }
        }

        FontWerk.Services.ApplicationLog.Info("FontWerk shutdown completed.");
        base.OnExit(e);
    }

    /// <summary>
    /// Settings are read fresh rather than reusing the startup copy, so a change made during the
    /// session is honored. Every failure is logged and swallowed, so the host stop in OnExit still
    /// follows.
    /// </summary>
    private static async Task DeactivateTemporaryFontsOnExitAsync(IServiceProvider services)
    {
        try
        {
            var settingsService = services.GetRequiredService<ISettingsService>();
            var settings = await settingsService.LoadAsync().ConfigureAwait(false);
            if (!settings.DeactivateTemporaryFontsOnExit)
            {
                return;
            }

            var deactivationService = services.GetRequiredService<IFontActivationService>();
            await deactivationService.DeactivateTrackedFontsAsync(null).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            FontWerk.Services.ApplicationLog.Error("Temporary font cleanup on exit failed.", ex);
        }
    }

    private static void RegisterGlobalExceptionHandlers()
    {
        var application = (App)Current;
        // Removing before adding keeps each handler attached only once, even if registration runs
        // again.
        application.DispatcherUnhandledException -= OnDispatcherUnhandledException;
        application.DispatcherUnhandledException += OnDispatcherUnhandledException;

        AppDomain.CurrentDomain.UnhandledException -= OnUnhandledException;
        AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;

        TaskScheduler.UnobservedTaskException -= OnUnobservedTaskException;
        TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;
    }

    private static void OnDispatcherUnhandledException(object? sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
    {
        // Only logs; e.Handled stays unset, so WPF's default handling of the exception still
        // applies.
        FontWerk.Services.ApplicationLog.Error("Unhandled UI exception.", e.Exception);
    }

    private static void OnUnhandledException(object? sender, UnhandledExceptionEventArgs e)
    {
        FontWerk.Services.ApplicationLog.Error("Unhandled application-domain exception.", e.ExceptionObject as Exception);
    }

    private static void OnUnobservedTaskException(object? sender, UnobservedTaskExceptionEventArgs e)
    {
        FontWerk.Services.ApplicationLog.Error("Unobserved task exception.", e.Exception);
        // Marking the exception observed keeps the runtime from escalating it after it is logged.
        e.SetObserved();
    }

    /// <summary>
    /// Shared services are singletons, while view models and windows are transient, so each
    /// resolution gets a new instance.
    /// </summary>
    private static void ConfigureServices(IServiceCollection services)
    {
        // Named client for update checks; requests that take longer than 10 seconds are cancelled.
        services.AddHttpClient("FontWerkUpdates", client =>
        {
            client.Timeout = TimeSpan.FromSeconds(10);
        });
        // Update checks for direct-download builds read the stable-channel manifest over the
        // network.
        services.AddSingleton(new UpdateOptions
        {
            DistributionChannel = DistributionChannel.DirectDownload,
            Channel = "stable",
            EnableNetworkUpdateCheck = true,
            ManifestUrl = "https://updates.example/apps/fontwerk/stable.json"
        });

        services.AddSingleton<ISettingsService, JsonSettingsService>();
        services.AddSingleton<ILocalizationService, ResourceDictionaryLocalizationService>();
        services.AddSingleton<IThemeService, ResourceDictionaryThemeService>();
        services.AddSingleton<IFontDiscoveryService, FontDiscoveryService>();
        services.AddSingleton<IFontLibraryService, SqliteFontLibraryService>();
        services.AddSingleton<IFontActivationService, WindowsFontActivationService>();
        services.AddSingleton<IFontCoverageService, FontCoverageService>();
        services.AddSingleton<IAppVersionProvider, AppVersionProvider>();
        services.AddSingleton<IUpdateService, ManifestUpdateService>();
        services.AddSingleton<IUpdateDialogService, UpdateDialogService>();
        services.AddSingleton<IStartupService, WindowsStartupService>();
        services.AddSingleton<ISpecimenSheetOutputService, SpecimenSheetOutputService>();
        services.AddSingleton<IProjectSheetOutputService, ProjectSheetOutputService>();
        services.AddSingleton<IFontFileAccessDiagnosticService, FontFileAccessDiagnosticService>();
        services.AddSingleton<IDialogService, DialogService>();

        services.AddTransient<MainViewModel>();
        services.AddTransient<SettingsViewModel>();
        services.AddTransient<AboutViewModel>();

        services.AddTransient<MainWindow>();
        services.AddTransient<SettingsWindow>();
        services.AddTransient<AboutDialog>();
    }
}

/*
 * Turns launch at sign-in on or off by writing or deleting a named string value under the current
 * user's Run registry key. The entry counts as on when that value holds any non-blank text. Both
 * methods finish synchronously and return completed tasks.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;

namespace FontWerk.Services;

/// <summary>Manages the current user's Windows startup entry.</summary>
public sealed class WindowsStartupService : IStartupService
{
    private const string RunKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Run";
    private const string ValueName = "FontWerk";
    private const string StartupArgument = "--startup";

    public Task<bool> IsEnabledAsync(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Any read error is logged and reported as disabled; the value is not compared with this
        // executable's path.
        try
        {
            using RegistryKey? key = Registry.CurrentUser.OpenSubKey(RunKeyPath, writable: false);
            string? value = key?.GetValue(ValueName) as string;
            return Task.FromResult(!string.IsNullOrWhiteSpace(value));
        }
        catch (Exception exception)
        {
            ApplicationLog.Warning("Windows autostart status could not be read.", exception);
            return Task.FromResult(false);
        }
    }

    public Task SetEnabledAsync(bool enabled, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        using RegistryKey? key = Registry.CurrentUser.OpenSubKey(RunKeyPath, writable: true)
            ?? Registry.CurrentUser.CreateSubKey(RunKeyPath, writable: true);

        // The key comes from opening it for writing or else creating it; registry exceptions from
        // either call are not caught and reach the caller directly.
        if (key is null)
        {
            ApplicationLog.Warning("Windows autostart registry key could not be opened or created.");
            return Task.CompletedTask;
        }

        if (!enabled)
        {
            // A missing value is ignored, so disabling twice does not throw.
            key.DeleteValue(ValueName, throwOnMissingValue: false);
            ApplicationLog.Info("Windows autostart disabled.");
            return Task.CompletedTask;
        }

        string? executablePath = Environment.ProcessPath;

        // Falls back to the main module's file name when the runtime reports no process path.
        if (string.IsNullOrWhiteSpace(executablePath))
        {
            executablePath = Process.GetCurrentProcess().MainModule?.FileName;
        }

        if (string.IsNullOrWhiteSpace(executablePath))
        {
            ApplicationLog.Warning("Windows autostart could not be enabled because the executable path could not be resolved.");
            return Task.CompletedTask;
        }

        // Quoting keeps a path with spaces intact on the command line, followed by the startup
        // argument, e.g. "C:\Tools\App.exe" --startup.
        key.SetValue(ValueName, $"\"{executablePath}\" {StartupArgument}", RegistryValueKind.String);
        ApplicationLog.Info($"Windows autostart enabled: {executablePath}");
        return Task.CompletedTask;
    }
}

/*
 * Holds the user's preferences as a mutable object whose initializers supply the defaults, so a
 * fresh instance describes first-launch behaviour.
 */
using System.Collections.Generic;

namespace FontWerk.Models;

/// <summary>Stores user-configurable FontWerk application settings persisted between launches.</summary>
public sealed class AppSettings
{
    public AppTheme Theme { get; set; }

    public AppLanguage Language { get; set; }

    /// <summary>
    /// Defaults to false, so exit deactivation is off unless enabled, while startup reactivation
    /// below defaults to true.
    /// </summary>
    public bool DeactivateTemporaryFontsOnExit { get; set; }

    /// <summary>Determines whether the previous session's tracked fonts are activated again after restart.</summary>
    public bool ReactivateTemporaryFontsOnStartup { get; set; } = true;

    /// <summary>
    /// Both lists start empty rather than null, so consumers can enumerate them without null
    /// checks.
    /// </summary>
    public List<string> AdditionalFontFolders { get; set; } = new();

    public List<string> AdditionalFontFiles { get; set; } = new();

    /// <summary>Determines whether closing the main window keeps the app running in the notification area.</summary>
    public bool MinimizeToNotificationArea { get; set; }

    /// <summary>Determines whether FontWerk starts with Windows for this sign-in profile.</summary>
    public bool StartWithWindows { get; set; }

    public string SampleText { get; set; } = "Franz jagt im komplett verwahrlosten Taxi quer durch Bayern. 0123456789";

    /// <summary>Stores the selected sample-text preset so it can be restored after restart.</summary>
    public string SampleTextPresetId { get; set; } = SampleTextPreset.CustomId;

    /// <summary>
    /// Starts as a fresh placement object, so a new settings instance never holds a null placement.
    /// </summary>
    public WindowPlacementSettings MainWindowPlacement { get; set; } = new();

    public double SpecimenFontSize { get; set; } = 28;

    public string SpecimenSampleText { get; set; } =
        "Lorem ipsum dolor sit amet, consectetur adipiscing elit. Vivamus luctus urna sed urna ultricies ac tempor dui sagittis. Donec non enim in turpis pulvinar facilisis. Praesent dapibus, neque id cursus faucibus, tortor neque egestas augue, eu vulputate magna eros eu erat.";
}

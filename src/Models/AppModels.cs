/*
 * Plain enumerations shared by settings, coverage checks, conflict reports, update checks and
 * dialogs, with no behavior of their own. No enum gives explicit values, so members count up from
 * zero in declaration order. The first member of each is also the default that an unset field
 * takes.
 */
namespace FontWerk.Models;

/// <summary>
/// Describes where a font file was discovered.
/// </summary>
public enum FontSourceKind
{
    /// <summary>
    /// Font is located in the Windows font folder.
    /// </summary>
    WindowsFonts,

    /// <summary>
    /// Font is installed for the current Windows user.
    /// </summary>
    UserFonts,

    /// <summary>
    /// Font is located in a user-chosen folder outside the standard Windows
    /// font folders.
    /// </summary>
    ExternalFolder
}

/// <summary>
/// Describes the result of a character coverage check for a folder.
/// </summary>
public enum FolderCoverageStatus
{
    /// <summary>
    /// NotChecked is value zero, so a new or unset status reads as NotChecked.
    /// </summary>
    NotChecked,
    Complete,
    Incomplete,
    Failed
}

/// <summary>
/// Describes the severity of a font conflict.
/// </summary>
public enum FontConflictSeverity
{
    /// <summary>
    /// Values rise with severity, from Info at 0 to Critical at 2, so numeric comparisons order
    /// conflicts by seriousness.
    /// </summary>
    Info,
    Warning,
    Critical
}

/// <summary>
/// Describes the distribution channel through which the application was installed.
/// </summary>
public enum DistributionChannel
{
    Unknown,
    MicrosoftStore,
    MsixDirect,
    EnterpriseManaged,
    DirectDownload
}

/// <summary>
/// Describes the current result of the update-check decision model.
/// </summary>
public enum UpdateCheckStatus
{
    /// <summary>
    /// Unknown is zero, so a result whose status was never set reads as Unknown.
    /// </summary>
    Unknown,
    Disabled,
    DelegatedToStore,
    DelegatedToEnterprise,
    NoManifestConfigured,
    UpToDate,
    UpdateAvailable,
    UpdateRequired,
    Failed,
    InvalidManifest,
    InvalidCurrentVersion
}

/// <summary>
/// Describes the type of modal dialog.
/// </summary>
public enum MessageDialogKind
{
    Information,
    Warning,
    Error
}

/// <summary>
/// Describes the application theme selection.
/// </summary>
public enum AppTheme
{
    System,
    Light,
    Dark
}

/// <summary>
/// Describes the application language selection.
/// </summary>
public enum AppLanguage
{
    German,
    English,
    French,
    Spanish,
    Italian,
    Japanese,
    SimplifiedChinese
}

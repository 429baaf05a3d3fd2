/*
 * Plain data and view-facing models for the font list, conflict analysis, temporary activation and
 * the two printable sheets. Most types are filled once through init setters and not changed
 * afterwards. FontFileInfo is the exception: it raises change notifications so bindings follow its
 * activation state and error text. Badge and severity brushes are not stored; they are derived
 * from enum values or color strings on every read. Each page snapshot carries its own page number,
 * total and creation time, so each page can format its own footer. The specimen page measures its
 * title with WPF text formatting.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;

namespace FontWerk.Models;

/// <summary>
/// One page of a project sheet. It repeats the folder and project data on every page and adds one
/// font's metadata, preview segments and coverage and conflict texts, all already formatted as
/// strings.
/// </summary>
public sealed class ProjectSheetPageSnapshot
{
    public string FolderName { get; init; } = string.Empty;
    public string ProjectName { get; init; } = string.Empty;
    public string CustomerName { get; init; } = string.Empty;
    public string Languages { get; init; } = string.Empty;
    public string Notes { get; init; } = string.Empty;
    public string CoverageScopeName { get; init; } = string.Empty;
    public string DisplayName { get; init; } = string.Empty;
    public string FamilyName { get; init; } = string.Empty;
    public string FaceName { get; init; } = string.Empty;
    public string Win32FamilyName { get; init; } = string.Empty;
    public string Style { get; init; } = string.Empty;
    public string Weight { get; init; } = string.Empty;
    public string Stretch { get; init; } = string.Empty;
    public string Version { get; init; } = string.Empty;
    public string Manufacturer { get; init; } = string.Empty;
    public string Designer { get; init; } = string.Empty;
    public string PostScriptName { get; init; } = string.Empty;
    public string Sha256Hash { get; init; } = string.Empty;
    public string FilePath { get; init; } = string.Empty;
    public string Error { get; init; } = string.Empty;
    /// <summary>
    /// Defaults to Segoe UI, so a page still has a family to render its preview with when none is
    /// assigned.
    /// </summary>
    public FontFamily PreviewFontFamily { get; init; } = new("Segoe UI");
    /// <summary>
    /// An empty array rather than null, so loops and bindings over the segments need no null check.
    /// </summary>
    public IReadOnlyList<PreviewTextSegment> PreviewSegments { get; init; } = Array.Empty<PreviewTextSegment>();
    public string CoverageSummaryText { get; init; } = string.Empty;
    public string MissingGlyphsText { get; init; } = string.Empty;
    public string ConflictSummaryText { get; init; } = string.Empty;
    public string ConflictDetailsText { get; init; } = string.Empty;
    /// <summary>
    /// PageNumber and TotalPages both default to 0, which gives "0 / 0" in PageNumberText when they
    /// are not set.
    /// </summary>
    public int PageNumber { get; init; }
    public int TotalPages { get; init; }
    /// <summary>
    /// The default is read from the local clock separately for each instance, when that instance is
    /// created.
    /// </summary>
    public DateTime CreatedAt { get; init; } = DateTime.Now;
    public string PageNumberText => $"{PageNumber} / {TotalPages}";
    /// <summary>
    /// A custom pattern with the day first and a 24-hour time, the same one the specimen page uses.
    /// </summary>
    public string CreatedAtText => CreatedAt.ToString("dd.MM.yyyy HH:mm");
}

/// <summary>
/// Groups the ordered pages of one project sheet with a title and a suggested PDF file name, which
/// falls back to a fixed name when none is given.
/// </summary>
public sealed class ProjectSheetSnapshot
{
    public string DisplayTitle { get; init; } = string.Empty;
    public string DefaultPdfFileName { get; init; } = "FontWerk_Projektblatt.pdf";
    public IReadOnlyList<ProjectSheetPageSnapshot> Pages { get; init; } = Array.Empty<ProjectSheetPageSnapshot>();
}


/// <summary>
/// A small label for a font's conflict state. Its colors depend on Severity alone: Critical is red,
/// Warning is orange and any other value is gray, always with white text.
/// </summary>
public sealed class FontConflictBadge
{
    public required string Text { get; init; }
    public FontConflictSeverity Severity { get; init; } = FontConflictSeverity.Warning;

    public Brush BackgroundBrush => Severity switch
    {
        FontConflictSeverity.Critical => Brushes.Firebrick,
        FontConflictSeverity.Warning => Brushes.DarkOrange,
        _ => Brushes.SlateGray
    };

    /// <summary>
    /// Returns the same brush as the background, so the badge shows as one solid color with no
    /// visible edge.
    /// </summary>
    public Brush BorderBrush => BackgroundBrush;

    public Brush ForegroundBrush => Brushes.White;
}

/// <summary>
/// One font file listed inside a conflict group, with its source, file name, path, version,
/// PostScript name and hash side by side.
/// </summary>
public sealed class FontConflictAnalysisFileItem
{
    public required string DisplayName { get; init; }
    public required string SourceName { get; init; }
    public required string FileName { get; init; }
    public FontSourceKind SourceKind { get; init; }
    /// <summary>
    /// CanRemove and RemoveTooltip are set by whoever builds the item; nothing here derives them
    /// from SourceKind.
    /// </summary>
    public bool CanRemove { get; init; }
    public string RemoveTooltip { get; init; } = string.Empty;
    public required string FilePath { get; init; }
    public string Version { get; init; } = string.Empty;
    public string PostScriptName { get; init; } = string.Empty;
    public string Sha256Hash { get; init; } = string.Empty;
    /// <summary>
    /// Shortens the hash to its first 12 characters for compact display. A hash of 12 characters or
    /// fewer is shown whole, and a blank hash gives an empty string; a 64-character hash shows only
    /// its first 12.
    /// </summary>
    public string Sha256Short =>
        string.IsNullOrWhiteSpace(Sha256Hash) ? string.Empty
        : Sha256Hash.Length <= 12 ? Sha256Hash
        : Sha256Hash[..12];
}

/// <summary>
/// One conflict finding. Title, summary and severity are fixed at init, while Files starts empty
/// and is filled after construction.
/// </summary>
public sealed class FontConflictAnalysisGroup
{
    public required string Title { get; init; }
    public required string Summary { get; init; }
    public required string KindName { get; init; }
    public FontConflictSeverity Severity { get; init; }
    public ObservableCollection<FontConflictAnalysisFileItem> Files { get; } = new();

    /// <summary>
    /// Text marker for the severity: an exclamation mark for Critical, a warning sign for Warning
    /// and the letter i for any other value.
    /// </summary>
    public string SeverityGlyph => Severity switch
    {
        FontConflictSeverity.Critical => "!",
        FontConflictSeverity.Warning => "⚠",
        _ => "i"
    };

    /// <summary>
    /// Uses the same color mapping as FontConflictBadge, so a group header and its badges match for
    /// a given severity.
    /// </summary>
    public Brush SeverityBrush => Severity switch
    {
        FontConflictSeverity.Critical => Brushes.Firebrick,
        FontConflictSeverity.Warning => Brushes.DarkOrange,
        _ => Brushes.SlateGray
    };
}

/// <summary>
/// A scanned font file. Its identity and metadata are init-only, while the temporary activation
/// state and the activation error text raise change notifications for the UI.
/// </summary>
public sealed class FontFileInfo : ObservableObject
{
    /// <summary>
    /// Changed only through IsTemporarilyActive, so the computed IsAvailableToWindows is announced
    /// along with it.
    /// </summary>
    private bool _isTemporarilyActive;
    private bool _isActivationChanging;

    public string FilePath { get; init; } = string.Empty;
    /// <summary>
    /// Derived from FilePath on every read; an empty path gives an empty file name.
    /// </summary>
    public string FileName => Path.GetFileName(FilePath);
    public string DisplayName { get; init; } = string.Empty;
    public string FamilyName { get; init; } = string.Empty;
    public string FaceName { get; init; } = string.Empty;
    public string Win32FamilyName { get; init; } = string.Empty;
    public string Win32FaceName { get; init; } = string.Empty;
    public string Style { get; init; } = string.Empty;
    public string Weight { get; init; } = string.Empty;
    public string Stretch { get; init; } = string.Empty;
    public string Version { get; init; } = string.Empty;
    public string PostScriptName { get; init; } = string.Empty;
    public string Sha256Hash { get; init; } = string.Empty;
    public string Manufacturer { get; init; } = string.Empty;
    public string Designer { get; init; } = string.Empty;
    public string Copyright { get; init; } = string.Empty;
    public string Error { get; init; } = string.Empty;
    public FontSourceKind SourceKind { get; init; }
    /// <summary>
    /// Both collections are created once and never replaced, so bindings stay attached and callers
    /// change only their contents.
    /// </summary>
    public ObservableCollection<FontFolderAssignmentBadge> FolderBadges { get; } = new();
    public ObservableCollection<FontConflictBadge> ConflictBadges { get; } = new();

    private string _activationError = string.Empty;

    public string ActivationError
    {
        get => _activationError;
        set
        {
            // SetProperty returns true only when the value actually changed. HasActivationError is
            // computed, so bindings on it refresh only because it is raised here.
            if (SetProperty(ref _activationError, value))
            {
                OnPropertyChanged(nameof(HasActivationError));
            }
        }
    }

    public bool HasError => !string.IsNullOrWhiteSpace(Error);

    /// <summary>
    /// Counts both system-wide and per-user installations; every other source kind is treated as
    /// not installed.
    /// </summary>
    public bool IsInstalled => SourceKind is FontSourceKind.WindowsFonts or FontSourceKind.UserFonts;

    public bool IsTemporarilyActive
    {
        get => _isTemporarilyActive;
        set
        {
            // IsAvailableToWindows depends on this flag, so its change must be raised here.
            // IsInstalled comes from the init-only SourceKind and cannot change later.
            if (SetProperty(ref _isTemporarilyActive, value))
            {
                OnPropertyChanged(nameof(IsAvailableToWindows));
            }
        }
    }

    public bool IsActivationChanging
    {
        get => _isActivationChanging;
        // Only notifies; no other property here reads this flag.
        set => SetProperty(ref _isActivationChanging, value);
    }

    /// <summary>
    /// True for an installed font or a temporarily activated one. A loaded file that is neither
    /// installed nor activated returns false.
    /// </summary>
    public bool IsAvailableToWindows => IsInstalled || IsTemporarilyActive;

    /// <summary>
    /// Only uninstalled files that loaded without an error and have a path qualify. For example, a
    /// per-user installed font returns false even when its path is set.
    /// </summary>
    public bool CanBeTemporarilyActivated => !IsInstalled && !HasError && !string.IsNullOrWhiteSpace(FilePath);

    public bool HasActivationError => !string.IsNullOrWhiteSpace(ActivationError);
}

/// <summary>
/// A badge naming a folder that a font is assigned to, with an optional color tag taken from
/// ColorHex.
/// </summary>
public sealed class FontFolderAssignmentBadge
{
    public string Name { get; init; } = string.Empty;
    public string? ColorHex { get; init; }
    public bool HasColorTag => !string.IsNullOrWhiteSpace(ColorHex);
    /// <summary>
    /// Builds a new brush on every read instead of caching one.
    /// </summary>
    public Brush ColorTagBrush => CreateBrush(ColorHex);

    /// <summary>
    /// Parses the color string with WPF's BrushConverter. A blank value or any exception from
    /// parsing or from the cast to SolidColorBrush gives a transparent brush, so a bad color string
    /// never throws out of the getter.
    /// </summary>
    private static Brush CreateBrush(string? colorHex)
    {
        if (string.IsNullOrWhiteSpace(colorHex))
        {
            return Brushes.Transparent;
        }

        try
        {
            var brush = (SolidColorBrush)new BrushConverter().ConvertFromString(colorHex)!;
            // Freezing makes the brush immutable, which lets WPF share it across threads.
            brush.Freeze();
            return brush;
        }
        catch
        {
            return Brushes.Transparent;
        }
    }
}

/// <summary>
/// A stored font folder. ParentId is nullable, so a folder can exist without a parent, and
/// SortOrder comes with the folder. Both timestamps are kept as strings, not as parsed dates.
/// </summary>
public sealed class FontFolder
{
    public long Id { get; init; }
    public string Name { get; init; } = string.Empty;
    public long? ParentId { get; init; }
    public int SortOrder { get; init; }
    public string? ColorHex { get; init; }
    public string ProjectName { get; init; } = string.Empty;
    public string CustomerName { get; init; } = string.Empty;
    public string Languages { get; init; } = string.Empty;
    public string Notes { get; init; } = string.Empty;
    public string CreatedUtc { get; init; } = string.Empty;
    public string UpdatedUtc { get; init; } = string.Empty;
    public int AssignedFontCount { get; init; }
    public bool AutoActivate { get; init; }
    public bool ActivationSetActive { get; init; }
}

/// <summary>
/// An Id and display-name pair for one filter choice; both must be given at construction.
/// </summary>
public sealed class FontFilterOption
{
    public required string Id { get; init; }
    public required string DisplayName { get; init; }
}

/// <summary>
/// Progress report for a batch of activations: how many of TotalCount are complete, and the file
/// this report refers to.
/// </summary>
public sealed record FontActivationBatchProgress(
    int CompletedCount,
    int TotalCount,
    string FilePath);

/// <summary>
/// Outcome of one activation call. Succeeded is set on its own and is not derived from
/// ErrorMessage, so callers should read the flag.
/// </summary>
public sealed class FontActivationResult
{
    public bool Succeeded { get; init; }
    public int AddedFontCount { get; init; }
    public int RemovedCallCount { get; init; }
    public string FilePath { get; init; } = string.Empty;
    public string ErrorMessage { get; init; } = string.Empty;
}


/// <summary>
/// One page of a specimen sheet: font identification plus preview segments for character groups, a
/// code point range and sample text. IsOverviewPage and IsSampleTextPage mark the page kind.
/// </summary>
public sealed class SpecimenSheetPageSnapshot
{
    public string FontName { get; init; } = string.Empty;
    public string FileName { get; init; } = string.Empty;
    public string Version { get; init; } = string.Empty;
    public string PostScriptName { get; init; } = string.Empty;
    public string RangeName { get; init; } = string.Empty;
    public FontFamily PreviewFontFamily { get; init; } = new("Segoe UI");
    /// <summary>
    /// Default point size for the specimen rows when the builder does not set one.
    /// </summary>
    public double SpecimenFontSize { get; init; } = 28;
    public IReadOnlyList<PreviewTextSegment> UppercaseSegments { get; init; } = Array.Empty<PreviewTextSegment>();
    public IReadOnlyList<PreviewTextSegment> LowercaseSegments { get; init; } = Array.Empty<PreviewTextSegment>();
    public IReadOnlyList<PreviewTextSegment> NumberSegments { get; init; } = Array.Empty<PreviewTextSegment>();
    public IReadOnlyList<PreviewTextSegment> PunctuationPrimarySegments { get; init; } = Array.Empty<PreviewTextSegment>();
    public IReadOnlyList<PreviewTextSegment> PunctuationSecondarySegments { get; init; } = Array.Empty<PreviewTextSegment>();
    public IReadOnlyList<PreviewTextSegment> CurrencySegments { get; init; } = Array.Empty<PreviewTextSegment>();
    public IReadOnlyList<PreviewTextSegment> RangeSegments { get; init; } = Array.Empty<PreviewTextSegment>();
    public IReadOnlyList<PreviewTextSegment> SampleTextSegments { get; init; } = Array.Empty<PreviewTextSegment>();
    public bool IsOverviewPage { get; init; }
    public bool IsSampleTextPage { get; init; }
    public int PageNumber { get; init; }
    public int TotalPages { get; init; }
    public DateTime CreatedAt { get; init; } = DateTime.Now;
    public string PageNumberText => $"{PageNumber} / {TotalPages}";
    public string CreatedAtText => CreatedAt.ToString("dd.MM.yyyy HH:mm");

    // Largest size from 40 down to 20 at which the font name fits into 500 units.
    public double FontNameFontSize => CalculateFontNameFontSize();

    /// <summary>
    /// Measures the name in the page's preview family at normal style, weight and stretch. It
    /// starts at 40 and shrinks by one per step until the width is 500 or less. For example, a name
    /// 560 wide at size 40 is about 14 per unit, so size 36 gives 504 (too wide) and size 35 gives
    /// 490, which returns 35. A blank name returns 40 without measuring.
    /// </summary>
    private double CalculateFontNameFontSize()
    {
        if (string.IsNullOrWhiteSpace(FontName))
        {
            return 40;
        }

        try
        {
            // Uses the page's own preview family, so the title size depends on the font being
            // shown.
            var typeface = new Typeface(
                PreviewFontFamily,
                FontStyles.Normal,
                FontWeights.Normal,
                FontStretches.Normal);
            for (double size = 40; size >= 20; size--)
            {
                // Passing 1.0 pixels per DIP measures in device-independent units without DPI
                // scaling. The width includes trailing spaces.
                var formatted = new FormattedText(
                    FontName,
                    System.Globalization.CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight,
                    typeface,
                    size,
                    Brushes.Black,
                    1.0);

                if (formatted.WidthIncludingTrailingWhitespace <= 500)
                {
                    return size;
                }
            }
        }
        catch
        {
            // If measurement fails, fall through to the minimum size.
        }

        // Reached when the name is still too wide at size 20 or when measuring throws, so the
        // result always stays between 20 and 40.
        return 20;
    }
}

/// <summary>
/// The whole specimen sheet for one font: its name, a proposed PDF file name (empty by default) and
/// the ordered pages.
/// </summary>
public sealed class SpecimenSheetSnapshot
{
    public string FontName { get; init; } = string.Empty;
    public string DefaultPdfFileName { get; init; } = string.Empty;
    public IReadOnlyList<SpecimenSheetPageSnapshot> Pages { get; init; } = Array.Empty<SpecimenSheetPageSnapshot>();
}

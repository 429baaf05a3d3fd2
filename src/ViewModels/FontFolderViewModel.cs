/*
 * Wraps one folder record for binding in a tree view. Identity and the descriptive strings are
 * fixed at construction. Colour, activation flags, coverage status, name and font count are
 * observable, and their generated setters raise change events for the derived display properties
 * that read them. Every derived value is recomputed on each read rather than cached. Children
 * starts empty and holds nested folders.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using FontWerk.Models;

namespace FontWerk.ViewModels;

public sealed partial class FontFolderViewModel : ObservableObject
{
    public FontFolderViewModel(
        long? id,
        string name,
        long? parentId = null,
        string? colorHex = null,
        bool autoActivate = false,
        bool activationSetActive = false,
        string projectName = "",
        string customerName = "",
        string languages = "",
        string notes = "",
        string createdUtc = "",
        string updatedUtc = "")
    {
        Id = id;
        ParentId = parentId;
        Name = name;
        ColorHex = colorHex;
        AutoActivate = autoActivate;
        ActivationSetActive = activationSetActive;
        ProjectName = projectName;
        CustomerName = customerName;
        Languages = languages;
        Notes = notes;
        CreatedUtc = createdUtc;
        UpdatedUtc = updatedUtc;
    }

    public long? Id { get; }

    public long? ParentId { get; }

    /// <summary>
    /// IsVirtual depends only on Id being null, and a virtual folder never shows a count in
    /// DisplayName.
    /// </summary>
    public bool IsVirtual => Id is null;

    public ObservableCollection<FontFolderViewModel> Children { get; } = new();

    public string ProjectName { get; }

    public string CustomerName { get; }

    public string Languages { get; }

    public string Notes { get; }

    public string CreatedUtc { get; }

    public string UpdatedUtc { get; }

    /// <summary>
    /// Blank or whitespace-only text shows as "-", so empty fields still display a placeholder.
    /// </summary>
    public string ProjectNameDisplay => string.IsNullOrWhiteSpace(ProjectName)
        ? "-"
        : ProjectName;

    public string CustomerNameDisplay => string.IsNullOrWhiteSpace(CustomerName)
        ? "-"
        : CustomerName;

    public string LanguagesDisplay => string.IsNullOrWhiteSpace(Languages)
        ? "-"
        : Languages;

    public string NotesDisplay => string.IsNullOrWhiteSpace(Notes)
        ? "-"
        : Notes;

    public bool HasColorTag => !string.IsNullOrWhiteSpace(ColorHex);

    public Brush ColorTagBrush => CreateBrush(ColorHex);

    /// <summary>
    /// Each NotifyPropertyChangedFor makes the generated ColorHex setter also announce the listed
    /// derived properties. Any new property that reads this field needs its own attribute here, or
    /// bindings to it go stale.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ColorTagBrush))]
    [NotifyPropertyChangedFor(nameof(HasColorTag))]
    private string? colorHex;

    public string AutoActivateMarker => AutoActivate
        ? "↻"
        : string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(AutoActivateMarker))]
    private bool autoActivate;

    public bool HasActivationSetMarker => ActivationSetActive;

    public string ActivationSetMarker => ActivationSetActive
        ? "●"
        : string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ActivationSetMarker))]
    [NotifyPropertyChangedFor(nameof(HasActivationSetMarker))]
    private bool activationSetActive;

    /// <summary>
    /// NotChecked hides the coverage indicator. It and any unlisted status give an empty marker and
    /// a transparent brush.
    /// </summary>
    public bool HasCoverageStatus => CoverageStatus is not FolderCoverageStatus.NotChecked;

    public string CoverageMarker => CoverageStatus switch
    {
        FolderCoverageStatus.Complete => "✓",
        FolderCoverageStatus.Incomplete => "⚠",
        FolderCoverageStatus.Failed => "!",
        _ => string.Empty
    };

    public Brush CoverageStatusBrush => CoverageStatus switch
    {
        FolderCoverageStatus.Complete => Brushes.ForestGreen,
        FolderCoverageStatus.Incomplete => Brushes.DarkOrange,
        FolderCoverageStatus.Failed => Brushes.Firebrick,
        _ => Brushes.Transparent
    };

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CoverageMarker))]
    [NotifyPropertyChangedFor(nameof(CoverageStatusBrush))]
    [NotifyPropertyChangedFor(nameof(HasCoverageStatus))]
    private FolderCoverageStatus coverageStatus;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(DisplayName))]
    private string name = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(DisplayName))]
    private int assignedFontCount;

    /// <summary>
    /// Mirrors the tree item's selection, so a folder selected in code shows as selected.
    /// </summary>
    [ObservableProperty]
    private bool isSelected;

    /// <summary>
    /// For example, Name "Logos" with count 3 and Id 7 gives "Logos (3)". A count of 0, or a null
    /// Id, gives just "Logos".
    /// </summary>
    public string DisplayName => !IsVirtual && AssignedFontCount > 0
        ? $"{Name} ({AssignedFontCount})"
        : Name;

    /// <summary>
    /// Blank or unparsable text yields Transparent, so a bad stored colour never throws during
    /// binding. Text such as "Red" or "#RRGGBB" parses into a brush.
    /// </summary>
    private static Brush CreateBrush(string? colorHex)
    {
        if (string.IsNullOrWhiteSpace(colorHex))
        {
            return Brushes.Transparent;
        }

        try
        {
            // The cast assumes the converter returns a SolidColorBrush. Any exception, including a
            // failed cast, falls through to the catch.
            var brush = (SolidColorBrush)new BrushConverter().ConvertFromString(colorHex)!;
            // Freezing makes the brush immutable and usable across threads. A fresh brush is built
            // on every read of ColorTagBrush.
            brush.Freeze();
            return brush;
        }
        catch
        {
            return Brushes.Transparent;
        }
    }
}

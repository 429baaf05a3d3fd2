/*
 * Update-check data and version ordering, plus the models for character coverage results, preview
 * text, sample text presets, missing glyph display and saved window placement. UpdateManifest maps
 * a JSON manifest's lower camelCase keys. SemanticVersion turns version strings into comparable
 * objects, so a latest or minimum version can be ordered against the running one.
 * UpdateCheckResult derives its available, required and error flags from Status alone;
 * UpdateRequired counts as both available and required. FontCoverageResult treats a result with no
 * error message as successful and reports 100 percent when nothing is required. Apart from
 * WindowPlacementSettings, every type is fixed once constructed.
 */
using System.Text;

namespace FontWerk.Models;

/// <summary>
/// Every property is nullable, so a manifest that omits a key deserializes with null there instead
/// of failing, and callers must check each value.
/// </summary>
public sealed class UpdateManifest
{
    /// <summary>
    /// The attribute binds the property to this exact JSON key, whatever naming policy the
    /// serializer uses.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("app")]
    public string? App { get; init; }

    [System.Text.Json.Serialization.JsonPropertyName("channel")]
    public string? Channel { get; init; }

    /// <summary>
    /// Versions arrive as plain strings. Ordering them needs SemanticVersion, because ordinal
    /// string order would put 1.10.0 below 1.9.0.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("latestVersion")]
    public string? LatestVersion { get; init; }

    [System.Text.Json.Serialization.JsonPropertyName("minimumSupportedVersion")]
    public string? MinimumSupportedVersion { get; init; }

    [System.Text.Json.Serialization.JsonPropertyName("releaseDate")]
    public string? ReleaseDate { get; init; }

    [System.Text.Json.Serialization.JsonPropertyName("downloadUrl")]
    public string? DownloadUrl { get; init; }

    [System.Text.Json.Serialization.JsonPropertyName("releaseNotesUrl")]
    public string? ReleaseNotesUrl { get; init; }

    /// <summary>
    /// Optional; it is null when the manifest has no checksum entry.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("sha256")]
    public string? Sha256 { get; init; }
}

/// <summary>
/// Ergebnis einer Update-Pruefung.
/// </summary>
public sealed class UpdateCheckResult
{
    /// <summary>
    /// Ergebnisstatus der Pruefung.
    /// </summary>
    public UpdateCheckStatus Status { get; init; }

    /// <summary>
    /// Build-Variante der laufenden Instanz.
    /// </summary>
    public DistributionChannel DistributionChannel { get; init; }

    /// <summary>
    /// Neueste verfuegbare Version laut Zielkanal.
    /// </summary>
    public string? LatestVersion { get; init; }

    /// <summary>
    /// Kleinste noch unterstuetzte Version laut Manifest.
    /// </summary>
    public string? MinimumSupportedVersion { get; init; }

    /// <summary>
    /// Download-Adresse des Installers.
    /// </summary>
    public string? DownloadUrl { get; init; }

    /// <summary>
    /// Adresse der Release-Notiz-Seite.
    /// </summary>
    public string? ReleaseNotesUrl { get; init; }

    /// <summary>
    /// SHA256-Pruefsumme des Installers, falls im Manifest vorhanden.
    /// </summary>
    public string? Sha256 { get; init; }

    /// <summary>
    /// Ausnahme bei Fehlern im Update-Pruefung, falls vorhanden.
    /// </summary>
    public Exception? Exception { get; init; }

    /// <summary>
    /// Diagnoseinformationen zum Update-Pruefung.
    /// </summary>
    public string? DiagnosticMessage { get; init; }

    /// <summary>
    /// Gibt an, ob fuer die installierte Version ein Update vorliegt.
    /// </summary>
    public bool IsUpdateAvailable =>
        Status is UpdateCheckStatus.UpdateAvailable or UpdateCheckStatus.UpdateRequired;

    /// <summary>
    /// Gibt an, ob ein Update aufgrund der Mindestversion notwendig ist.
    /// </summary>
    public bool IsRequired => Status == UpdateCheckStatus.UpdateRequired;

    /// <summary>
    /// Gibt an, ob die Update-Pruefung fehlgeschlagen ist.
    /// </summary>
    public bool IsError =>
        Status is UpdateCheckStatus.Failed or UpdateCheckStatus.InvalidManifest;

    /// <summary>
    /// Die aktuell laufende Version.
    /// </summary>
    public string CurrentVersion { get; init; } = string.Empty;
}

/// <summary>
/// Konfigurationseinstellungen fuer die Update-Pruefung.
/// </summary>
public sealed class UpdateOptions
{
    /// <summary>
    /// Gibt an, ob die Update-Pruefung ueber das Netzwerk aktiviert ist.
    /// </summary>
    public bool EnableNetworkUpdateCheck { get; init; } = true;

    /// <summary>
    /// Zielkanal fuer Updates, in der Regel "stable".
    /// </summary>
    public string Channel { get; init; } = "stable";

    /// <summary>
    /// Build-Variante der laufenden Instanz.
    /// </summary>
    public DistributionChannel DistributionChannel { get; init; }

    /// <summary>
    /// URL des Update-Manifests fuer den konfigurierten Kanal.
    /// </summary>
    public string? ManifestUrl { get; init; }
}

/// <summary>
/// Semantische Versionsnummer im Format Major.Minor.Patch mit optionalem Pre-Release-Teil.
/// </summary>
public sealed class SemanticVersion : IComparable<SemanticVersion>
{
    /// <summary>
    /// Die Major-Versionsnummer.
    /// </summary>
    public int Major { get; }
    /// <summary>
    /// Die Minor-Versionsnummer.
    /// </summary>
    public int Minor { get; }
    /// <summary>
    /// Die Patch-Versionsnummer.
    /// </summary>
    public int Patch { get; }
    /// <summary>
    /// Der optionale Pre-Release-Auszeichner.
    /// </summary>
    public string? Prerelease { get; }

    /// <summary>
    /// Accepts exactly three dot-separated numbers without leading zeros, such as 0.9.12 but not
    /// 01.2.3. An optional hyphen suffix of letters, digits, dots and hyphens may follow. The
    /// anchors reject prefixes such as v1.2.3 and any trailing text. Build metadata never reaches
    /// this pattern because TryParse strips it first.
    /// </summary>
    private static readonly System.Text.RegularExpressions.Regex VersionRegex = new(
        @"^(?<major>0|[1-9]\d*)\.(?<minor>0|[1-9]\d*)\.(?<patch>0|[1-9]\d*)(?:-(?<pre>[0-9A-Za-z.-]+))?$",
        System.Text.RegularExpressions.RegexOptions.CultureInvariant | System.Text.RegularExpressions.RegexOptions.Compiled);

    /// <summary>
    /// Private, so instances come only from TryParse. A blank prerelease is stored as null, which
    /// ToString and ComparePrerelease treat as no prerelease.
    /// </summary>
    private SemanticVersion(int major, int minor, int patch, string? prerelease)
    {
        Major = major;
        Minor = minor;
        Patch = patch;
        Prerelease = string.IsNullOrWhiteSpace(prerelease) ? null : prerelease;
    }

    /// <summary>
    /// Versucht, einen Versionsstring zu parsen.
    /// </summary>
    /// <param name="value">Der zu parsende Versionsstring.</param>
    /// <param name="version">Das geparste Versionsobjekt, falls erfolgreich.</param>
    /// <returns><see langword="true"/> bei erfolgreichem Parsen; andernfalls <see langword="false"/>.</returns>
    public static bool TryParse(string? value, out SemanticVersion version)
    {
        // Assigned before any check, so the out value is always a usable 0.0.0 object even when
        // parsing fails. Callers must still rely on the return value.
        version = new SemanticVersion(0, 0, 0, null);

        if (string.IsNullOrWhiteSpace(value))
        {
            return false;
        }

        // Surrounding whitespace is removed first, so " 1.2.3 " parses like "1.2.3".
        var trimmed = value.Trim();
        // Everything from the first plus sign is build metadata and is cut off. So 1.2.3+build.7
        // parses as 1.2.3, and two versions that differ only in metadata compare as equal.
        var plusIndex = trimmed.IndexOf('+');
        if (plusIndex >= 0)
        {
            trimmed = trimmed[..plusIndex];
        }

        var match = VersionRegex.Match(trimmed);
        if (!match.Success)
        {
            return false;
        }

        // The pattern already guarantees that each group holds only digits, so invariant parsing
        // just converts them. A missing pre group gives null. For example, 1.4.0-beta.2 gives 1,
        // 4, 0 and beta.2.
        version = new SemanticVersion(
            int.Parse(match.Groups["major"].Value, System.Globalization.CultureInfo.InvariantCulture),
            int.Parse(match.Groups["minor"].Value, System.Globalization.CultureInfo.InvariantCulture),
            int.Parse(match.Groups["patch"].Value, System.Globalization.CultureInfo.InvariantCulture),
            match.Groups["pre"].Success ? match.Groups["pre"].Value : null);

        return true;
    }

    /// <summary>
    /// Vergleicht diese Version mit einer anderen Version.
    /// </summary>
    /// <param name="other">Die zu vergleichende Version.</param>
    /// <returns>Ein negativer Wert, wenn diese Version früher ist, Null bei Gleichheit und ein positiver Wert wenn diese Version später ist.</returns>
    public int CompareTo(SemanticVersion? other)
    {
        // Any version ranks above null.
        if (other is null)
        {
            return 1;
        }

        // The numeric fields decide in the order major, minor, patch, and the first difference
        // wins, so 2.0.0 is later than 1.99.99.
        var majorComparison = Major.CompareTo(other.Major);
        if (majorComparison != 0)
        {
            return majorComparison;
        }

        var minorComparison = Minor.CompareTo(other.Minor);
        if (minorComparison != 0)
        {
            return minorComparison;
        }

        var patchComparison = Patch.CompareTo(other.Patch);
        if (patchComparison != 0)
        {
            return patchComparison;
        }

        // The prerelease tag decides only when all three numbers match.
        return ComparePrerelease(Prerelease, other.Prerelease);
    }

    /// <summary>
    /// Gibt den String-Representation dieser Version zurück.
    /// </summary>
    /// <returns>Die Version im Format Major.Minor.Patch oder Major.Minor.Patch-Prerelease.</returns>
    public override string ToString() =>
        string.IsNullOrWhiteSpace(Prerelease)
            ? $"{Major}.{Minor}.{Patch}"
            : $"{Major}.{Minor}.{Patch}-{Prerelease}";

    /// <summary>
    /// Orders prerelease tags identifier by identifier, splitting them at dots. For example, beta.2
    /// against beta.10 compares 2 with 10 as numbers and returns a negative value, whereas plain
    /// text order would put beta.10 first.
    /// </summary>
    private static int ComparePrerelease(string? left, string? right)
    {
        // No tag on either side means the versions are equal.
        if (string.IsNullOrWhiteSpace(left) && string.IsNullOrWhiteSpace(right))
        {
            return 0;
        }

        // A release outranks any prerelease with the same numbers, so 1.0.0 is later than
        // 1.0.0-rc.1.
        if (string.IsNullOrWhiteSpace(left))
        {
            return 1;
        }

        // The mirror case: only the right side is a release, so the left side is earlier.
        if (string.IsNullOrWhiteSpace(right))
        {
            return -1;
        }

        // Empty identifiers from doubled dots are dropped, so alpha..1 compares like alpha.1.
        var leftParts = left.Split('.', StringSplitOptions.RemoveEmptyEntries);
        var rightParts = right.Split('.', StringSplitOptions.RemoveEmptyEntries);
        var count = Math.Max(leftParts.Length, rightParts.Length);

        // Walks the longer list. When every shared identifier is equal, the side with fewer
        // identifiers is earlier, so alpha sorts before alpha.1.
        for (var index = 0; index < count; index++)
        {
            if (index >= leftParts.Length)
            {
                return -1;
            }

            if (index >= rightParts.Length)
            {
                return 1;
            }

            var leftPart = leftParts[index];
            var rightPart = rightParts[index];
            // NumberStyles.None accepts digits only, so a sign or a space makes an identifier
            // textual. A digit run too large for int also fails to parse and is then compared as
            // text.
            var leftIsNumeric = int.TryParse(leftPart, System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out var leftNumber);
            var rightIsNumeric = int.TryParse(rightPart, System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out var rightNumber);

            // Both identifiers are numeric: they compare by value, so 007 equals 7, and the loop
            // continues only when they are equal.
            if (leftIsNumeric && rightIsNumeric)
            {
                var numberComparison = leftNumber.CompareTo(rightNumber);
                if (numberComparison != 0)
                {
                    return numberComparison;
                }

                continue;
            }

            // One identifier is numeric and the other is text: the numeric one is earlier, so
            // 1.0.0-1 precedes 1.0.0-alpha.
            if (leftIsNumeric != rightIsNumeric)
            {
                return leftIsNumeric ? -1 : 1;
            }

            // Text identifiers compare ordinally by character code, so uppercase letters sort
            // before lowercase ones and RC comes before beta.
            var textComparison = string.CompareOrdinal(leftPart, rightPart);
            if (textComparison != 0)
            {
                return textComparison;
            }
        }

        // Reached only when both tags have the same number of identifiers and all of them are
        // equal.
        return 0;
    }
}

/// <summary>
/// Ergebnis einer Zeichenabdeckungspruefung fuer eine Schriftdatei.
/// </summary>
public sealed class FontCoverageResult
{
    /// <summary>
    /// Der Pfad zur geprüften Schriftdatei.
    /// </summary>
    public required string FontFilePath { get; init; }
    /// <summary>
    /// Die ID der aktuellen Deckungssatz-Auswahl.
    /// </summary>
    public required string CoverageSetId { get; init; }
    /// <summary>
    /// Die Anzahl der erforderten Zeichencodepunkte.
    /// </summary>
    public int RequiredCount { get; init; }
    /// <summary>
    /// Die Anzahl der von der Schriftdatei unterstützten Zeichencodepunkte.
    /// </summary>
    public int SupportedCount { get; init; }
    /// <summary>
    /// Die Liste der fehlenden Glyphen.
    /// </summary>
    public IReadOnlyList<MissingGlyphInfo> MissingGlyphs { get; init; } = Array.Empty<MissingGlyphInfo>();
    /// <summary>
    /// Gibt an, ob die Prüfung erfolgreich abgeschlossen werden konnte.
    /// </summary>
    public bool Succeeded => string.IsNullOrWhiteSpace(ErrorMessage);
    /// <summary>
    /// Gibt an, ob alle erforderlichen Glyphen in der Schriftdatei enthalten sind.
    /// </summary>
    public bool IsComplete => Succeeded && MissingGlyphs.Count == 0;
    /// <summary>
    /// Die Deckung in Prozent; 100, wenn keine Zeichen erforderlich sind.
    /// </summary>
    public double CoveragePercent => RequiredCount == 0 ? 100d : SupportedCount * 100d / RequiredCount;
    /// <summary>
    /// Fehlermeldung bei der Prüfung.
    /// </summary>
    public string ErrorMessage { get; init; } = string.Empty;
}

/// <summary>
/// Ein Textabschnitt der Vorschau.
/// </summary>
public sealed class PreviewTextSegment
{
    /// <summary>
    /// Der Text des Abschnitts.
    /// </summary>
    public required string Text { get; init; }
    /// <summary>
    /// Gibt an, ob die Zeichen des Abschnitts in der Schriftdatei fehlen.
    /// </summary>
    public bool IsMissing { get; init; }
}

/// <summary>
/// Vorlage fuer einen Probentext.
/// </summary>
public sealed class SampleTextPreset
{
    /// <summary>
    /// Die Kennung der benutzerdefinierten Vorlage.
    /// </summary>
    public const string CustomId = "custom";

    /// <summary>
    /// Die Kennung der Vorlage.
    /// </summary>
    public required string Id { get; init; }
    /// <summary>
    /// Der Anzeigename.
    /// </summary>
    public required string DisplayName { get; init; }
    /// <summary>
    /// Der Gruppenname für die Gruppierung.
    /// </summary>
    public required string GroupName { get; init; }
    /// <summary>
    /// Der Probentext für die Vorschau, falls verfügbar.
    /// </summary>
    public string SampleText { get; init; } = string.Empty;
    /// <summary>
    /// Liste der benötigten Codepoint-Bereiche.
    /// </summary>
    public IReadOnlyList<CodePointRange> RequiredRanges { get; init; } = Array.Empty<CodePointRange>();
    /// <summary>
    /// Liste der benötigten Codepoints.
    /// </summary>
    public IReadOnlyList<int> RequiredCodePoints { get; init; } = Array.Empty<int>();
    /// <summary>
    /// Gibt an, ob der Wert benutzerdefiniert ist.
    /// </summary>
    public bool IsCustom => string.Equals(Id, CustomId, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Liefert den Anzeigenamen.
    /// </summary>
    public override string ToString() => DisplayName;
}


/// <summary>
/// Ein in der Schriftdatei fehlendes Zeichen.
/// </summary>
public sealed class MissingGlyphInfo
{
    /// <summary>
    /// Der Codepoints-wert als Ganzzahl.
    /// </summary>
    public required int CodePoint { get; init; }
    /// <summary>
    /// Der Anzeigetext für die Darstellung in der Oberfläche.
    /// </summary>
    public string DisplayText
    {
        get
        {
            // Space and no-break space are shown as visible symbols, so they do not appear as
            // empty cells. Values that are not valid Unicode scalars, such as surrogates, negative
            // numbers or numbers above 0x10FFFF, show the replacement character instead of
            // throwing from the Rune constructor. UnicodeNotation pads to four hex digits up to
            // 0xFFFF and to six above it, such as U+00E9 and U+01F600.
            return CodePoint switch
            {
                0x20 => "␠",
                0xA0 => "⍽",
                _ => Rune.IsValid(CodePoint) ? new Rune(CodePoint).ToString() : "�"
            };
        }
    }
    /// <summary>
    /// Der Unicode-notation des Zeichens.
    /// </summary>
    public string UnicodeNotation => CodePoint > 0xFFFF ? $"U+{CodePoint:X6}" : $"U+{CodePoint:X4}";
}

/// <summary>
/// Gespeicherte Position und Groesse eines Fensters.
/// </summary>
public sealed class WindowPlacementSettings
{
    /// <summary>
    /// Gibt an, ob der Wert bounds vorhanden ist.
    /// </summary>
    public bool HasBounds => Left.HasValue && Top.HasValue && Width.HasValue && Height.HasValue;

    /// <summary>
    /// Die linke Fensterkoordinate.
    /// </summary>
    public double? Left { get; set; }

    /// <summary>
    /// Die obere Fensterkoordinate.
    /// </summary>
    public double? Top { get; set; }

    /// <summary>
    /// Die breite des Fensters.
    /// </summary>
    public double? Width { get; set; }

    /// <summary>
    /// Die höhe des Fensters.
    /// </summary>
    public double? Height { get; set; }

    /// <summary>
    /// Gibt an, ob das Fenster maximiert ist.
    /// </summary>
    public bool IsMaximized { get; set; }
}

/*
 * Builds a snapshot of a multi-page specimen sheet for the selected font, and keeps the
 * sample-text preset list and its selection in step with the saved settings. The snapshot method
 * gathers every text the sheet will show and asks the coverage service which of those code points
 * the font lacks. It then splits the sample text into pages and stamps each page with the same
 * font metadata, page total and timestamp. The set of missing code points feeds every segment
 * build, so each shown character can be marked. The preset methods raise guard flags while they
 * rebuild and reselect, and clear them in finally blocks even when a step throws.
 */
using System.IO;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using FontWerk.Models;
using FontWerk.Services;
using FontFamily = System.Windows.Media.FontFamily;

namespace FontWerk.ViewModels;

public partial class MainViewModel : ObservableObject
{
    /// <summary>
    /// Throws when no font is selected, so callers must check the selection first. Blank metadata
    /// and range fields become "-", so no page shows an empty value.
    /// </summary>
    private async Task<SpecimenSheetSnapshot> CreateSpecimenSheetSnapshotAsync()
    {
        FontFileInfo selectedFont = SelectedFont
            ?? throw new InvalidOperationException("A font must be selected before creating a specimen sheet.");

        string fontName = string.IsNullOrWhiteSpace(selectedFont.DisplayName)
            ? _localizationService.GetString("SpecimenSheet.NoFontSelected", "Keine Schrift ausgewählt")
            : selectedFont.DisplayName;

        string rangeName = string.IsNullOrWhiteSpace(SpecimenSelectedRangeTitle)
            ? "-"
            : SpecimenSelectedRangeTitle;

        string rangeText = string.IsNullOrWhiteSpace(SpecimenSelectedRangeText)
            ? "-"
            : SpecimenSelectedRangeText;

        string sampleText = string.IsNullOrWhiteSpace(SpecimenSampleText)
            ? GetDefaultSpecimenSampleText()
            : SpecimenSampleText;

        // A non-positive size falls back to 28 and is then clamped to 12..72. For example, 0 gives
        // 28, 8 gives 12 and 100 gives 72.
        double specimenFontSize = Math.Clamp(SpecimenFontSize <= 0 ? 28d : SpecimenFontSize, 12d, 72d);

        FontFamily previewFontFamily = SelectedPreviewFontFamily;
        // Every section's text is joined so that coverage is checked in a single pass for all
        // characters the sheet can display.
        string requiredText =
            SpecimenUppercaseText +
            SpecimenLowercaseText +
            SpecimenNumberText +
            SpecimenPunctuationPrimaryText +
            SpecimenPunctuationSecondaryText +
            SpecimenCurrencyText +
            rangeText +
            sampleText;

        IReadOnlyList<int> requiredCodePoints =
            CharacterCoverageCodePointBuilder.FromText(requiredText);

        IReadOnlySet<int> missingCodePoints;

        // When the font is flagged as broken, has no path or its file is gone, every required code
        // point counts as missing. Each character is then marked instead of the analysis being
        // attempted.
        if (selectedFont.HasError ||
            string.IsNullOrWhiteSpace(selectedFont.FilePath) ||
            !File.Exists(selectedFont.FilePath))
        {
            missingCodePoints = requiredCodePoints.ToHashSet();
        }
        else
        {
            // The call passes CancellationToken.None, so this analysis cannot be cancelled once it
            // starts.
            var coverageResult = await _fontCoverageService
                .AnalyzeAsync(
                    selectedFont.FilePath,
                    "specimen-sheet-all-sections",
                    requiredCodePoints,
                    CancellationToken.None);

            // A failed analysis is treated the same as an unreadable font: everything required is
            // marked missing.
            missingCodePoints = coverageResult.Succeeded
                ? coverageResult.MissingGlyphs
                    .Select(glyph => glyph.CodePoint)
                    .ToHashSet()
                : requiredCodePoints.ToHashSet();
        }

        IReadOnlyList<string> sampleTextPages =
            SpecimenSheetTextPaginator.Paginate(
                sampleText,
                previewFontFamily,
                specimenFontSize);

        // The overview page comes first and each paginated chunk adds one page. With 3 sample
        // chunks, totalPages is 4 and the sample pages are numbered 2 to 4.
        int totalPages = 1 + sampleTextPages.Count;
        // The timestamp is read once so that all pages carry the same creation time.
        DateTime createdAt = DateTime.Now;

        var pages = new List<SpecimenSheetPageSnapshot>(totalPages);

        // The overview page gets the character-section segments but no sample-text segments.
        // Sample pages get only sample-text segments.
        pages.Add(new SpecimenSheetPageSnapshot
        {
            FontName = fontName,
            FileName = selectedFont.FileName ?? "-",
            Version = string.IsNullOrWhiteSpace(selectedFont.Version) ? "-" : selectedFont.Version,
            PostScriptName = string.IsNullOrWhiteSpace(selectedFont.PostScriptName) ? "-" : selectedFont.PostScriptName,
            RangeName = rangeName,
            PreviewFontFamily = previewFontFamily,
            SpecimenFontSize = specimenFontSize,
            IsOverviewPage = true,
            UppercaseSegments =
                PreviewTextSegmentBuilder.Build(SpecimenUppercaseText, missingCodePoints),
            LowercaseSegments =
                PreviewTextSegmentBuilder.Build(SpecimenLowercaseText, missingCodePoints),
            NumberSegments =
                PreviewTextSegmentBuilder.Build(SpecimenNumberText, missingCodePoints),
            PunctuationPrimarySegments =
                PreviewTextSegmentBuilder.Build(SpecimenPunctuationPrimaryText, missingCodePoints),
            PunctuationSecondarySegments =
                PreviewTextSegmentBuilder.Build(SpecimenPunctuationSecondaryText, missingCodePoints),
            CurrencySegments =
                PreviewTextSegmentBuilder.Build(SpecimenCurrencyText, missingCodePoints),
            RangeSegments =
                PreviewTextSegmentBuilder.Build(rangeText, missingCodePoints),
            PageNumber = 1,
            TotalPages = totalPages,
            CreatedAt = createdAt
        });

        for (var index = 0; index < sampleTextPages.Count; index++)
        {
            pages.Add(new SpecimenSheetPageSnapshot
            {
                FontName = fontName,
                FileName = selectedFont.FileName ?? "-",
                Version = string.IsNullOrWhiteSpace(selectedFont.Version) ? "-" : selectedFont.Version,
                PostScriptName = string.IsNullOrWhiteSpace(selectedFont.PostScriptName) ? "-" : selectedFont.PostScriptName,
                RangeName = rangeName,
                PreviewFontFamily = previewFontFamily,
                SpecimenFontSize = specimenFontSize,
                IsSampleTextPage = true,
                SampleTextSegments =
                    PreviewTextSegmentBuilder.Build(sampleTextPages[index], missingCodePoints),
                PageNumber = index + 2,
                TotalPages = totalPages,
                CreatedAt = createdAt
            });
        }

        return new SpecimenSheetSnapshot
        {
            FontName = fontName,
            DefaultPdfFileName = CreateSpecimenPdfFileName(),
            Pages = pages
        };
    }

    /// <summary>
    /// Each character that Path.GetInvalidFileNameChars reports is replaced with an underscore. On
    /// Windows, "Foo:Bar" becomes "FontWerk_Musterblatt_Foo_Bar.pdf".
    /// </summary>
    private string CreateSpecimenPdfFileName()
    {
        string fontName = SelectedFont?.DisplayName;

        if (string.IsNullOrWhiteSpace(fontName))
        {
            fontName = "FontWerk";
        }

        var invalidCharacters = Path.GetInvalidFileNameChars()
            .ToHashSet();

        string safeFontName = new string(
            fontName
                .Select(character =>
                    invalidCharacters.Contains(character) ? '_' : character)
                .ToArray())
            .Trim();

        if (string.IsNullOrWhiteSpace(safeFontName))
        {
            safeFontName = "FontWerk";
        }

        return $"FontWerk_Musterblatt_{safeFontName}.pdf";
    }

    /// <summary>
    /// Supplies the sample text used when the user's specimen sample text is blank.
    /// </summary>
    private string GetDefaultSpecimenSampleText()
    {
        return _localizationService.GetString(
            "Specimen.Sample.Lorem",
            "Lorem ipsum dolor sit amet, consectetur adipiscing elit. Vivamus luctus urna sed urna ultricies ac tempor dui sagittis. Donec non enim in turpis pulvinar facilisis. Praesent dapibus, neque id cursus faucibus, tortor neque egestas augue, eu vulputate magna eros eu erat.");
    }

    /// <summary>
    /// The preset id is matched case-insensitively, with the custom preset as the fallback. A
    /// built-in preset overrides the saved text, while the custom preset restores savedSampleText.
    /// </summary>
    private void InitializeSampleTextSelection(string presetId, string savedSampleText)
    {
        _isInitializingSampleText = true;

        try
        {
            // The reload already selects a preset. The same lookup is repeated here to get the
            // instance whose text is applied.
            ReloadSampleTextPresets(presetId);

            var selectedPreset = SampleTextPresets
                .FirstOrDefault(p => string.Equals(p.Id, presetId, StringComparison.OrdinalIgnoreCase))
                ?? SampleTextPresets.FirstOrDefault(p => p.IsCustom);

            SelectedSampleTextPreset = selectedPreset;

            if (selectedPreset is not null && !selectedPreset.IsCustom)
            {
                SampleText = selectedPreset.SampleText;
            }
            else
            {
                SampleText = savedSampleText;
            }

            // The settings are written back with the resolved id. An unknown id becomes the custom
            // preset's id, or "custom" when no custom preset exists.
            _settings.SampleText = SampleText;
            _settings.SampleTextPresetId = selectedPreset?.Id ?? SampleTextPreset.CustomId;

            // Change notifications for the specimen properties are raised explicitly after the
            // sample text has been set.
            OnPropertyChanged(nameof(SpecimenSelectedRangeTitle));
            OnPropertyChanged(nameof(SpecimenSelectedRangeText));
            OnPropertyChanged(nameof(SpecimenSheet));
        }
        finally
        {
            _isInitializingSampleText = false;
        }
    }

    private void ReloadSampleTextPresets(string selectedPresetId)
    {
        _isReloadingSampleTextPresets = true;

        try
        {
            // The list is rebuilt from freshly created presets. The selection is then resolved
            // against these new instances, because the previously selected object is no longer in
            // the collection.
            SampleTextPresets.Clear();

            foreach (var preset in CreateSampleTextPresets())
            {
                SampleTextPresets.Add(preset);
            }

            // The view is refreshed so that any sorting or filtering sees the rebuilt list before
            // the selection is assigned.
            SampleTextPresetsView.Refresh();

            var selectedPreset = SampleTextPresets
                .FirstOrDefault(p => string.Equals(p.Id, selectedPresetId, StringComparison.OrdinalIgnoreCase))
                ?? SampleTextPresets.FirstOrDefault(p => p.IsCustom);

            SelectedSampleTextPreset = selectedPreset;
        }
        finally
        {
            _isReloadingSampleTextPresets = false;
        }
    }
}

/*
 * Shows preview text as a row of runs, one per segment, and paints segments flagged as missing
 * with a separate brush. Both dependency properties share one change callback, so replacing either
 * the segment sequence or the brush clears and rebuilds every run. Adding to or removing from the
 * same sequence instance raises no callback and leaves the shown runs unchanged.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using FontWerk.Models;

namespace FontWerk.Controls;

public sealed class FontCoverageTextBlock : TextBlock
{
    /// <summary>
    /// The default is null, which leaves the block with no inlines at all.
    /// </summary>
    public static readonly DependencyProperty SegmentsProperty =
        DependencyProperty.Register(
            nameof(Segments),
            typeof(IEnumerable<PreviewTextSegment>),
            typeof(FontCoverageTextBlock),
            new FrameworkPropertyMetadata(null, OnVisualPropertyChanged));

    /// <summary>
    /// Defaults to red; segments not marked missing keep the inherited foreground.
    /// </summary>
    public static readonly DependencyProperty MissingForegroundProperty =
        DependencyProperty.Register(
            nameof(MissingForeground),
            typeof(Brush),
            typeof(FontCoverageTextBlock),
            new FrameworkPropertyMetadata(Brushes.Red, OnVisualPropertyChanged));

    public IEnumerable<PreviewTextSegment>? Segments
    {
        get => (IEnumerable<PreviewTextSegment>?)GetValue(SegmentsProperty);
        set => SetValue(SegmentsProperty, value);
    }

    public Brush MissingForeground
    {
        get => (Brush)GetValue(MissingForegroundProperty);
        set => SetValue(MissingForegroundProperty, value);
    }

    private static void OnVisualPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs eventArgs)
    {
        if (dependencyObject is FontCoverageTextBlock fontCoverageTextBlock)
        {
            fontCoverageTextBlock.RebuildInlines();
        }
    }

    private void RebuildInlines()
    {
        // Clearing first keeps the runs from earlier rebuilds from piling up.
        Inlines.Clear();

        if (Segments is null)
        {
            return;
        }

        foreach (PreviewTextSegment segment in Segments)
        {
            Run run = new(segment.Text);

            if (segment.IsMissing)
            {
                run.Foreground = MissingForeground;
            }

            Inlines.Add(run);
        }
    }
}

/*
 * Shows progress for a batch of font activations in a window the user cannot close, because
 * OnClosing cancels every close until _canClose is set. The caller calls UpdateProgress for each
 * report and Complete at the end. Complete must set the flag before Close, or the close is
 * cancelled too.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using FontWerk.Models;

namespace FontWerk.Views;

public partial class FontActivationProgressDialog : Window
{
    private bool _canClose;

    public FontActivationProgressDialog(string title, string message)
    {
        InitializeComponent();
        Title = title;
        TitleTextBlock.Text = title;
        MessageTextBlock.Text = message;
    }

    public void UpdateProgress(FontActivationBatchProgress progress)
    {
        // A negative total becomes 0, and completed is clamped into 0..total, so 7 of 5 shows '5 /
        // 5'. A total of 0 switches to an indeterminate bar with no count text.
        var total = Math.Max(0, progress.TotalCount);
        var completed = Math.Clamp(progress.CompletedCount, 0, total);

        if (total == 0)
        {
            OperationProgressBar.IsIndeterminate = true;
            ProgressTextBlock.Text = string.Empty;
        }
        else
        {
            OperationProgressBar.IsIndeterminate = false;
            OperationProgressBar.Maximum = total;
            OperationProgressBar.Value = completed;
            ProgressTextBlock.Text = $"{completed} / {total}";
        }

        CurrentFileTextBlock.Text = string.IsNullOrWhiteSpace(progress.FilePath)
            ? string.Empty
            : Path.GetFileName(progress.FilePath);
    }

    public void Complete()
    {
        _canClose = true;
        Close();
    }

    private void OnClosing(object? sender, CancelEventArgs e)
    {
        if (!_canClose)
        {
            e.Cancel = true;
        }
    }
}

/*
 * Activates and deactivates font files for the user's session through the GDI font resource calls,
 * and tracks which paths this instance added. Every public operation first takes the single-slot
 * semaphore, so activations and deactivations never overlap. A separate lock guards the
 * tracked-path set so snapshot readers see it consistently. Single-path and batch methods funnel
 * into ActivateFontCore and DeactivateFontCore, and the async variants run them on the thread
 * pool. After any call that actually added or removed a font, a WM_FONTCHANGE broadcast tells
 * other top-level windows to refresh their font lists; batches send it once at the end instead of
 * per file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using FontWerk.Models;

namespace FontWerk.Services;

/// <summary>
/// Manages process-bound temporary font activation through the Win32 font resource API.
/// </summary>
public sealed class WindowsFontActivationService : IFontActivationService
{
    /// <summary>
    /// Sent to all top-level windows after the font table changes; SMTO_ABORTIFHUNG keeps a hung
    /// window from stalling the broadcast.
    /// </summary>
    private const uint WM_FONTCHANGE = 0x001D;
    private const uint SMTO_ABORTIFHUNG = 0x0002;
    /// <summary>
    /// Zero sets neither FR_PRIVATE nor FR_NOT_ENUM, so an added font is visible to and enumerable
    /// by other processes in the session, not just this one.
    /// </summary>
    private const uint PublicFontResourceFlags = 0;
    private static readonly IntPtr HWND_BROADCAST = new(0xffff);

    /// <summary>
    /// Guards _activeFontPaths only; it is held briefly and never across an await.
    /// </summary>
    private readonly object _gate = new();
    /// <summary>
    /// Serializes whole operations, including the broadcast; a count of one means at most one
    /// activation or deactivation runs at a time.
    /// </summary>
    private readonly SemaphoreSlim _operationGate = new(1, 1);
    /// <summary>
    /// Case-insensitive, so paths differing only in letter case count as the same tracked font.
    /// </summary>
    private readonly HashSet<string> _activeFontPaths = new(StringComparer.OrdinalIgnoreCase);

    [DllImport("gdi32.dll", CharSet = CharSet.Unicode)]
    private static extern int AddFontResourceEx(
        string name,
        uint fl,
        IntPtr res);

    [DllImport("gdi32.dll", CharSet = CharSet.Unicode)]
    private static extern bool RemoveFontResourceEx(
        string name,
        uint fl,
        IntPtr pdv);

    [DllImport("user32.dll", SetLastError = true)]
    private static extern IntPtr SendMessageTimeout(
        IntPtr hWnd,
        uint msg,
        IntPtr wParam,
        IntPtr lParam,
        uint flags,
        uint timeout,
        out IntPtr result);

    /// <summary>
    /// Gets a snapshot of the file paths currently tracked by this service instance.
    /// </summary>
    public IReadOnlyCollection<string> ActiveFontPaths
    {
        get
        {
            lock (_gate)
            {
                // Returns a copy so callers can enumerate it while operations change the set.
                return [.. _activeFontPaths];
            }
        }
    }

    /// <summary>
    /// Gets a value indicating whether a destructive font operation is currently running.
    /// </summary>
    public bool IsOperationInProgress => _operationGate.CurrentCount == 0;

    /// <summary>
    /// Waits until no destructive font operation is currently running.
    /// </summary>
    /// <param name="cancellationToken">The token that cancels the wait.</param>
    public async Task WaitForIdleAsync(
        CancellationToken cancellationToken = default)
    {
        // Acquiring and immediately releasing the gate completes once any running operation has
        // finished; a new one may start right afterwards.
        await _operationGate.WaitAsync(cancellationToken).ConfigureAwait(false);
        _operationGate.Release();
    }

    /// <inheritdoc />
    public FontActivationResult ActivateFont(string filePath)
    {
        // Blocks the calling thread until no other operation holds the gate.
        _operationGate.Wait();

        try
        {
            FontActivationResult result = ActivateFontCore(filePath);

            // Broadcast only when Windows actually added fonts; an already tracked path returns
            // zero and sends nothing.
            if (result.AddedFontCount > 0)
            {
                BroadcastFontChange();
            }

            return result;
        }
        finally
        {
            _operationGate.Release();
        }
    }

    /// <inheritdoc />
    public async Task<FontActivationResult> ActivateFontAsync(
        string filePath,
        CancellationToken cancellationToken = default)
    {
        await _operationGate.WaitAsync(cancellationToken).ConfigureAwait(false);

        try
        {
            // Task.Run moves the blocking Win32 calls and the broadcast off the caller's thread;
            // the token is checked once before starting, not during the calls.
            return await Task.Run(
                () =>
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    FontActivationResult activationResult = ActivateFontCore(filePath);

                    if (activationResult.AddedFontCount > 0)
                    {
                        BroadcastFontChange();
                    }

                    return activationResult;
                }).ConfigureAwait(false);
        }
        finally
        {
            _operationGate.Release();
        }
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<FontActivationResult>> ActivateFontsAsync(
        IEnumerable<string> filePaths,
        IProgress<FontActivationBatchProgress>? progress = null,
        CancellationToken cancellationToken = default)
    {
        // Normalized before waiting, so a null sequence throws without taking the gate.
        string[] paths = NormalizePaths(filePaths);
        await _operationGate.WaitAsync(cancellationToken).ConfigureAwait(false);

        try
        {
            return await Task.Run(
                () => ActivateFontsCore(paths, progress, cancellationToken)).ConfigureAwait(false);
        }
        finally
        {
            _operationGate.Release();
        }
    }

    /// <inheritdoc />
    public FontActivationResult DeactivateFont(string filePath)
    {
        _operationGate.Wait();

        try
        {
            FontActivationResult result = DeactivateFontCore(filePath);

            if (result.RemovedCallCount > 0)
            {
                BroadcastFontChange();
            }

            return result;
        }
        finally
        {
            _operationGate.Release();
        }
    }

    /// <inheritdoc />
    public async Task<FontActivationResult> DeactivateFontAsync(
        string filePath,
        CancellationToken cancellationToken = default)
    {
        await _operationGate.WaitAsync(cancellationToken).ConfigureAwait(false);

        try
        {
            return await Task.Run(
                () =>
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    FontActivationResult deactivationResult = DeactivateFontCore(filePath);

                    if (deactivationResult.RemovedCallCount > 0)
                    {
                        BroadcastFontChange();
                    }

                    return deactivationResult;
                }).ConfigureAwait(false);
        }
        finally
        {
            _operationGate.Release();
        }
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<FontActivationResult>> DeactivateFontsAsync(
        IEnumerable<string> filePaths,
        IProgress<FontActivationBatchProgress>? progress = null,
        CancellationToken cancellationToken = default)
    {
        string[] paths = NormalizePaths(filePaths);
        await _operationGate.WaitAsync(cancellationToken).ConfigureAwait(false);

        try
        {
            return await Task.Run(
                () => DeactivateFontsCore(paths, progress, cancellationToken)).ConfigureAwait(false);
        }
        finally
        {
            _operationGate.Release();
        }
    }

    /// <inheritdoc />
    public IReadOnlyList<FontActivationResult> DeactivateTrackedFonts()
    {
        _operationGate.Wait();

        try
        {
            // Works on a snapshot because DeactivateFontCore removes each path from the set, which
            // would break an enumeration of the live set.
            return DeactivateFontsCore(
                GetTrackedPaths(),
                progress: null,
                CancellationToken.None);
        }
        finally
        {
            _operationGate.Release();
        }
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<FontActivationResult>> DeactivateTrackedFontsAsync(
        IProgress<FontActivationBatchProgress>? progress = null,
        CancellationToken cancellationToken = default)
    {
        await _operationGate.WaitAsync(cancellationToken).ConfigureAwait(false);

        try
        {
            // The snapshot is taken after acquiring the gate, so no activation can add paths
            // between this read and the batch.
            string[] activePaths = GetTrackedPaths();

            return await Task.Run(
                () => DeactivateFontsCore(activePaths, progress, cancellationToken)).ConfigureAwait(false);
        }
        finally
        {
            _operationGate.Release();
        }
    }

    private IReadOnlyList<FontActivationResult> ActivateFontsCore(
        IReadOnlyList<string> paths,
        IProgress<FontActivationBatchProgress>? progress,
        CancellationToken cancellationToken)
    {
        List<FontActivationResult> results = new(paths.Count);
        bool changed = false;

        // Progress starts at zero with an empty path, then each file reports its index before and
        // index + 1 after; for two files: (0,2,""), (0,2,a), (1,2,a), (1,2,b), (2,2,b).
        progress?.Report(new FontActivationBatchProgress(0, paths.Count, string.Empty));

        try
        {
            for (int index = 0; index < paths.Count; index++)
            {
                // Checked before each file; throwing discards the collected results, but files
                // already activated stay active and tracked.
                cancellationToken.ThrowIfCancellationRequested();
                progress?.Report(
                    new FontActivationBatchProgress(index, paths.Count, paths[index]));

                FontActivationResult result = ActivateFontCore(paths[index]);
                results.Add(result);
                changed |= result.AddedFontCount > 0;

                progress?.Report(
                    new FontActivationBatchProgress(
                        index + 1,
                        paths.Count,
                        paths[index]));
            }

            return results;
        }
        finally
        {
            // Runs even when cancellation or an exception ends the loop, so windows still learn
            // about fonts added before the interruption.
            if (changed)
            {
                BroadcastFontChange();
            }
        }
    }

    private IReadOnlyList<FontActivationResult> DeactivateFontsCore(
        IReadOnlyList<string> paths,
        IProgress<FontActivationBatchProgress>? progress,
        CancellationToken cancellationToken)
    {
        List<FontActivationResult> results = new(paths.Count);
        bool changed = false;

        progress?.Report(new FontActivationBatchProgress(0, paths.Count, string.Empty));

        try
        {
            for (int index = 0; index < paths.Count; index++)
            {
                cancellationToken.ThrowIfCancellationRequested();
                progress?.Report(
                    new FontActivationBatchProgress(index, paths.Count, paths[index]));

                FontActivationResult result = DeactivateFontCore(paths[index]);
                results.Add(result);
                changed |= result.RemovedCallCount > 0;

                progress?.Report(
                    new FontActivationBatchProgress(
                        index + 1,
                        paths.Count,
                        paths[index]));
            }

            return results;
        }
        finally
        {
            if (changed)
            {
                BroadcastFontChange();
            }
        }
    }

    private FontActivationResult ActivateFontCore(string filePath)
    {
        // Validation failures return a failed result instead of throwing, so one bad entry does
        // not stop a batch.
        if (string.IsNullOrWhiteSpace(filePath))
        {
            return Failed(filePath, "Der Schriftpfad ist leer.");
        }

        if (!File.Exists(filePath))
        {
            return Failed(filePath, "Die Schriftdatei wurde nicht gefunden.");
        }

        // Held across the check, the Win32 call and the set update, so a path is never added twice
        // or tracked without a successful call.
        lock (_gate)
        {
            // An already tracked path is reported as success with zero added fonts, so this
            // instance calls AddFontResourceEx at most once per tracked path.
            if (_activeFontPaths.Contains(filePath))
            {
                return new FontActivationResult
                {
                    FilePath = filePath,
                    Succeeded = true,
                    AddedFontCount = 0
                };
            }

            // Returns how many fonts the file added, which can exceed one for a collection file;
            // zero means Windows rejected the file.
            int addedFontCount = AddFontResourceEx(
                filePath,
                PublicFontResourceFlags,
                IntPtr.Zero);

            if (addedFontCount <= 0)
            {
                ApplicationLog.Warning($"Temporary font activation failed: {filePath}");
                return Failed(
                    filePath,
                    "Windows konnte die Schriftdatei nicht temporär aktivieren.");
            }

            ApplicationLog.Info($"Temporary font activated: {filePath}");
            _ = _activeFontPaths.Add(filePath);
            return new FontActivationResult
            {
                FilePath = filePath,
                Succeeded = true,
                AddedFontCount = addedFontCount
            };
        }
    }

    /// <summary>
    /// Unlike activation there is no file-existence check, so a path whose file was deleted after
    /// activation can still be removed.
    /// </summary>
    private FontActivationResult DeactivateFontCore(string filePath)
    {
        if (string.IsNullOrWhiteSpace(filePath))
        {
            return Failed(filePath, "Der Schriftpfad ist leer.");
        }

        lock (_gate)
        {
            int totalRemoveCallCount = 0;

            // A single RemoveFontResourceEx call removes only one activation count.
            // Repeat while Windows reports success, with a defensive upper bound.
            for (int index = 0; index < 32; index++)
            {
                bool removed = RemoveFontResourceEx(
                    filePath,
                    PublicFontResourceFlags,
                    IntPtr.Zero);

                if (!removed)
                {
                    break;
                }

                totalRemoveCallCount++;
            }

            // The path leaves tracking however many calls succeeded, and the result reports
            // success even when none did; RemovedCallCount tells callers whether anything changed,
            // for example two when two activations of the file were released.
            _ = _activeFontPaths.Remove(filePath);

            if (totalRemoveCallCount > 0)
            {
                ApplicationLog.Info($"Temporary font deactivated: {filePath}");
            }

            return new FontActivationResult
            {
                FilePath = filePath,
                Succeeded = true,
                RemovedCallCount = totalRemoveCallCount
            };
        }
    }

    private string[] GetTrackedPaths()
    {
        lock (_gate)
        {
            return [.. _activeFontPaths];
        }
    }

    /// <summary>
    /// Drops blank entries, trims surrounding whitespace and removes case-insensitive duplicates;
    /// for example " a.ttf", "A.TTF" and "" become the single entry "a.ttf".
    /// </summary>
    private static string[] NormalizePaths(IEnumerable<string> filePaths)
    {
        ArgumentNullException.ThrowIfNull(filePaths);

        return filePaths
            .Where(static path => !string.IsNullOrWhiteSpace(path))
            .Select(static path => path.Trim())
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToArray();
    }

    private static FontActivationResult Failed(string filePath, string errorMessage)
    {
        return new FontActivationResult
        {
            FilePath = filePath,
            Succeeded = false,
            ErrorMessage = errorMessage
        };
    }

    private static void BroadcastFontChange()
    {
        // The result and return value are ignored; the call waits at most 2000 ms for windows and
        // skips those not responding, so a hung window cannot hold the operation indefinitely.
        _ = SendMessageTimeout(
            HWND_BROADCAST,
            WM_FONTCHANGE,
            IntPtr.Zero,
            IntPtr.Zero,
            SMTO_ABORTIFHUNG,
            2000,
            out _);
    }
}

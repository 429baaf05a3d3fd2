/*
 * Stores the user's folder tree, the links between folders and font file paths, and the flags that
 * decide which fonts should be active. Folders are addressed by long ids and fonts by file path.
 * Each activation flag has a setter here and a matching query that returns a collection of paths,
 * so callers build the activation set by reading those queries back. All members are asynchronous
 * and take an optional cancellation token.
 */
using FontWerk.Models;

namespace FontWerk.Services;

public interface IFontLibraryService
{
    Task InitializeAsync(
        CancellationToken cancellationToken = default);

    Task<IReadOnlyList<FontFolder>> GetFoldersAsync(
        CancellationToken cancellationToken = default);

    /// <summary>
    /// parentFolderId defaults to null, and the created folder is returned as the result.
    /// </summary>
    Task<FontFolder> CreateFolderAsync(
        string name,
        long? parentFolderId = null,
        CancellationToken cancellationToken = default);

    Task RenameFolderAsync(
        long folderId,
        string name,
        CancellationToken cancellationToken = default);

    Task SetFolderColorAsync(
        long folderId,
        string? colorHex,
        CancellationToken cancellationToken = default);

    Task SetFolderAutoActivateAsync(
        long folderId,
        bool autoActivate,
        CancellationToken cancellationToken = default);

    Task SetFolderActivationSetActiveAsync(
        long folderId,
        bool activationSetActive,
        CancellationToken cancellationToken = default);

    Task SetFolderMetadataAsync(
        long folderId,
        FolderMetadata metadata,
        CancellationToken cancellationToken = default);

    Task DeleteFolderAsync(
        long folderId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns a bool rather than nothing, unlike the other folder edits.
    /// </summary>
    Task<bool> AssignFontToFolderAsync(
        long folderId,
        FontFileInfo font,
        CancellationToken cancellationToken = default);

    Task RemoveFontFromFolderAsync(
        long folderId,
        string filePath,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Takes only a path, unlike RemoveFontFromFolderAsync, which also needs a folder id.
    /// </summary>
    Task RemoveFontReferencesAsync(
        string filePath,
        CancellationToken cancellationToken = default);

    Task<IReadOnlyCollection<string>> GetFontPathsForFolderAsync(
        long folderId,
        CancellationToken cancellationToken = default);

    Task<IReadOnlyCollection<string>> GetFontPathsForFolderTreeAsync(
        long folderId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Groups by font path, with each path mapping to the list of folders that hold it.
    /// </summary>
    Task<IReadOnlyDictionary<string, IReadOnlyList<FontFolder>>> GetFolderAssignmentsByFontPathAsync(
        CancellationToken cancellationToken = default);

    Task<IReadOnlyCollection<string>> GetAutoActivateFontPathsAsync(
        CancellationToken cancellationToken = default);

    Task<IReadOnlyCollection<string>> GetActiveActivationSetFontPathsAsync(
        CancellationToken cancellationToken = default);

    Task<IReadOnlyCollection<string>> GetRequestedActivationFontPathsAsync(
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Persists the user's activation intent for a font file.
    /// </summary>
    Task SaveRequestedActivationAsync(
        FontFileInfo font,
        CancellationToken cancellationToken = default);

    Task RemoveRequestedActivationAsync(
        string filePath,
        CancellationToken cancellationToken = default);
}

namespace FontWerk.Models;

/// <summary>
/// Stores optional context for the current folder coverage check.
/// </summary>
public sealed class FolderMetadata
{
    /// <summary>
    /// Gets the project name.
    /// </summary>
    public string ProjectName { get; init; } = string.Empty;

    /// <summary>
    /// Gets the customer name.
    /// </summary>
    public string CustomerName { get; init; } = string.Empty;

    /// <summary>
    /// Gets the relevant languages.
    /// </summary>
    public string Languages { get; init; } = string.Empty;

    /// <summary>
    /// Gets a free note.
    /// </summary>
    public string Notes { get; init; } = string.Empty;
}

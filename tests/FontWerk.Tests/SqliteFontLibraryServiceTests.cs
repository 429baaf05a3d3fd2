/*
 * Tests the SQLite folder library against the database in the test run's temporary app-data folder.
 * All tests share that one database, so each works with its own folders and unique font paths and
 * never assumes the database is empty.
 */
using FontWerk.Models;
using FontWerk.Services;
using Xunit;

namespace FontWerk.Tests;

public sealed class SqliteFontLibraryServiceTests
{
    [Fact]
    public async Task FolderLibrary_CreatesAssignsRenamesAndDeletesFolderTree()
    {
        var library = await NewLibraryAsync();
        // Created without a parent id, this folder is a root, which the null ParentId below
        // confirms; the child names it as parent.
        var parent = await library.CreateFolderAsync("Kunde A");
        var child = await library.CreateFolderAsync("Logos", parent.Id);
        var parentFont = NewPath("DejaVuSans.ttf");
        var childFont = NewPath("DejaVuSerif.ttf");

        // The first assignment of a path to a folder returns true.
        Assert.True(await library.AssignFontToFolderAsync(parent.Id, Font(parentFont)));
        Assert.True(await library.AssignFontToFolderAsync(child.Id, Font(childFont)));
        await library.RenameFolderAsync(parent.Id, "Kunde B");

        var folders = await library.GetFoldersAsync();
        var storedParent = folders.Single(folder => folder.Id == parent.Id);
        // AssignedFontCount is 1 because only the parent's own font counts; the child's font is
        // not added in.
        Assert.Equal(("Kunde B", (long?)null, 1), (storedParent.Name, storedParent.ParentId, storedParent.AssignedFontCount));
        Assert.Equal(parent.Id, folders.Single(folder => folder.Id == child.Id).ParentId);
        // The single-folder query returns only direct assignments, while the tree query also
        // includes the child's font. Both are sorted first because their order is not part of the
        // check.
        Assert.Equal(parentFont, Assert.Single(await library.GetFontPathsForFolderAsync(parent.Id)));
        Assert.Equal(
            new[] { childFont, parentFont }.Order(),
            (await library.GetFontPathsForFolderTreeAsync(parent.Id)).Order());
        // The map from font path lists the folders each path belongs to; the child's font belongs
        // to the child only.
        Assert.Equal(child.Id, (await library.GetFolderAssignmentsByFontPathAsync())[childFont].Single().Id);

        // Deleting the parent must take the child and both folders' assignments with it.
        await library.DeleteFolderAsync(parent.Id);

        Assert.DoesNotContain(await library.GetFoldersAsync(), folder => folder.Id == parent.Id || folder.Id == child.Id);
        // Asking for the tree of a deleted folder gives an empty list rather than an error.
        Assert.Empty(await library.GetFontPathsForFolderTreeAsync(parent.Id));
        var byPath = await library.GetFolderAssignmentsByFontPathAsync();
        Assert.False(byPath.ContainsKey(parentFont) || byPath.ContainsKey(childFont));
    }

    [Fact]
    public async Task FolderEdits_BlankColorClearsTag_MetadataIsStored()
    {
        var library = await NewLibraryAsync();
        var folder = await library.CreateFolderAsync("Broschüre");

        // A colour is stored as given.
        await library.SetFolderColorAsync(folder.Id, "#FF8800");
        Assert.Equal("#FF8800", (await ReadFolderAsync(library, folder.Id)).ColorHex);

        // A whitespace-only colour clears the tag to null instead of storing the spaces.
        await library.SetFolderColorAsync(folder.Id, " ");
        // Only two metadata fields are set. The unset ones come back as empty strings, not null.
        await library.SetFolderMetadataAsync(folder.Id, new FolderMetadata { ProjectName = "Herbst", Notes = "Druck" });
        var stored = await ReadFolderAsync(library, folder.Id);

        Assert.Null(stored.ColorHex);
        Assert.Equal(("Herbst", "", "", "Druck"), (stored.ProjectName, stored.CustomerName, stored.Languages, stored.Notes));
    }

    [Fact]
    public async Task Assignments_RepeatReturnsFalse_AndPathsMatchIgnoringCase()
    {
        var library = await NewLibraryAsync();
        var folder = await library.CreateFolderAsync("Satz");
        // Non-ASCII letters, which SQLite's NOCASE would not fold.
        var path = NewPath("Schrift-ä.ttf");
        // The upper-case form also changes the ä, so only a comparison that folds non-ASCII
        // letters treats the two paths as equal.
        var otherCase = path.ToUpperInvariant();

        Assert.True(await library.AssignFontToFolderAsync(folder.Id, Font(path)));
        // Assigning the same path again, in either spelling, returns false instead of adding a
        // second row.
        Assert.False(await library.AssignFontToFolderAsync(folder.Id, Font(path)));
        Assert.False(await library.AssignFontToFolderAsync(folder.Id, Font(otherCase)));
        // Both lookups use the other-case spelling and still find the assignment.
        Assert.Contains(otherCase, await library.GetFontPathsForFolderAsync(folder.Id));
        Assert.True((await library.GetFolderAssignmentsByFontPathAsync()).ContainsKey(otherCase));

        // Removal with the other spelling must clear the assignment made with the original one.
        await library.RemoveFontFromFolderAsync(folder.Id, otherCase);

        Assert.Empty(await library.GetFontPathsForFolderAsync(folder.Id));
    }

    [Fact]
    public async Task ActivationQueries_CoverTheFolderTreeOfFlaggedFolders()
    {
        var library = await NewLibraryAsync();
        var parent = await library.CreateFolderAsync("Messe");
        var child = await library.CreateFolderAsync("Plakate", parent.Id);
        var path = NewPath("DejaVuSansMono.ttf");
        await library.AssignFontToFolderAsync(child.Id, Font(path));

        // No folder is flagged yet, so neither activation query may list the font.
        Assert.DoesNotContain(path, await library.GetAutoActivateFontPathsAsync());
        Assert.DoesNotContain(path, await library.GetActiveActivationSetFontPathsAsync());

        // Both flags go on the parent only, yet the font assigned to the child appears in both
        // queries, so flagged folders cover their whole subtree.
        await library.SetFolderAutoActivateAsync(parent.Id, true);
        await library.SetFolderActivationSetActiveAsync(parent.Id, true);

        Assert.Contains(path, await library.GetAutoActivateFontPathsAsync());
        Assert.Contains(path, await library.GetActiveActivationSetFontPathsAsync());

        // Turning off the active set removes the font from that query; the auto-activate flag is
        // left on and not checked again.
        await library.SetFolderActivationSetActiveAsync(parent.Id, false);

        Assert.DoesNotContain(path, await library.GetActiveActivationSetFontPathsAsync());
    }

    [Fact]
    public async Task RequestedActivations_SurviveNewInstance_AndReferenceRemovalClearsThem()
    {
        var library = await NewLibraryAsync();
        var folder = await library.CreateFolderAsync("Aktiv");
        var kept = NewPath("DejaVuSans-Bold.ttf");
        var dropped = NewPath("DejaVuSerif-Bold.ttf");
        await library.SaveRequestedActivationAsync(Font(kept));
        // The same path saved again in upper case must not produce a second entry.
        await library.SaveRequestedActivationAsync(Font(kept.ToUpperInvariant()));
        await library.SaveRequestedActivationAsync(Font(dropped));
        // The kept path is also assigned to a folder, so the reference removal below can be seen
        // clearing both kinds of record.
        await library.AssignFontToFolderAsync(folder.Id, Font(kept));
        await library.RemoveRequestedActivationAsync(dropped);

        // A new instance over the same database shows that requested activations persist.
        var reopened = await NewLibraryAsync();
        var requested = await reopened.GetRequestedActivationFontPathsAsync();
        // Exactly one entry matches ignoring case, and it keeps the first spelling saved; the
        // upper-case save neither added a row nor replaced it.
        Assert.Equal(kept, Assert.Single(requested, p => p.Equals(kept, StringComparison.OrdinalIgnoreCase)));
        Assert.DoesNotContain(dropped, requested);

        // Given the upper-case spelling, reference removal clears both the requested activation
        // and the folder assignment.
        await reopened.RemoveFontReferencesAsync(kept.ToUpperInvariant());

        Assert.DoesNotContain(kept, await reopened.GetRequestedActivationFontPathsAsync());
        Assert.Empty(await reopened.GetFontPathsForFolderAsync(folder.Id));
    }

    /// <summary>
    /// InitializeAsync runs before the instance is returned, and each test calls this before any
    /// other library method.
    /// </summary>
    private static async Task<SqliteFontLibraryService> NewLibraryAsync()
    {
        var library = new SqliteFontLibraryService();
        await library.InitializeAsync();
        return library;
    }

    private static async Task<FontFolder> ReadFolderAsync(SqliteFontLibraryService library, long id) =>
        (await library.GetFoldersAsync()).Single(folder => folder.Id == id);

    /// <summary>
    /// The file is never created, since the library calls here work from the path alone.
    /// TestEnvironment.NewFolder keeps each path distinct in the shared database.
    /// </summary>
    private static string NewPath(string fileName) => Path.Combine(TestEnvironment.NewFolder(), fileName);

    /// <summary>
    /// Only FilePath is set; the library calls exercised here read nothing else from the font.
    /// </summary>
    private static FontFileInfo Font(string path) => new() { FilePath = path };
}

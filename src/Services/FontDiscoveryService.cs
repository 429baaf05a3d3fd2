/*
 * Scans the system font folder, the per-user font folder and any extra folders or files for .ttf
 * and .otf files, and builds one FontFileInfo per file. It parses the font tables itself and
 * computes a SHA-256 of each file. DiscoverAsync walks every source through EnumerateCandidates
 * and SafeEnumerateFontFiles, drops repeated paths and reads each file with ReadFont.
 * DiscoverFilesAsync reads only the given files. Both run the blocking work on a pool thread and
 * sort by family, face and file name. Files that cannot be read still produce an entry, carrying
 * an error message instead of metadata.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;
using FontWerk.Models;

namespace FontWerk.Services;

public sealed class FontDiscoveryService : IFontDiscoveryService
{
    /// <summary>
    /// ReadFont and TryCalculateSha256 each try a file up to this many times, but only an
    /// IOException leads to another try.
    /// </summary>
    private const int FileReadAttemptCount = 4;

    /// <summary>
    /// The wait grows linearly with the attempt: 90, 180 and 270 ms after tries one to three, so a
    /// file that stays locked costs about 540 ms in each method.
    /// </summary>
    private static readonly TimeSpan InitialFileReadRetryDelay = TimeSpan.FromMilliseconds(90);

    /// <summary>
    /// Extensions are compared ignoring case everywhere they are used, so ".TTF" matches as well.
    /// </summary>
    private static readonly string[] SupportedExtensions =
    [
        ".ttf",
        ".otf"
    ];

    public Task<IReadOnlyList<FontFileInfo>> DiscoverAsync(
        IEnumerable<string> additionalFolders,
        IEnumerable<string> additionalFiles,
        CancellationToken cancellationToken = default)
    {
        // Both inputs are read into arrays on the calling thread, before Task.Run starts, so
        // changes the caller makes to its collections later do not affect the scan.
        var foldersSnapshot = additionalFolders.Where(folder => !string.IsNullOrWhiteSpace(folder)).ToArray();
        var filesSnapshot = additionalFiles.Where(file => !string.IsNullOrWhiteSpace(file)).ToArray();

        return Task.Run<IReadOnlyList<FontFileInfo>>(() =>
        {
            var candidates = EnumerateCandidates(foldersSnapshot, filesSnapshot, cancellationToken);
            var result = new List<FontFileInfo>();
            // Paths come in full form from SafeEnumerateFontFiles or TryGetFullPath, so comparing
            // them ignoring case catches the same file reached from two sources.
            var processed = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            foreach (var candidate in candidates)
            {
                cancellationToken.ThrowIfCancellationRequested();

                // The first source wins: Windows fonts are listed before user fonts and extra
                // folders, so a system font that also sits in an extra folder keeps the
                // WindowsFonts source.
                if (!processed.Add(candidate.FilePath))
                {
                    continue;
                }

                // ReadFont does not throw for a bad font, so every distinct candidate adds exactly
                // one entry, and a failed one carries Error.
                result.Add(ReadFont(candidate.FilePath, candidate.SourceKind));
            }

            // Sorting uses the current culture ignoring case, and file name is the last
            // tie-breaker for fonts whose family and face match.
            return result
                .OrderBy(f => f.FamilyName, StringComparer.CurrentCultureIgnoreCase)
                .ThenBy(f => f.FaceName, StringComparer.CurrentCultureIgnoreCase)
                .ThenBy(f => f.FileName, StringComparer.CurrentCultureIgnoreCase)
                .ToList();
        }, cancellationToken);
    }

    public Task<IReadOnlyList<FontFileInfo>> DiscoverFilesAsync(
        IEnumerable<string> filePaths,
        CancellationToken cancellationToken = default)
    {
        // All filtering runs on the caller's thread, including File.Exists, and blank,
        // unresolvable, missing or unsupported paths are dropped silently, with no error entry.
        var filesSnapshot = filePaths
            .Where(path => !string.IsNullOrWhiteSpace(path))
            .Select(TryGetFullPath)
            .Where(path => !string.IsNullOrWhiteSpace(path))
            .Cast<string>()
            .Where(path => File.Exists(path))
            .Where(path => SupportedExtensions.Contains(Path.GetExtension(path), StringComparer.OrdinalIgnoreCase))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToArray();

        return Task.Run<IReadOnlyList<FontFileInfo>>(() =>
        {
            var result = new List<FontFileInfo>(filesSnapshot.Length);

            foreach (var filePath in filesSnapshot)
            {
                cancellationToken.ThrowIfCancellationRequested();
                // Every file passed here is tagged as ExternalFolder, whatever folder it is in.
                result.Add(ReadFont(filePath, FontSourceKind.ExternalFolder));
            }

            return result
                .OrderBy(font => font.FamilyName, StringComparer.CurrentCultureIgnoreCase)
                .ThenBy(font => font.FaceName, StringComparer.CurrentCultureIgnoreCase)
                .ThenBy(font => font.FileName, StringComparer.CurrentCultureIgnoreCase)
                .ToList();
        }, cancellationToken);
    }

    /// <summary>
    /// The iterator is lazy: folders are only walked when DiscoverAsync loops over it, so
    /// cancellation and scan errors surface inside the Task.Run body.
    /// </summary>
    private static IEnumerable<(string FilePath, FontSourceKind SourceKind)> EnumerateCandidates(
        IEnumerable<string> additionalFolders,
        IEnumerable<string> additionalFiles,
        CancellationToken cancellationToken)
    {
        // Missing folders are fine here, because SafeEnumerateFontFiles yields nothing when the
        // folder does not exist.
        var windowsFonts = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "Fonts");

        foreach (var filePath in SafeEnumerateFontFiles(windowsFonts, cancellationToken))
        {
            yield return (filePath, FontSourceKind.WindowsFonts);
        }

        var userFonts = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "Microsoft",
            "Windows",
            "Fonts");

        foreach (var filePath in SafeEnumerateFontFiles(userFonts, cancellationToken))
        {
            yield return (filePath, FontSourceKind.UserFonts);
        }

        // Folders given twice in differing case are walked once; overlapping folders such as a
        // parent and its child can still yield the same file twice, which DiscoverAsync then
        // drops.
        foreach (var folder in additionalFolders.Where(folder => !string.IsNullOrWhiteSpace(folder)).Distinct(StringComparer.OrdinalIgnoreCase))
        {
            foreach (var filePath in SafeEnumerateFontFiles(folder, cancellationToken))
            {
                yield return (filePath, FontSourceKind.ExternalFolder);
            }
        }

        foreach (var file in additionalFiles.Where(file => !string.IsNullOrWhiteSpace(file)).Distinct(StringComparer.OrdinalIgnoreCase))
        {
            cancellationToken.ThrowIfCancellationRequested();

            var normalizedPath = TryGetFullPath(file);
            // A single file is kept only when its path resolves, the file exists and its extension
            // is supported; other files are skipped without logging.
            if (string.IsNullOrWhiteSpace(normalizedPath) ||
                !File.Exists(normalizedPath) ||
                !SupportedExtensions.Contains(Path.GetExtension(normalizedPath), StringComparer.OrdinalIgnoreCase))
            {
                continue;
            }

            yield return (normalizedPath, FontSourceKind.ExternalFolder);
        }
    }

    /// <summary>
    /// Walks the folder tree depth-first with an explicit stack rather than recursion, so deep
    /// trees cannot overflow the call stack. Files of a folder are yielded before any of its
    /// subfolders are opened.
    /// </summary>
    private static IEnumerable<string> SafeEnumerateFontFiles(string folder, CancellationToken cancellationToken)
    {
        var normalizedFolder = TryGetFullPath(folder);
        if (string.IsNullOrWhiteSpace(normalizedFolder) || !Directory.Exists(normalizedFolder))
        {
            yield break;
        }

        var pendingFolders = new Stack<string>();
        // The visited set guards against pushing the same folder twice, for example when the same
        // path is reached by different routes.
        var visitedFolders = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        pendingFolders.Push(normalizedFolder);

        while (pendingFolders.Count > 0)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var currentFolder = pendingFolders.Pop();
            if (!visitedFolders.Add(currentFolder))
            {
                continue;
            }

            foreach (var entry in TryEnumerateDirectoryEntries(currentFolder))
            {
                cancellationToken.ThrowIfCancellationRequested();

                FileAttributes entryAttributes;

                try
                {
                    // Reading Attributes can throw for an entry that changed or vanished after
                    // listing, so such an entry is logged and skipped, not allowed to end the
                    // scan.
                    entryAttributes = entry.Attributes;
                }
                catch (Exception ex)
                {
                    ApplicationLog.Warning($"Font scan entry could not be inspected: {entry.FullName}", ex);
                    continue;
                }

                if ((entryAttributes & FileAttributes.Directory) != 0)
                {
                    // Junctions and symbolic links to folders are not followed, which prevents
                    // loops and scanning outside the chosen tree.
                    if ((entryAttributes & FileAttributes.ReparsePoint) != 0)
                    {
                        ApplicationLog.Info($"Font scan skipped directory reparse point: {entry.FullName}");
                        continue;
                    }

                    pendingFolders.Push(entry.FullName);
                    continue;
                }

                if (!SupportedExtensions.Contains(entry.Extension, StringComparer.OrdinalIgnoreCase))
                {
                    continue;
                }

                yield return entry.FullName;
            }
        }
    }

    /// <summary>
    /// Lists one folder eagerly into a list, so the directory handle is closed before the caller's
    /// yield loop resumes, and an error partway through keeps the entries already read.
    /// </summary>
    private static IReadOnlyList<FileSystemInfo> TryEnumerateDirectoryEntries(string folder)
    {
        var entries = new List<FileSystemInfo>();

        try
        {
            var options = new EnumerationOptions
            {
                RecurseSubdirectories = false,
                IgnoreInaccessible = true,
                ReturnSpecialDirectories = false,
                AttributesToSkip = FileAttributes.None
            };

            using var enumerator = new DirectoryInfo(folder)
                .EnumerateFileSystemInfos("*", options)
                .GetEnumerator();

            while (true)
            {
                // MoveNext gets its own try, so a failure while listing ends this folder with a
                // warning but returns what was collected.
                try
                {
                    if (!enumerator.MoveNext())
                    {
                        break;
                    }

                    entries.Add(enumerator.Current);
                }
                catch (Exception ex)
                {
                    ApplicationLog.Warning($"Font folder could not be scanned completely: {folder}", ex);
                    break;
                }
            }
        }
        catch (Exception ex)
        {
            ApplicationLog.Warning($"Font folder could not be scanned: {folder}", ex);
        }

        return entries;
    }

    /// <summary>
    /// Trims the path and resolves it against the process's current directory; any failure, such as
    /// illegal characters, returns null, which callers treat as a path to skip.
    /// </summary>
    private static string? TryGetFullPath(string path)
    {
        try
        {
            return Path.GetFullPath(path.Trim());
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Each try re-reads the whole file through OpenTypeMetadataReader. Only an IOException before
    /// the last try leads to a retry; bad data, collections and any error on the last try end the
    /// loop and produce the error entry.
    /// </summary>
    private static FontFileInfo ReadFont(string filePath, FontSourceKind sourceKind)
    {
        Exception? lastError = null;

        for (var attempt = 1; attempt <= FileReadAttemptCount; attempt++)
        {
            try
            {
                var metadata = OpenTypeMetadataReader.Read(filePath);

                // Prefers the typographic family name, then the legacy family name, then the file
                // name, so the family is never empty. With no family names at all, "arial.ttf"
                // gets family "arial".
                var family = FirstNonEmpty(
                    metadata.TypographicFamilyName,
                    metadata.FamilyName,
                    Path.GetFileNameWithoutExtension(filePath));

                var face = FirstNonEmpty(
                    metadata.TypographicFaceName,
                    metadata.FaceName);

                // When the font has no full name, family and face are joined, e.g. "Arial" and
                // "Bold" give "Arial Bold".
                var display = FirstNonEmpty(
                    metadata.FullName,
                    JoinName(family, face),
                    Path.GetFileNameWithoutExtension(filePath));

                var style = InferStyle(face);
                var hash = TryCalculateSha256(filePath);

                return new FontFileInfo
                {
                    FilePath = filePath,
                    SourceKind = sourceKind,
                    DisplayName = display,
                    FamilyName = family,
                    FaceName = face,
                    Win32FamilyName = FirstNonEmpty(metadata.FamilyName, family),
                    Win32FaceName = FirstNonEmpty(metadata.FaceName, face),
                    Style = style,
                    Weight = FormatWeight(metadata.WeightClass),
                    Stretch = FormatWidth(metadata.WidthClass),
                    Version = metadata.Version,
                    PostScriptName = metadata.PostScriptName,
                    Sha256Hash = hash,
                    Manufacturer = metadata.Manufacturer,
                    Designer = metadata.Designer,
                    Copyright = metadata.Copyright
                };
            }
            catch (IOException ex) when (attempt < FileReadAttemptCount)
            {
                lastError = ex;
                // Thread.Sleep blocks the pool thread started by Task.Run, not the caller.
                Thread.Sleep(TimeSpan.FromMilliseconds(InitialFileReadRetryDelay.TotalMilliseconds * attempt));
            }
            catch (Exception ex)
            {
                lastError = ex;
                break;
            }
        }

        // The fallback exception is used only if no attempt recorded one.
        var resolvedError = lastError ?? new IOException("Die Schriftdatei konnte nicht gelesen werden.");
        ApplicationLog.Warning($"Font file could not be read: {filePath}", resolvedError);

        return new FontFileInfo
        {
            FilePath = filePath,
            SourceKind = sourceKind,
            DisplayName = Path.GetFileNameWithoutExtension(filePath),
            FamilyName = Path.GetFileNameWithoutExtension(filePath),
            Sha256Hash = TryCalculateSha256(filePath),
            Error = resolvedError.Message
        };
    }

    /// <summary>
    /// Returns the first value that is not blank, trimmed, or an empty string if all are blank;
    /// ("", " Arial ", "x") gives "Arial".
    /// </summary>
    private static string FirstNonEmpty(params string[] values) =>
        values.FirstOrDefault(value => !string.IsNullOrWhiteSpace(value))?.Trim() ?? string.Empty;

    /// <summary>
    /// Blank parts are left out, so a missing face gives just the family name with no trailing
    /// space.
    /// </summary>
    private static string JoinName(string family, string face) =>
        string.Join(" ", new[] { family, face }.Where(value => !string.IsNullOrWhiteSpace(value))).Trim();

    /// <summary>
    /// Returns an empty string for a blank face name and the face name itself in every other case.
    /// </summary>
    private static string InferStyle(string faceName)
    {
        if (string.IsNullOrWhiteSpace(faceName))
        {
            return string.Empty;
        }

        if (faceName.Contains("Italic", StringComparison.OrdinalIgnoreCase) ||
            faceName.Contains("Oblique", StringComparison.OrdinalIgnoreCase) ||
            faceName.Contains("Kursiv", StringComparison.OrdinalIgnoreCase))
        {
            return faceName;
        }

        return faceName;
    }

    /// <summary>
    /// Null or 0 means no value and gives an empty string; other weights are shown with a banded
    /// name, e.g. 400 gives "400 (Regular)", 151 gives "151 (Extra Light)" and 1000 gives "1000
    /// (Black)".
    /// </summary>
    private static string FormatWeight(ushort? weightClass)
    {
        if (weightClass is null or 0)
        {
            return string.Empty;
        }

        var name = weightClass.Value switch
        {
            <= 150 => "Thin",
            <= 250 => "Extra Light",
            <= 350 => "Light",
            <= 450 => "Regular",
            <= 550 => "Medium",
            <= 650 => "Semi Bold",
            <= 750 => "Bold",
            <= 850 => "Extra Bold",
            _ => "Black"
        };

        return $"{weightClass.Value} ({name})";
    }

    /// <summary>
    /// Null or 0 gives an empty string; 1 to 9 get a name, e.g. 5 gives "5 (Normal)", and any other
    /// value gives "12 (Unknown)" style text.
    /// </summary>
    private static string FormatWidth(ushort? widthClass)
    {
        if (widthClass is null or 0)
        {
            return string.Empty;
        }

        var name = widthClass.Value switch
        {
            1 => "Ultra Condensed",
            2 => "Extra Condensed",
            3 => "Condensed",
            4 => "Semi Condensed",
            5 => "Normal",
            6 => "Semi Expanded",
            7 => "Expanded",
            8 => "Extra Expanded",
            9 => "Ultra Expanded",
            _ => "Unknown"
        };

        return $"{widthClass.Value} ({name})";
    }

    /// <summary>
    /// Hashes the file as a stream, so the whole file is not held in memory, and returns uppercase
    /// hex, or an empty string on failure. Retries follow the same rule and delays as ReadFont.
    /// </summary>
    private static string TryCalculateSha256(string filePath)
    {
        for (var attempt = 1; attempt <= FileReadAttemptCount; attempt++)
        {
            try
            {
                using var stream = OpenSharedReadStream(filePath);
                var hash = SHA256.HashData(stream);
                return Convert.ToHexString(hash);
            }
            catch (IOException) when (attempt < FileReadAttemptCount)
            {
                Thread.Sleep(TimeSpan.FromMilliseconds(InitialFileReadRetryDelay.TotalMilliseconds * attempt));
            }
            catch (Exception ex)
            {
                ApplicationLog.Warning($"SHA-256 could not be calculated for font file: {filePath}", ex);
                return string.Empty;
            }
        }

        ApplicationLog.Warning($"SHA-256 could not be calculated for font file after repeated access attempts: {filePath}", null);
        return string.Empty;
    }

    /// <summary>
    /// Sharing read, write and delete lets the file open even while another process holds it open
    /// for writing, and does not block others while it is read. The 64 KiB buffer and
    /// sequential-scan hint suit reading the file once from start to end.
    /// </summary>
    private static FileStream OpenSharedReadStream(string filePath) =>
        new(
            filePath,
            FileMode.Open,
            FileAccess.Read,
            FileShare.ReadWrite | FileShare.Delete,
            bufferSize: 64 * 1024,
            FileOptions.SequentialScan);

    private static byte[] ReadAllBytesShared(string filePath)
    {
        using var stream = OpenSharedReadStream(filePath);
        // The buffer is sized to the file length up front when the length is known and fits an
        // int; a zero or oversized length falls back to a growing stream.
        using var output = stream.Length > 0 && stream.Length <= int.MaxValue
            ? new MemoryStream((int)stream.Length)
            : new MemoryStream();

        stream.CopyTo(output);
        return output.ToArray();
    }

    /// <summary>
    /// All string values default to empty, so missing name records never give null; weight and
    /// width stay null when there is no usable OS/2 table.
    /// </summary>
    private sealed class OpenTypeMetadata
    {
        public string FamilyName { get; init; } = string.Empty;

        public string FaceName { get; init; } = string.Empty;

        public string TypographicFamilyName { get; init; } = string.Empty;

        public string TypographicFaceName { get; init; } = string.Empty;

        public string FullName { get; init; } = string.Empty;

        public string Version { get; init; } = string.Empty;

        public string PostScriptName { get; init; } = string.Empty;

        public string Manufacturer { get; init; } = string.Empty;

        public string Designer { get; init; } = string.Empty;

        public string Copyright { get; init; } = string.Empty;

        public ushort? WeightClass { get; init; }

        public ushort? WidthClass { get; init; }
    }

    private static class OpenTypeMetadataReader
    {
        /// <summary>
        /// Compared with the first four bytes of the file read in big-endian order; collections are
        /// rejected with their own message, and the other four values are accepted.
        /// </summary>
        private const uint TrueTypeSignature = 0x00010000u;
        private const uint OpenTypeCffSignature = 0x4F54544F;
        private const uint AppleTrueTypeSignature = 0x74727565; // true
        private const uint Type1Signature = 0x74797031; // typ1
        private const uint TrueTypeCollectionSignature = 0x74746366; // ttcf

        /// <summary>
        /// Reads the whole file into memory, checks the header, builds the table directory, then
        /// pulls the names and OS/2 values. Every failure is raised as an exception, which ReadFont
        /// turns into an error entry.
        /// </summary>
        public static OpenTypeMetadata Read(string filePath)
        {
            var data = ReadAllBytesShared(filePath);

            // Twelve bytes is the smallest header the code reads: the four-byte signature, the
            // table count at offset 4 and the start of the table directory at offset 12.
            if (data.Length < 12)
            {
                throw new InvalidDataException("Die Datei ist zu klein, um eine gültige Schriftdatei zu sein.");
            }

            var signature = ReadUInt32(data, 0);
            if (signature == TrueTypeCollectionSignature)
            {
                throw new NotSupportedException("TrueType Collections werden in der aktuellen Version noch nicht gelesen.");
            }

            if (signature is not (TrueTypeSignature or OpenTypeCffSignature or AppleTrueTypeSignature or Type1Signature))
            {
                throw new InvalidDataException("Die Datei hat keine unterstützte TrueType-/OpenType-Signatur.");
            }

            var tables = ReadTableDirectory(data);

            // Tags are compared exactly, so only a table tagged "name" in lower case counts.
            if (!tables.TryGetValue("name", out var nameTable))
            {
                throw new InvalidDataException("Die Schrift enthält keine lesbare name-Tabelle.");
            }

            var names = ReadNameTable(data, nameTable);
            var (weightClass, widthClass) = TryReadOs2Table(data, tables);

            // Each property takes the best-scoring record for one name ID from SelectName, e.g. ID
            // 1 for FamilyName and ID 17 for TypographicFaceName, and an empty string when the
            // font has none.
            return new OpenTypeMetadata
            {
                FamilyName = SelectName(names, nameId: 1),
                FaceName = SelectName(names, nameId: 2),
                TypographicFamilyName = SelectName(names, nameId: 16),
                TypographicFaceName = SelectName(names, nameId: 17),
                FullName = SelectName(names, nameId: 4),
                Version = SelectName(names, nameId: 5),
                PostScriptName = SelectName(names, nameId: 6),
                Manufacturer = SelectName(names, nameId: 8),
                Designer = SelectName(names, nameId: 9),
                Copyright = SelectName(names, nameId: 0),
                WeightClass = weightClass,
                WidthClass = widthClass
            };
        }

        /// <summary>
        /// Each directory entry is 16 bytes from offset 12, with the tag in its first four bytes,
        /// the table offset at +8 and the length at +12. A truncated directory stops the loop; an
        /// entry pointing outside the file is skipped; a repeated tag keeps the last entry.
        /// </summary>
        private static Dictionary<string, TableInfo> ReadTableDirectory(byte[] data)
        {
            var tableCount = ReadUInt16(data, 4);
            var tables = new Dictionary<string, TableInfo>(StringComparer.Ordinal);

            for (var index = 0; index < tableCount; index++)
            {
                var entryOffset = 12 + index * 16;
                if (entryOffset + 16 > data.Length)
                {
                    break;
                }

                var tag = Encoding.ASCII.GetString(data, entryOffset, 4);
                var offset = ReadUInt32(data, entryOffset + 8);
                var length = ReadUInt32(data, entryOffset + 12);

                // Both values are at most int.MaxValue, so their uint sum cannot wrap, and the
                // test reliably rejects tables that end past the file.
                if (offset > int.MaxValue || length > int.MaxValue || offset + length > (uint)data.Length)
                {
                    continue;
                }

                tables[tag] = new TableInfo(checked((int)offset), checked((int)length));
            }

            return tables;
        }

        /// <summary>
        /// The name table header gives the record count at +2 and the string storage offset at +4,
        /// with 12-byte records from +6. A string's position is the table start plus storage offset
        /// plus record offset: table at 1000, storage 30 and record offset 8 give 1038.
        /// </summary>
        private static List<NameEntry> ReadNameTable(byte[] data, TableInfo table)
        {
            if (table.Length < 6)
            {
                throw new InvalidDataException("Die name-Tabelle ist beschädigt.");
            }

            var tableOffset = table.Offset;
            var count = ReadUInt16(data, tableOffset + 2);
            var storageOffset = ReadUInt16(data, tableOffset + 4);
            var stringStorageStart = tableOffset + storageOffset;

            var names = new List<NameEntry>();

            for (var index = 0; index < count; index++)
            {
                var recordOffset = tableOffset + 6 + index * 12;
                // Records that would run past the end of the table stop the loop, so a count
                // larger than the table holds is harmless.
                if (recordOffset + 12 > tableOffset + table.Length)
                {
                    break;
                }

                var platformId = ReadUInt16(data, recordOffset);
                var encodingId = ReadUInt16(data, recordOffset + 2);
                var languageId = ReadUInt16(data, recordOffset + 4);
                var nameId = ReadUInt16(data, recordOffset + 6);
                var length = ReadUInt16(data, recordOffset + 8);
                var offset = ReadUInt16(data, recordOffset + 10);

                var pos = checked(stringStorageStart + offset);
                // Strings outside the table or the file are skipped record by record, not treated
                // as fatal.
                if (pos < tableOffset || pos + length > tableOffset + table.Length || pos + length > data.Length)
                {
                    continue;
                }

                var rawValue = DecodeNameString(data.AsSpan(pos, length), platformId, encodingId);
                // Blank strings are dropped here, so SelectName never picks an empty value over a
                // real one.
                if (string.IsNullOrWhiteSpace(rawValue))
                {
                    continue;
                }

                names.Add(new NameEntry(platformId, encodingId, languageId, nameId, rawValue));
            }

            return names;
        }

        private static (ushort? WeightClass, ushort? WidthClass) TryReadOs2Table(
            byte[] data,
            Dictionary<string, TableInfo> tables)
        {
            // A missing or short OS/2 table gives no weight or width rather than an error; the
            // weight is read at +4 and the width at +6.
            if (!tables.TryGetValue("OS/2", out var table) || table.Length < 8)
            {
                return (null, null);
            }

            var offset = table.Offset;
            var weightClass = ReadUInt16(data, offset + 4);
            var widthClass = ReadUInt16(data, offset + 6);

            return (weightClass, widthClass);
        }

        /// <summary>
        /// Picks the highest score and breaks ties by the shorter value. OrderBy is stable, so
        /// records with equal score and length keep their order in the table and the first one
        /// wins.
        /// </summary>
        private static string SelectName(IReadOnlyList<NameEntry> names, int nameId)
        {
            var candidates = names.Where(name => name.NameId == nameId).ToList();
            if (candidates.Count == 0)
            {
                return string.Empty;
            }

            var best = candidates
                .OrderByDescending(ScoreNameEntry)
                .ThenBy(entry => entry.Value.Length)
                .First();

            return best.Value;
        }

        /// <summary>
        /// Windows records start highest, and a Windows record in a preferred language gains 1000
        /// minus 25 per place in the list. A Windows record in the first language with encoding 1
        /// scores 700 + 1000 + 50 = 1750, the second language 1725, a Macintosh record 400.
        /// </summary>
        private static int ScoreNameEntry(NameEntry entry)
        {
            var score = entry.PlatformId switch
            {
                3 => 700, // Windows
                0 => 600, // Unicode
                1 => 400, // Macintosh
                _ => 100
            };

            if (entry.PlatformId == 3)
            {
                // The list is rebuilt for each Windows record from the current UI culture, so the
                // ranking follows the display language at the time of the read.
                var languageIds = GetPreferredWindowsLanguageIds();
                var languagePriority = languageIds.IndexOf(entry.LanguageId);
                if (languagePriority >= 0)
                {
                    score += 1000 - languagePriority * 25;
                }
            }

            if (entry.PlatformId == 3 && (entry.EncodingId is 1 or 10))
            {
                score += 50;
            }

            return score;
        }

        /// <summary>
        /// Order matters, since the index sets the score bonus: the exact culture first, then its
        /// parent and neutral language mapped where known, then US English. For de-DE the list is
        /// 0x0407, 0x0409, because repeats are skipped.
        /// </summary>
        private static List<int> GetPreferredWindowsLanguageIds()
        {
            var languageIds = new List<int>();

            AddLanguageId(languageIds, System.Globalization.CultureInfo.CurrentUICulture.LCID);

            if (!System.Globalization.CultureInfo.CurrentUICulture.IsNeutralCulture)
            {
                AddMappedNeutralLanguage(
                    languageIds,
                    System.Globalization.CultureInfo.CurrentUICulture.Parent.TwoLetterISOLanguageName);
            }

            AddMappedNeutralLanguage(
                languageIds,
                System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName);

            // If the current display language does not exist in the OpenType name
            // table, fall back to English before accepting another one.
            AddLanguageId(languageIds, 0x0409);

            return languageIds;
        }

        private static void AddMappedNeutralLanguage(List<int> languageIds, string language)
        {
            // Only the three languages listed are mapped; any other gives 0, which AddLanguageId
            // ignores.
            var languageId = language.ToLowerInvariant() switch
            {
                "de" => 0x0407, // German (Germany)
                "en" => 0x0409, // English (United States)
                "fr" => 0x040C, // French (France)
                _ => 0
            };

            AddLanguageId(languageIds, languageId);
        }

        private static void AddLanguageId(List<int> languageIds, int languageId)
        {
            // Zero, values that do not fit a 16-bit language ID and repeats are ignored, so each
            // ID holds a single place in the list.
            if (languageId > 0 && languageId <= ushort.MaxValue && !languageIds.Contains(languageId))
            {
                languageIds.Add(languageId);
            }
        }

        /// <summary>
        /// Unicode and Windows records are decoded as UTF-16 big-endian and Macintosh records as
        /// Latin-1. For other platforms an even byte count is taken as UTF-16, an odd one as
        /// Latin-1. A decoding error gives an empty string, so that record is dropped.
        /// </summary>
        private static string DecodeNameString(ReadOnlySpan<byte> bytes, int platformId, int encodingId)
        {
            try
            {
                if (platformId is 0 or 3)
                {
                    return CleanString(Encoding.BigEndianUnicode.GetString(bytes));
                }

                if (platformId == 1)
                {
                    return CleanString(Encoding.Latin1.GetString(bytes));
                }

                if (bytes.Length % 2 == 0)
                {
                    return CleanString(Encoding.BigEndianUnicode.GetString(bytes));
                }

                return CleanString(Encoding.Latin1.GetString(bytes));
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Turns NUL characters into spaces before trimming, so trailing padding such as
        /// "Arial\0\0" becomes "Arial".
        /// </summary>
        private static string CleanString(string value) =>
            value.Replace('\0', ' ').Trim();

        /// <summary>
        /// Reads big-endian: bytes 0x01 0x90 give 400. A read past the end throws
        /// InvalidDataException, so truncated files fail with a font error rather than an index
        /// exception.
        /// </summary>
        private static ushort ReadUInt16(byte[] data, int offset)
        {
            if (offset < 0 || offset + 2 > data.Length)
            {
                throw new InvalidDataException("Die Schriftdatei ist beschädigt oder unvollständig.");
            }

            return (ushort)((data[offset] << 8) | data[offset + 1]);
        }

        private static uint ReadUInt32(byte[] data, int offset)
        {
            if (offset < 0 || offset + 4 > data.Length)
            {
                throw new InvalidDataException("Die Schriftdatei ist beschädigt oder unvollständig.");
            }

            return ((uint)data[offset] << 24) |
                   ((uint)data[offset + 1] << 16) |
                   ((uint)data[offset + 2] << 8) |
                   data[offset + 3];
        }

        /// <summary>
        /// Offset and length of one table within the file bytes, both already checked to lie inside
        /// the file.
        /// </summary>
        private readonly record struct TableInfo(int Offset, int Length);

        /// <summary>
        /// One decoded, non-blank name record with the IDs used for selection and scoring.
        /// </summary>
        private readonly record struct NameEntry(int PlatformId, int EncodingId, int LanguageId, int NameId, string Value);
    }
}

/*
 * Reads a font file fully into memory and returns the set of Unicode code points that its
 * character map assigns to a non-zero glyph, without loading the font through the system. The
 * entry point checks the header signature and walks the table directory to find the cmap table. It
 * then collects the encoding records and reads every Unicode-capable subtable into one shared set,
 * falling back to all other subtables only when that set stays empty. Every multi-byte read goes
 * through the big-endian helpers, which throw InvalidDataException on out-of-range offsets, while
 * the format readers silently skip subtables whose declared sizes do not fit.
 */
using System.IO;
using System.Text;

namespace FontWerk.Services;

/// <summary>
/// Minimal OpenType cmap parser.
///
/// Design goal:
/// - do not execute embedded desktop fonts
/// - do not rely on FontFamily(fileUri), because it can leak native file handles
///
/// Supported cmap formats:
/// - format 0  (Byte encoding table)
/// - format 4  (Segment mapping to delta values)
/// - format 6  (Trimmed table mapping)
/// - format 10 (Trimmed array)
/// - format 12 (Segmented coverage)
/// - format 13 (Many-to-one range mappings)
/// </summary>
internal static class OpenTypeCmapReader
{
    /// <summary>
    /// These signatures are compared with the big-endian value of the file's first four bytes; the
    /// collection signature is recognised only so it can be rejected with NotSupportedException
    /// instead of InvalidDataException.
    /// </summary>
    private const uint TrueTypeSignature = 0x00010000;
    private const uint OpenTypeCffSignature = 0x4F54544F; // OTTO
    private const uint AppleTrueTypeSignature = 0x74727565; // true
    private const uint Type1Signature = 0x74797031; // typ1
    private const uint TrueTypeCollectionSignature = 0x74746366; // ttcf

    /// <summary>
    /// Reads all Unicode codepoints contained in the best available cmap subtable.
    /// The returned set contains UTF-32 codepoints, not UTF-16 chars.
    /// </summary>
    public static IReadOnlySet<int> ReadSupportedCodePoints(string filePath)
    {
        byte[] data = File.ReadAllBytes(filePath);
        // Twelve bytes cover the offset-table header: the signature, numTables at offset 4, and
        // the first table record starting at offset 12, so a shorter file cannot even be
        // classified.
        if (data.Length < 12)
        {
            throw new InvalidDataException("Die Datei ist zu klein, um eine gültige Schriftdatei zu sein.");
        }

        var signature = ReadUInt32(data, 0);
        if (signature == TrueTypeCollectionSignature)
        {
            throw new NotSupportedException("TrueType Collections werden noch nicht für die Zeichenabdeckung ausgewertet.");
        }

        var isSupportedSignature =
            signature == TrueTypeSignature ||
            signature == OpenTypeCffSignature ||
            signature == AppleTrueTypeSignature ||
            signature == Type1Signature;

        if (!isSupportedSignature)
        {
            throw new InvalidDataException("Die Datei hat keine unterstützte TrueType-/OpenType-Signatur.");
        }

        // ReadTableDirectory drops records that point outside the file, so a cmap entry found here
        // is known to lie within data.
        var tables = ReadTableDirectory(data);
        if (!tables.TryGetValue("cmap", out var cmapTable))
        {
            throw new InvalidDataException("Die Schrift enthält keine lesbare cmap-Tabelle.");
        }

        return ReadCmapTable(data, cmapTable);
    }

    /// <summary>
    /// Reads the cmap header (version, then numTables at +2) and the 8-byte encoding records that
    /// follow from +4, so record 2 is read at cmapStart + 20. Only records whose subtable start
    /// lies inside the cmap table are kept, and all accepted subtables add into one set, so a code
    /// point mapped by any of them counts as supported.
    /// </summary>
    private static IReadOnlySet<int> ReadCmapTable(byte[] data, TableInfo table)
    {
        var cmapStart = table.Offset;
        // Four bytes are needed for the version and numTables fields read below.
        if (table.Length < 4)
        {
            throw new InvalidDataException("Die cmap-Tabelle ist beschädigt.");
        }

        var numTables = ReadUInt16(data, cmapStart + 2);
        var result = new HashSet<int>();
        var encodingRecords = new List<CmapEncodingRecord>();

        for (var i = 0; i < numTables; i++)
        {
            var recordOffset = cmapStart + 4 + i * 8;
            // If numTables claims more records than the table holds, reading stops at the last
            // complete record instead of running into other tables.
            if (recordOffset + 8 > cmapStart + table.Length)
            {
                break;
            }

            var platformId = ReadUInt16(data, recordOffset);
            var encodingId = ReadUInt16(data, recordOffset + 2);
            var subtableOffset = ReadUInt32(data, recordOffset + 4);

            // Offsets above int.MaxValue would turn negative when cast, so such records are
            // skipped.
            if (subtableOffset > int.MaxValue)
            {
                continue;
            }

            var absoluteOffset = cmapStart + (int)subtableOffset;
            // When both parts are large, the sum can wrap below cmapStart, which the first
            // condition catches; the other two require at least the two-byte format field to lie
            // inside both the table and the file.
            if (absoluteOffset < cmapStart || absoluteOffset + 2 > cmapStart + table.Length || absoluteOffset + 2 > data.Length)
            {
                continue;
            }

            encodingRecords.Add(new CmapEncodingRecord(platformId, encodingId, absoluteOffset));
        }

        // Prefer Unicode and Windows encodings over legacy MacRoman tables.
        // Other platforms remain fallback-only because they may expose
        // pseudo-Unicode coverage that does not describe the requested text correctly.
        foreach (var record in encodingRecords
            .Where(IsPotentiallyUnicodeEncoding)
            .OrderByDescending(GetEncodingPriority))
        {
            // The descending priority only orders the reads; because every matching subtable adds
            // into the same set, the result is their union.
            AddSubtableCodePoints(data, table, record.Offset, result);
        }

        // Legacy fallback.
        if (result.Count == 0)
        {
            // Reached only when no Unicode-capable subtable yielded a mapped code, for example a
            // font with only a Macintosh table; all records are then read, and their raw character
            // codes are added as code points without conversion.
            foreach (var record in encodingRecords.OrderByDescending(GetEncodingPriority))
            {
                AddSubtableCodePoints(data, table, record.Offset, result);
            }
        }

        return result;
    }

    /// <summary>
    /// Platform 0 is accepted with any encoding, and platform 3 only with encodings 0, 1 and 10;
    /// everything else, including platform 1, is left for the fallback pass.
    /// </summary>
    private static bool IsPotentiallyUnicodeEncoding(CmapEncodingRecord record)
    {
        return record.PlatformId switch
        {
            0 => true, // Unicode platform
            3 => record.EncodingId is 0 or 1 or 10, // Windows Symbol, Unicode BMP or Full Unicode
            _ => false
        };
    }

    /// <summary>
    /// Ranks Windows 3/10 tables (1000) above the Unicode platform (900), Windows BMP (800) and
    /// Windows Symbol (500), with 100 for any other combination; ties keep directory order because
    /// OrderByDescending is a stable sort.
    /// </summary>
    private static int GetEncodingPriority(CmapEncodingRecord record)
    {
        return record.PlatformId switch
        {
            0 => 900,
            3 => record.EncodingId switch
            {
                10 => 1000,
                1 => 800,
                0 => 500,
                _ => 100
            },
            _ => 100
        };
    }

    /// <summary>
    /// Dispatches on the format field, and formats not listed here contribute nothing; the bounds
    /// checks repeat those made when records were collected, so a direct call with an outside
    /// offset also returns without reading.
    /// </summary>
    private static void AddSubtableCodePoints(
        byte[] data,
        TableInfo cmapTable,
        int subtableOffset,
        HashSet<int> result)
    {
        if (subtableOffset < cmapTable.Offset || subtableOffset + 2 > cmapTable.Offset + cmapTable.Length)
        {
            return;
        }

        if (subtableOffset + 2 > data.Length)
        {
            return;
        }

        var format = ReadUInt16(data, subtableOffset);

        switch (format)
        {
            case 0:
                AddFormat0CodePoints(data, cmapTable, subtableOffset, result);
                break;
            case 4:
                AddFormat4CodePoints(data, cmapTable, subtableOffset, result);
                break;
            case 6:
                AddFormat6CodePoints(data, cmapTable, subtableOffset, result);
                break;
            case 10:
                AddFormat10CodePoints(data, cmapTable, subtableOffset, result);
                break;
            case 12:
            case 13:
                AddFormat12Or13CodePoints(data, cmapTable, subtableOffset, format, result);
                break;
        }
    }

    /// <summary>
    /// Format 0 is a six-byte header followed by 256 one-byte glyph indices, so 6 + 256 = 262 bytes
    /// are required; each byte code with a non-zero glyph is added as the code point of the same
    /// value, so byte 0x41 becomes U+0041.
    /// </summary>
    private static void AddFormat0CodePoints(
        byte[] data,
        TableInfo cmapTable,
        int offset,
        HashSet<int> result)
    {
        if (!TryGetUInt16Length(data, cmapTable, offset, out var length))
        {
            return;
        }

        if (length < 262)
        {
            return;
        }

        for (var code = 0; code < 256; code++)
        {
            var glyphIndex = data[offset + 6 + code];
            if (glyphIndex != 0)
            {
                result.Add(code);
            }
        }
    }

    /// <summary>
    /// Format 4 stores segCount parallel arrays after a 14-byte header: endCode, a 2-byte pad,
    /// startCode, idDelta and idRangeOffset. With segCount 2 they start at +14, +20, +24 and +28
    /// and end at +32, which is the bound checked below; the glyph arrays reached through
    /// idRangeOffset lie after that.
    /// </summary>
    private static void AddFormat4CodePoints(
        byte[] data,
        TableInfo cmapTable,
        int offset,
        HashSet<int> result)
    {
        if (!TryGetUInt16Length(data, cmapTable, offset, out var subtableLength))
        {
            return;
        }

        // Sixteen bytes are the 14-byte header plus the 2-byte pad, the size of a table with zero
        // segments.
        if (subtableLength < 16)
        {
            return;
        }

        var segCountX2 = ReadUInt16(data, offset + 6);
        // The field stores twice the segment count, and integer division rounds an odd value down.
        var segCount = segCountX2 / 2;

        if (segCount == 0)
        {
            return;
        }

        var endCodeOffset = offset + 14;
        var startCodeOffset = endCodeOffset + segCount * 2 + 2;
        var idDeltaOffset = startCodeOffset + segCount * 2;
        var idRangeOffsetOffset = idDeltaOffset + segCount * 2;
        var subtableEnd = offset + subtableLength;

        // Bounds check: idRangeOffset array must fit within the subtable
        if (idRangeOffsetOffset + segCount * 2 > subtableEnd)
        {
            return;
        }

        for (var i = 0; i < segCount; i++)
        {
            var endCode = ReadUInt16(data, endCodeOffset + i * 2);
            var startCode = ReadUInt16(data, startCodeOffset + i * 2);
            // idDelta is signed, so the raw 16-bit value is reinterpreted; for example, 0xFFE3
            // becomes -29.
            var idDelta = unchecked((short)ReadUInt16(data, idDeltaOffset + i * 2));
            var idRangeOffsetPointer = idRangeOffsetOffset + i * 2;
            var idRangeOffset = ReadUInt16(data, idRangeOffsetPointer);

            // A segment starting at 0xFFFF is the closing segment that maps only the terminator
            // code, and an inverted segment holds no codes.
            if (startCode > endCode || startCode == 0xFFFF)
            {
                continue;
            }

            // code is a ushort, so the extra 0xFFFF test stops the loop before the increment
            // would wrap to 0 and loop forever when endCode is 0xFFFF; code 0xFFFF itself is never
            // added.
            for (var code = startCode; code <= endCode && code != 0xFFFF; code++)
            {
                ushort glyphIndex;

                if (idRangeOffset == 0)
                {
                    // Direct mapping adds idDelta modulo 65536: code 0x41 with idDelta -29 gives
                    // glyph 36.
                    glyphIndex = unchecked((ushort)(code + idDelta));
                }
                else
                {
                    // Format 4 glyph index lookup formula:
                    // address = &idRangeOffset[i] + idRangeOffset[i] + (c - startCode[i]) * 2
                    var glyphOffset = idRangeOffsetPointer + idRangeOffset + (code - startCode) * 2;

                    // An address outside this subtable or the file skips only this one code; the
                    // rest of the segment is still read.
                    if (glyphOffset < offset || glyphOffset + 2 > subtableEnd || glyphOffset + 2 > data.Length)
                    {
                        continue;
                    }

                    glyphIndex = ReadUInt16(data, glyphOffset);
                    // A zero read from the glyph array means the code is unmapped and stays 0;
                    // only non-zero values get idDelta added.
                    if (glyphIndex != 0)
                    {
                        glyphIndex = unchecked((ushort)(glyphIndex + idDelta));
                    }
                }

                if (glyphIndex != 0)
                {
                    result.Add(code);
                }
            }
        }
    }

    /// <summary>
    /// Format 6 has a 10-byte header with firstCode at +6 and entryCount at +8, followed by 16-bit
    /// glyph indices for consecutive codes; with firstCode 0x20, the entry at index 3 stands for
    /// U+0023.
    /// </summary>
    private static void AddFormat6CodePoints(
        byte[] data,
        TableInfo cmapTable,
        int offset,
        HashSet<int> result)
    {
        if (!TryGetUInt16Length(data, cmapTable, offset, out var length))
        {
            return;
        }

        if (length < 10)
        {
            return;
        }

        var firstCode = ReadUInt16(data, offset + 6);
        var entryCount = ReadUInt16(data, offset + 8);
        var glyphIndexOffset = offset + 10;
        var subtableEnd = offset + length;

        // If the glyph array does not fit within the declared length, the whole subtable is
        // ignored rather than read in part.
        if (glyphIndexOffset + entryCount * 2 > subtableEnd)
        {
            return;
        }

        for (var i = 0; i < entryCount; i++)
        {
            var glyphIndex = ReadUInt16(data, glyphIndexOffset + i * 2);

            if (glyphIndex != 0)
            {
                result.Add(firstCode + i);
            }
        }
    }

    /// <summary>
    /// Format 10 has length at +4, startCharCode at +12 and numChars at +16, followed by one 16-bit
    /// glyph index per consecutive code from offset 20.
    /// </summary>
    private static void AddFormat10CodePoints(
        byte[] data,
        TableInfo cmapTable,
        int offset,
        HashSet<int> result)
    {
        if (!TryGetUInt32Length(data, cmapTable, offset, out var length))
        {
            return;
        }

        if (length < 20)
        {
            return;
        }

        var startCharCode = ReadUInt32(data, offset + 12);
        var numChars = ReadUInt32(data, offset + 16);
        var glyphIndexOffset = offset + 20;
        var subtableEnd = offset + (int)Math.Min(length, (uint)int.MaxValue);

        if (numChars > int.MaxValue)
        {
            return;
        }

        // Multiplying by 2L keeps the product in 64 bits, so a large count cannot overflow before
        // the comparison.
        if (glyphIndexOffset + numChars * 2L > subtableEnd)
        {
            return;
        }

        for (var i = 0; i < (int)numChars; i++)
        {
            var code = startCharCode + (uint)i;

            // Unicode scalar values only. Ignore malformed or private super-high entries.
            if (code > 0x10FFFF)
            {
                // Codes rise with i, so once one passes 0x10FFFF all later ones do too, and break
                // has the same effect as skipping the rest.
                break;
            }

            var glyphIndex = ReadUInt16(data, glyphIndexOffset + i * 2);
            if (glyphIndex != 0)
            {
                result.Add((int)code);
            }
        }
    }

    /// <summary>
    /// Formats 12 and 13 share a header with numGroups at +12 and 12-byte groups from +16, each
    /// holding a start code, an end code and a glyph value. In format 12 the glyph rises with the
    /// code (start 0x41, end 0x43 and glyph 5 give glyphs 5, 6 and 7); in format 13 every code in
    /// the group uses the same glyph, so a group whose glyph is 0 adds nothing.
    /// </summary>
    private static void AddFormat12Or13CodePoints(
        byte[] data,
        TableInfo cmapTable,
        int offset,
        int format,
        HashSet<int> result)
    {
        if (!TryGetUInt32Length(data, cmapTable, offset, out var length))
        {
            return;
        }

        if (length < 16)
        {
            return;
        }

        var numGroups = ReadUInt32(data, offset + 12);
        var groupsOffset = offset + 16;
        var subtableEnd = offset + (int)Math.Min(length, (uint)int.MaxValue);

        if (numGroups > int.MaxValue)
        {
            return;
        }

        // The 64-bit product keeps a count near int.MaxValue from overflowing, and if not all
        // groups fit, the whole subtable is dropped.
        if (groupsOffset + numGroups * 12L > subtableEnd)
        {
            return;
        }

        for (var i = 0; i < (int)numGroups; i++)
        {
            var groupOffset = groupsOffset + i * 12;

            var startCharCode = ReadUInt32(data, groupOffset);
            var endCharCode = ReadUInt32(data, groupOffset + 4);
            var startGlyphIdOrGlyph = ReadUInt32(data, groupOffset + 8);

            if (startCharCode > endCharCode)
            {
                continue;
            }

            // Clamping to 0x10FFFF also keeps the uint counter from wrapping at uint.MaxValue; a
            // group starting above the limit gives startCharCode > safeEnd and adds nothing.
            var safeEnd = Math.Min(endCharCode, 0x10FFFFu);

            // Avoid pathological loops if a font file declares absurd ranges.
            // For realistic glyph coverage this is more than enough.
            for (var code = startCharCode; code <= safeEnd; code++)
            {
                uint glyphIndex;

                if (format == 12)
                {
                    glyphIndex = startGlyphIdOrGlyph + (code - startCharCode);
                }
                else
                {
                    glyphIndex = startGlyphIdOrGlyph;
                }

                if (glyphIndex != 0)
                {
                    result.Add((int)code);
                }
            }
        }
    }

    /// <summary>
    /// Serves formats 0, 4 and 6, whose 16-bit length sits at +2 after the format field. The four
    /// header bytes, and then the whole declared length, must lie inside both the cmap table and
    /// the file, and a zero length is rejected.
    /// </summary>
    private static bool TryGetUInt16Length(byte[] data, TableInfo table, int offset, out int length)
    {
        length = 0;

        if (offset + 4 > table.Offset + table.Length || offset + 4 > data.Length)
        {
            return false;
        }

        length = ReadUInt16(data, offset + 2);

        if (length <= 0 || offset + length > table.Offset + table.Length || offset + length > data.Length)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Applies the same checks to formats 10, 12 and 13, whose 32-bit length follows the format and
    /// reserved fields at +4; lengths above int.MaxValue are rejected before the int cast.
    /// </summary>
    private static bool TryGetUInt32Length(byte[] data, TableInfo table, int offset, out uint length)
    {
        length = 0;

        if (offset + 8 > table.Offset + table.Length || offset + 8 > data.Length)
        {
            return false;
        }

        length = ReadUInt32(data, offset + 4);

        if (length == 0 || length > int.MaxValue || offset + (int)length > table.Offset + table.Length || offset + (int)length > data.Length)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Each 16-byte record from offset 12 holds a tag, a checksum, an offset and a length, of which
    /// only the tag, the offset (+8) and the length (+12) are read. A tag that appears twice keeps
    /// the later record, and a directory claiming more records than the file holds stops at the
    /// last complete one.
    /// </summary>
    private static Dictionary<string, TableInfo> ReadTableDirectory(byte[] data)
    {
        var numTables = ReadUInt16(data, 4);
        var result = new Dictionary<string, TableInfo>(StringComparer.Ordinal);

        for (var i = 0; i < numTables; i++)
        {
            var tableRecordOffset = 12 + i * 16;
            if (tableRecordOffset + 16 > data.Length)
            {
                break;
            }

            var tag = Encoding.ASCII.GetString(data, tableRecordOffset, 4);
            var tableOffset = ReadUInt32(data, tableRecordOffset + 8);
            var tableLength = ReadUInt32(data, tableRecordOffset + 12);

            if (tableOffset > int.MaxValue || tableLength > int.MaxValue)
            {
                continue;
            }

            // Both values are at most int.MaxValue here, so their uint sum cannot overflow, and a
            // table reaching past the end of the file is reliably dropped.
            if (tableOffset + tableLength > (uint)data.Length)
            {
                continue;
            }

            result[tag] = new TableInfo((int)tableOffset, (int)tableLength);
        }

        return result;
    }

    /// <summary>
    /// Reads big-endian, so bytes 0x01 0x02 give 0x0102 (258); the throw aborts the whole read,
    /// unlike the format readers' silent skips.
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
    /// The offset is absolute in the file, and both values were checked against data.Length when
    /// the directory was read.
    /// </summary>
    private readonly record struct TableInfo(int Offset, int Length);

    /// <summary>
    /// The offset is already absolute: the cmap start plus the record's subtable offset.
    /// </summary>
    private readonly record struct CmapEncodingRecord(
        int PlatformId,
        int EncodingId,
        int Offset);
}

/*
 * Stores application settings as indented JSON in a settings.json file under the user's roaming
 * application data folder, which the constructor creates. A single-slot semaphore serializes loads
 * and saves on one instance, so a save never interleaves with a load. Loading never fails on bad
 * data: a missing, unreadable or malformed file yields default settings.
 */
using System;
using System.IO;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using FontWerk.Models;

namespace FontWerk.Services;

public sealed class JsonSettingsService : ISettingsService
{
    /// <summary>
    /// Web defaults give camelCase property names and case-insensitive reading.
    /// </summary>
    private static readonly JsonSerializerOptions SerializerOptions = new(JsonSerializerDefaults.Web)
    {
        WriteIndented = true
    };

    private readonly string _settingsPath;
    private readonly SemaphoreSlim _fileGate = new(1, 1);

    public JsonSettingsService()
    {
        var appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        var settingsDirectory = Path.Combine(appData, "Velnetor Studio", "FontWerk");
        Directory.CreateDirectory(settingsDirectory);
        _settingsPath = Path.Combine(settingsDirectory, "settings.json");
    }

    public async Task<AppSettings> LoadAsync(CancellationToken cancellationToken = default)
    {
        // The wait happens before the try, so a cancelled wait throws without releasing a slot it
        // never took.
        await _fileGate.WaitAsync(cancellationToken);

        try
        {
            if (!File.Exists(_settingsPath))
            {
                return new AppSettings();
            }

            try
            {
                await using var stream = new FileStream(
                    _settingsPath,
                    FileMode.Open,
                    FileAccess.Read,
                    FileShare.Read | FileShare.Write | FileShare.Delete,
                    bufferSize: 16 * 1024,
                    useAsync: true);

                var settings = await JsonSerializer.DeserializeAsync<AppSettings>(
                    stream,
                    SerializerOptions,
                    cancellationToken) ?? new AppSettings();

                // A file that omits these lists or sets them to null still yields empty lists.
                settings.AdditionalFontFolders ??= [];
                settings.AdditionalFontFiles ??= [];

                return settings;
            }
            catch (Exception exception) when (exception is not OperationCanceledException)
            {
                return new AppSettings();
            }
        }
        finally
        {
            _fileGate.Release();
        }
    }

    public async Task SaveAsync(AppSettings settings, CancellationToken cancellationToken = default)
    {
        await _fileGate.WaitAsync(cancellationToken);

        try
        {
            var payload = JsonSerializer.Serialize(settings, SerializerOptions);
            // The whole file is replaced in one write. Serialization and I/O errors reach the
            // caller, unlike in LoadAsync.
            await File.WriteAllTextAsync(_settingsPath, payload, cancellationToken);
        }
        finally
        {
            _fileGate.Release();
        }
    }
}

/*
 * Resolves the per-user folder under the roaming application-data directory, plus its log and
 * backup subfolders. Every getter creates its folder if it is missing, so callers can write there
 * without checking first.
 */
using System.IO;

namespace FontWerk.Services;

internal static class AppPaths
{
    public static string AppDataRoot
    {
        get
        {
            string baseDirectory = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string root = Path.Combine(baseDirectory, "Velnetor Studio", "FontWerk");
            Directory.CreateDirectory(root);
            return root;
        }
    }

    public static string LogDirectory
    {
        get
        {
            string directory = Path.Combine(AppDataRoot, "Logs");
            Directory.CreateDirectory(directory);
            return directory;
        }
    }

    public static string BackupDirectory
    {
        get
        {
            string directory = Path.Combine(AppDataRoot, "Backups");
            Directory.CreateDirectory(directory);
            return directory;
        }
    }
}

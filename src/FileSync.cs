using System.Globalization;
using System.IO;

namespace ConfigSync;

/// <summary>
/// Resolves config file paths inside a server folder and copies files over, keeping the replaced
/// content as a backup in a ".history" folder beside the file.
/// </summary>
internal static class FileSync
{
    private const string HistoryFolderName = ".history";

    /// <summary>
    /// Sorts lexically in time order, so the newest backups are the last names.
    /// </summary>
    private const string BackupTimestampFormat = "yyyyMMdd-HHmmss-fff";

    /// <summary>
    /// False when path is not inside basePath, so no relative path leads out of it.
    /// </summary>
    public static bool TryGetRelativePath(string basePath, string path, out string relativePath)
    {
        relativePath = Path.GetRelativePath(Path.GetFullPath(basePath), Path.GetFullPath(path));
        if (relativePath == ".."
            || relativePath.StartsWith(".." + Path.DirectorySeparatorChar, StringComparison.Ordinal)
            || Path.IsPathRooted(relativePath))
        {
            relativePath = string.Empty;
            return false;
        }

        return true;
    }

    /// <summary>
    /// The full path of a server's config file; throws ArgumentException for a relative path that is
    /// rooted or leads out of the server folder.
    /// </summary>
    public static string GetSafeConfigurationPath(string serverPath, string relativePath)
    {
        if (Path.IsPathRooted(relativePath))
            throw new ArgumentException($"The configuration path \"{relativePath}\" is not relative.", nameof(relativePath));

        var fullPath = Path.GetFullPath(Path.Combine(serverPath, relativePath));
        if (!TryGetRelativePath(serverPath, fullPath, out _))
            throw new ArgumentException($"The configuration path \"{relativePath}\" leads out of the server folder.", nameof(relativePath));

        return fullPath;
    }

    /// <summary>
    /// Writes the source's content over the target, creating its folder when missing. A target that
    /// already exists is first kept as ".history/&lt;file name&gt;.&lt;timestamp&gt;.bak", and only the newest
    /// maxBackups backups of it stay. Returns false, touching nothing, when the target already holds
    /// the same content.
    /// </summary>
    public static bool CopyWithBackup(string sourcePath, string targetPath, int maxBackups)
    {
        // Read first, so a missing source fails before anything is written and a backup being
        // restored is safe from the pruning below.
        var content = File.ReadAllBytes(sourcePath);
        var targetDirectory = Path.GetDirectoryName(targetPath)!;
        if (File.Exists(targetPath))
        {
            if (File.ReadAllBytes(targetPath).AsSpan().SequenceEqual(content))
                return false;

            var historyDirectory = Path.Combine(targetDirectory, HistoryFolderName);
            Directory.CreateDirectory(historyDirectory);
            var fileName = Path.GetFileName(targetPath);
            var timestamp = DateTime.Now.ToString(BackupTimestampFormat, CultureInfo.InvariantCulture);
            File.Copy(targetPath, Path.Combine(historyDirectory, $"{fileName}.{timestamp}.bak"), overwrite: true);
            PruneBackups(historyDirectory, fileName, maxBackups);
        }
        else
        {
            Directory.CreateDirectory(targetDirectory);
        }

        File.WriteAllBytes(targetPath, content);
        return true;
    }

    /// <summary>
    /// Deletes all but the newest maxBackups backups of one file; names whose middle part is not a
    /// timestamp belong to another file and stay.
    /// </summary>
    private static void PruneBackups(string historyDirectory, string fileName, int maxBackups)
    {
        var backups = Directory.GetFiles(historyDirectory, fileName + ".*.bak")
            .Where(backup =>
            {
                // "<file name>.<timestamp>.bak": one dot before the timestamp, four characters after it.
                var name = Path.GetFileName(backup);
                return name.Length == fileName.Length + 1 + BackupTimestampFormat.Length + 4
                       && DateTime.TryParseExact(
                           name.Substring(fileName.Length + 1, BackupTimestampFormat.Length),
                           BackupTimestampFormat,
                           CultureInfo.InvariantCulture,
                           DateTimeStyles.None,
                           out _);
            })
            .OrderByDescending(backup => backup, StringComparer.Ordinal);

        foreach (var backup in backups.Skip(maxBackups))
            File.Delete(backup);
    }
}

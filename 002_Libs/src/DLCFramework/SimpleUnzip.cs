/*
 * Extracts a zip archive held in isolated storage into a target folder of the same store. Entries
 * are read in archive order; each path is checked before use, and directory entries only create
 * folders. File entries get their parent folder created if needed and are then copied out, with
 * progress reported after each one.
 */
namespace DLCFramework
{
    using System;
    using System.IO;
    using System.IO.Compression;
    using System.IO.IsolatedStorage;

    /// <summary>
    /// Extracts a zip file of isolated storage into a folder of it.
    /// </summary>
    public static class SimpleUnzip
    {
        /// <summary>
        /// Extracts every file; progress gets the name just written, its index and the number of entries.
        /// </summary>
        public static void Unzip(IsolatedStorageFile store, string zipPath, string targetFolder, Action<string, int, int> progress)
        {
            using (IsolatedStorageFileStream zipStream = store.OpenFile(zipPath, FileMode.Open, FileAccess.Read))
            using (ZipArchive archive = new ZipArchive(zipStream, ZipArchiveMode.Read))
            {
                // The total counts directory entries too, but progress is reported only for files:
                // for entries "a/" and "a/b.txt" it is called once, with ("a/b.txt", 1, 2).
                int total = archive.Entries.Count;
                for (int i = 0; i < total; i++)
                {
                    ZipArchiveEntry entry = archive.Entries[i];
                    // Backslashes are turned into slashes so the check below also catches ".."
                    // parts in archives written with Windows separators.
                    string entryPath = entry.FullName.Replace('\\', '/');
                    // A "../x" entry throws and stops the extraction; files already written stay
                    // in place.
                    if (Path.IsPathRooted(entryPath) || Array.IndexOf(entryPath.Split('/'), "..") >= 0)
                    {
                        throw new InvalidDataException("Invalid entry path in archive: " + entry.FullName);
                    }

                    string targetPath = Path.Combine(targetFolder, entryPath);

                    if (entryPath.EndsWith("/"))
                    {
                        store.CreateDirectory(targetPath);
                        continue;
                    }

                    // A file entry may come without any directory entry for its folder.
                    string directory = Path.GetDirectoryName(targetPath);
                    if (!string.IsNullOrEmpty(directory) && !store.DirectoryExists(directory))
                    {
                        store.CreateDirectory(directory);
                    }

                    using (Stream source = entry.Open())
                    using (IsolatedStorageFileStream target = store.OpenFile(targetPath, FileMode.Create, FileAccess.Write))
                    {
                        source.CopyTo(target);
                    }

                    if (progress != null)
                    {
                        progress(entryPath, i, total);
                    }
                }
            }
        }
    }
}

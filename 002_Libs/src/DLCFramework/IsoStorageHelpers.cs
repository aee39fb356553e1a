namespace DLCFramework
{
    using System;
    using System.IO;
    using System.IO.IsolatedStorage;

    /// <summary>
    /// Access to the application's isolated storage.
    /// </summary>
    public static class IsoStorageHelpers
    {
        /// <summary>
        /// Created on first access and then reused.
        /// </summary>
        static IsolatedStorageFile isoStore;

        /// <summary>
        /// The application's store.
        /// </summary>
        public static IsolatedStorageFile IsoStore
        {
            get
            {
                if (isoStore == null)
                {
                    isoStore = IsolatedStorageFile.GetUserStoreForApplication();
                }
                return isoStore;
            }
        }

        /// <summary>
        /// Deletes the file if it exists; failures are ignored.
        /// </summary>
        public static void SafeDeleteFile(string path)
        {
            try
            {
                // Only IsolatedStorageException is swallowed. Other exception types propagate.
                if (IsoStore.FileExists(path))
                {
                    IsoStore.DeleteFile(path);
                }
            }
            catch (IsolatedStorageException)
            {
            }
        }

        /// <summary>
        /// Creates the directory (and its parents) unless it exists.
        /// </summary>
        public static void EnsureDirectoryExists(string path)
        {
            // A null or empty path is taken as the store root, which always exists.
            if (!string.IsNullOrEmpty(path) && !IsoStore.DirectoryExists(path))
            {
                IsoStore.CreateDirectory(path);
            }
        }

        /// <summary>
        /// Deletes the folder with all its files and sub-folders.
        /// </summary>
        public static void RecursiveDeleteFolder(string folder)
        {
            if (!IsoStore.DirectoryExists(folder))
            {
                return;
            }

            // The names returned are relative, so each is combined with the folder. Contents go
            // first because a directory must be empty before it can be deleted.
            foreach (string file in IsoStore.GetFileNames(Path.Combine(folder, "*")))
            {
                IsoStore.DeleteFile(Path.Combine(folder, file));
            }
            foreach (string directory in IsoStore.GetDirectoryNames(Path.Combine(folder, "*")))
            {
                RecursiveDeleteFolder(Path.Combine(folder, directory));
            }
            IsoStore.DeleteDirectory(folder);
        }
    }
}

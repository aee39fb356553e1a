namespace DLCFramework
{
    using Microsoft.Phone.BackgroundTransfer;
    using Microsoft.Xna.Framework;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.IO.IsolatedStorage;
    using System.Linq;

    /// <summary>
    /// Handles managing background downloads of DLC files
    /// The proper and typical usage is to initate downloads through the web generated xml file
    /// </summary>
    public class FileDownloadManager : GameComponent
    {
        #region Public members
        
        /// <summary>
        /// Localized events that external classes can register for notifications on
        /// </summary>
        public event Action<FileDownloadWorkItem> FileDownloadStarted;
        /// <summary>
        /// All events except FileDownloadStarted are raised through
        /// Utility.PerformActionOnUIThread. FileDownloadStarted fires synchronously inside Update.
        /// </summary>
        public event Action<FileDownloadWorkItem> FileVerifyStarted;
        public event Action<FileDownloadWorkItem> FileUnzipStarted;
        public event Action<FileDownloadWorkItem> FileDownloadCompleted;
        public event Action<FileDownloadWorkItem> FileDownloadProgressUpdated;
        public event Action<FileDownloadWorkItem, Exception> FileDownloadErrored;

        /// <summary>
        /// Instance members and methods
        /// </summary>
        public static FileDownloadManager Instance { get; private set; }            // There should only ever be 1 file download manager.  It is created by the game.

        /// <summary>
        /// Verification events, external apps will typically not need to be concerend with this functionality
        /// </summary>
        public static Func<Uri, Stream, bool> CustomFileVerifyFunc = null;

        /// <summary>
        /// This is meant to help programmers see what it going on with the DLC for the time being, not for release!
        /// </summary>
        public bool DbgFailNextDownloadVerification = false;

        /// <summary>
        /// When downloads fail, callers can request this value to know why.
        /// </summary>
        public Exception LastError = null;

        #endregion

        #region Debug members
        
        /// <summary>
        /// Debug helper for pending downloads
        /// </summary>
        public List<FileDownloadWorkItem> DbgActiveDownloads
        {
            get
            {
                // Reads the static Instance, not this object.
                return 
                    FileDownloadManager.Instance.PendingDownloads.Where(fdwi => fdwi.IsInActiveDownloadState()).ToList();
            }
        }

        #endregion

        #region Constructor / Update

        public FileDownloadManager(Game game) 
            : base(game)
        {
            // The most recently constructed manager becomes Instance.
            FileDownloadManager.Instance = this;
        }

        /// <summary>
        /// Runs downloads one at a time. Nothing starts while any item is active, and at most one
        /// item starts per Update. Items still in NotStartedMayRequireUserPermission are never
        /// started here until their state changes.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // If any download is in progress, don't proceed
            foreach (FileDownloadWorkItem fdwi in PendingDownloads)
            {
                if (fdwi.IsInActiveDownloadState())
                {
                    return;
                }
            }

            // Have one of them start downloading if possible
            foreach (FileDownloadWorkItem fdwi in PendingDownloads)
            {
                if (fdwi.CurrentState == FileDownloadWorkItem.State.NotStartedWithUserPermission)
                {
                    InitiateDownload(fdwi);
                    break;
                }
            }
        }

        #endregion

        #region Download management members

        public List<FileDownloadWorkItem> PendingDownloads = new List<FileDownloadWorkItem>();

        #endregion

        #region Download management functions

        /// <summary>
        /// Handlers are attached before StartDownload so no event raised during the download is
        /// missed.
        /// </summary>
        private void InitiateDownload(FileDownloadWorkItem fdwi)
        {
            // Hook up callbacks for FileDownloadWorkItem
            fdwi.DownloadCompleted += delegate()
            {
                Utility.PerformActionOnUIThread(() =>
                {
                    // Send out download completed message
                    if (FileDownloadCompleted != null)
                    {
                        FileDownloadCompleted(fdwi);
                    }

                    // Remove this pending download
                    this.PendingDownloads.Remove(fdwi);
                });
            };

            fdwi.ProgressUpdated += delegate()
            {
                Utility.PerformActionOnUIThread(() =>
                {
                    // Send out progress updated message
                    if (FileDownloadProgressUpdated != null)
                    {
                        FileDownloadProgressUpdated(fdwi);
                    }
                });
            };

            fdwi.VerifyStarted += delegate()
            {
                Utility.PerformActionOnUIThread(() =>
                {
                    if (FileVerifyStarted != null)
                    {
                        FileVerifyStarted(fdwi);
                    }
                });
            };

            fdwi.UnzipStarted += delegate()
            {
                Utility.PerformActionOnUIThread(() =>
                {
                    if (FileUnzipStarted != null)
                    {
                        FileUnzipStarted(fdwi);
                    }
                });
            };

            fdwi.DownloadErrored += delegate(Exception err)
            {
                Utility.PerformActionOnUIThread(() =>
                {
                    // If there is another Uri to try, put this back in the queue, otherwise we've failed
                    if (fdwi.UriList.Count > 1)
                    {
                        fdwi.UriList.RemoveAt(0);
                        PendingDownloads.Remove(fdwi);

                        EnsureOneOfTheseUrisHasBeenDownloaded(
                                fdwi.UriList,
                                fdwi.ClientData,
                                fdwi.TargetIsoFolder,
                                fdwi.TargetIsoFilename,
                                fdwi.DoDLCVerification,
                                fdwi.TreatAsZipFile,
                                false,
                                fdwi.TargetIsoUnzipFolder
                            );
                    }
                    else
                    {
                        // The error is reported only once every URI has failed.
                        if (FileDownloadErrored != null)
                        {
                            LastError = err;
                            FileDownloadErrored(fdwi, err);
                        }

                        PendingDownloads.Remove(fdwi);
                    }
                });
            };


            // Update the download state
            fdwi.StartDownload();

            // Send out download started message
            if (FileDownloadStarted != null)
            {
                // Call the delegate
                FileDownloadStarted(fdwi);
            }
        }

        /// <summary>
        /// Queues a download unless the completion marker exists or a pending item already has the
        /// same full target path. Duplicates are matched by path, not by URI. uris must hold at
        /// least one entry, or indexing the first one throws.
        /// </summary>
        public void EnsureOneOfTheseUrisHasBeenDownloaded(
                IEnumerable<Uri> uris,
                object client_data,
                string target_isostore_folder,         // e.g. "Content/DLC/0/1111/"
                string target_isostore_filename,        // Should be a unique name, not just the URI's filename
                bool do_DLC_verification,               // DLC verification as opposed to anything else
                bool treat_as_zip_file,                 // Needed because the download server requires downloaded files to be zip files but they aren't zip files in the case of wave bundles.
                bool download_requires_user_permission, // Due to the down size of downloading large amounts of data over cellular networks, we ask users if they want to do it over 2G/3G.  Downloads over WiFi and pack-ins do not require this.
                string target_isostore_unzip_folder     // e.g. "Content/DLC/0/1111/"
            )
        {
            // Ensure the isostore folder exists that we will ultimately be saving to
            IsoStorageHelpers.EnsureDirectoryExists(target_isostore_folder);

            // Local copy of the list so it can be modified if there are errors or duplicates
            List<Uri> uri_list = new List<Uri>(uris);

            // If a download for the files doesn't already exist, create it
            Uri desired_uri = uri_list[0];
            string target_iso_full_path = Path.Combine(target_isostore_folder, target_isostore_filename);
            // The marker path is the target path plus ".CompletionMarkerFile". For example,
            // "Content/DLC/0/1111/pack.zip" becomes
            // "Content/DLC/0/1111/pack.zip.CompletionMarkerFile". If that file exists, the target
            // counts as downloaded.
            if (!IsoStorageHelpers.IsoStore.FileExists(GetCompletionMarkerFilename(target_iso_full_path)))
            {
                FileDownloadWorkItem pending_download = PendingDownloads.Where(pending_download2 => (target_iso_full_path == pending_download2.TargetIsoFullPath)).FirstOrDefault();
                if (pending_download == null)
                {
                    // Create the new download
                    FileDownloadWorkItem download = new FileDownloadWorkItem(uri_list, client_data, target_isostore_folder, target_isostore_filename, do_DLC_verification, treat_as_zip_file, download_requires_user_permission, target_isostore_unzip_folder);

                    // Save it in the pending downloads list
                    PendingDownloads.Add(download);
                }
                else if (!download_requires_user_permission && (pending_download.CurrentState == FileDownloadWorkItem.State.NotStartedMayRequireUserPermission))
                {
                    // Allow this pending download to proceed without user permission
                    pending_download.CurrentState = FileDownloadWorkItem.State.NotStartedWithUserPermission;
                }
            }
        }
        
        /// <summary>
        /// Every item is aborted before the list is cleared, so none is left running untracked.
        /// </summary>
        public void AbortInProgressDownloadsAndReset()
        {
            // Abort all pending downloads
            foreach (FileDownloadWorkItem pending_download in PendingDownloads)
            {
                pending_download.Abort();
            }

            // Clear the list
            PendingDownloads.Clear();
        }

        #endregion Download management functions

        #region Helper functions

        public const string ZipExtension = ".zip";

        /// <summary>
        /// Case-insensitive, so ".ZIP" matches. "pack.zip.bak" does not match, because only the
        /// final extension is compared.
        /// </summary>
        public static bool HasZipExtension(string file_path)
        {
            string true_extension = Path.GetExtension(file_path);
            return (string.Compare(true_extension, ZipExtension, StringComparison.OrdinalIgnoreCase) == 0);
        }

        /// <summary>
        /// Progress callback passed to SimpleUnzip; progress is ignored.
        /// </summary>
        public static void UnzipProgress(string filenameJustUnzipped, int indexJustUnzipped, int numTotal)
        {
        }

        /// <summary>
        /// A path without a .zip extension is left untouched, and nothing is extracted.
        /// </summary>
        public static void UnzipFile(string full_iso_path, string full_iso_target_folder)
        {
            if (HasZipExtension(full_iso_path))
            {
                string target_folder = full_iso_target_folder;
                SimpleUnzip.Unzip(IsoStorageHelpers.IsoStore, full_iso_path, target_folder, UnzipProgress);
            }
        }

        public static string GetCompletionMarkerFilename(string base_filename)
        {
            return base_filename + ".CompletionMarkerFile";
        }

        /// <summary>
        /// Trace
        /// </summary>
        public static bool TracingEnabled = true;
        
        #endregion
    }
}

/*
 * Downloads one file from the first entry of its Uri list into isolated storage, then optionally
 * verifies it and unzips it, all on a single background task. StartDownload creates the
 * cancellation source and launches Run; Abort cancels that source and marks the item Aborted,
 * which Run's catch block checks so that an abort raises no error event. Run moves CurrentState
 * through Downloading, Verifying, Unzipping and Completed, raising the matching event at each
 * step. A completed item is marked by an empty marker file written last, so a file that lacks the
 * marker was never fully finished.
 */
namespace DLCFramework
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.IsolatedStorage;
    using System.Net.Http;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// One file to download into isolated storage (from the first Uri of its list), then verify and unzip.
    /// Work runs on a background task; the events are raised from it (FileDownloadManager moves them to the game thread).
    /// </summary>
    public class FileDownloadWorkItem
    {
        /// <summary>
        /// The two NotStarted states differ only in the requires_user_permission flag given to the
        /// constructor; Completed, Errored and Aborted are final for a run.
        /// </summary>
        public enum State
        {
            NotStartedWithUserPermission,
            NotStartedMayRequireUserPermission,
            Downloading,
            Verifying,
            Unzipping,
            Completed,
            Errored,
            Aborted,
        }

        public event Action DownloadCompleted;
        public event Action ProgressUpdated;
        public event Action VerifyStarted;
        public event Action UnzipStarted;
        public event Action<Exception> DownloadErrored;

        public State CurrentState { get; set; }

        public List<Uri> UriList { get; private set; }
        public object ClientData { get; private set; }
        public string TargetIsoFolder { get; private set; }
        public string TargetIsoFilename { get; private set; }
        public string TargetIsoFullPath { get; private set; }
        public string TargetIsoUnzipFolder { get; private set; }
        public bool DoDLCVerification { get; private set; }
        public bool TreatAsZipFile { get; private set; }

        private static readonly HttpClient httpClient = new HttpClient();
        private CancellationTokenSource cancellation;

        public FileDownloadWorkItem(List<Uri> uri_list, object client_data, string target_iso_folder, string target_iso_filename,
            bool do_DLC_verification, bool treat_as_zip_file, bool requires_user_permission, string target_iso_unzip_folder)
        {
            UriList = uri_list;
            ClientData = client_data;
            TargetIsoFolder = target_iso_folder;
            TargetIsoFilename = target_iso_filename;
            TargetIsoFullPath = Path.Combine(target_iso_folder, target_iso_filename);
            TargetIsoUnzipFolder = target_iso_unzip_folder;
            DoDLCVerification = do_DLC_verification;
            TreatAsZipFile = treat_as_zip_file;
            // The item starts in one of the two not-started states, so IsInActiveDownloadState is
            // false until StartDownload is called.
            CurrentState = requires_user_permission ? State.NotStartedMayRequireUserPermission : State.NotStartedWithUserPermission;
        }

        /// <summary>
        /// True only while Run may still be working; not-started and final states all give false.
        /// </summary>
        public bool IsInActiveDownloadState()
        {
            return CurrentState == State.Downloading || CurrentState == State.Verifying || CurrentState == State.Unzipping;
        }

        public void StartDownload()
        {
            // The state is set before the task is queued, so callers see the item as active at
            // once.
            CurrentState = State.Downloading;
            cancellation = new CancellationTokenSource();
            CancellationToken token = cancellation.Token;
            // The token is captured here, so Abort cancels exactly this run's source.
            Task.Run(() => Run(token));
        }

        public void Abort()
        {
            // Before StartDownload there is no source, and Abort only changes the state.
            if (cancellation != null)
            {
                cancellation.Cancel();
            }
            CurrentState = State.Aborted;
        }

        private async Task Run(CancellationToken token)
        {
            try
            {
                // Only the first Uri is used; an empty list throws here, and the catch turns that
                // into Errored.
                Uri uri = UriList[0];
                IsoStorageHelpers.EnsureDirectoryExists(TargetIsoFolder);

                // ResponseHeadersRead returns once the headers arrive, so the body is streamed in
                // chunks rather than buffered whole in memory.
                using (HttpResponseMessage response = await httpClient.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead, token))
                {
                    // A non-success status throws and ends in Errored, before any target file is
                    // opened.
                    response.EnsureSuccessStatusCode();
                    using (Stream source = await response.Content.ReadAsStreamAsync(token))
                    using (IsolatedStorageFileStream target = IsoStorageHelpers.IsoStore.OpenFile(TargetIsoFullPath, FileMode.Create, FileAccess.Write))
                    {
                        // ProgressUpdated fires once per chunk of up to 64 KB and carries no byte
                        // counts.
                        byte[] buffer = new byte[64 * 1024];
                        int read;
                        while ((read = await source.ReadAsync(buffer, 0, buffer.Length, token)) > 0)
                        {
                            target.Write(buffer, 0, read);
                            if (ProgressUpdated != null)
                            {
                                ProgressUpdated();
                            }
                        }
                    }
                }

                if (DoDLCVerification)
                {
                    CurrentState = State.Verifying;
                    if (VerifyStarted != null)
                    {
                        VerifyStarted();
                    }
                    if (!Verify(uri))
                    {
                        // The failed file is deleted before the throw, so no unverified data stays
                        // at the target path.
                        IsoStorageHelpers.SafeDeleteFile(TargetIsoFullPath);
                        throw new InvalidDataException("DLC verification failed: " + uri);
                    }
                }

                if (TreatAsZipFile)
                {
                    CurrentState = State.Unzipping;
                    if (UnzipStarted != null)
                    {
                        UnzipStarted();
                    }
                    IsoStorageHelpers.EnsureDirectoryExists(TargetIsoUnzipFolder);
                    FileDownloadManager.UnzipFile(TargetIsoFullPath, TargetIsoUnzipFolder);
                }

                // Cancellation is otherwise seen only inside the awaited reads, so this check
                // keeps an aborted item from ever getting its marker.
                token.ThrowIfCancellationRequested();

                // The marker says the file is complete (FileDownloadManager and DLCManager look for it).
                using (IsoStorageHelpers.IsoStore.OpenFile(FileDownloadManager.GetCompletionMarkerFilename(TargetIsoFullPath), FileMode.Create, FileAccess.Write))
                {
                }

                CurrentState = State.Completed;
                if (DownloadCompleted != null)
                {
                    DownloadCompleted();
                }
            }
            catch (Exception e)
            {
                // Abort sets Aborted, so the cancellation exception it causes ends the run quietly
                // with no DownloadErrored.
                if (CurrentState == State.Aborted)
                {
                    return;
                }
                CurrentState = State.Errored;
                if (DownloadErrored != null)
                {
                    DownloadErrored(e);
                }
            }
        }

        /// <summary>
        /// The debug flag fails exactly one verification and is then cleared; with no custom
        /// function set, every file passes; otherwise the function gets the Uri and a read stream
        /// that is closed after it returns.
        /// </summary>
        private bool Verify(Uri uri)
        {
            FileDownloadManager manager = FileDownloadManager.Instance;
            if (manager != null && manager.DbgFailNextDownloadVerification)
            {
                manager.DbgFailNextDownloadVerification = false;
                return false;
            }
            if (FileDownloadManager.CustomFileVerifyFunc == null)
            {
                return true;
            }
            using (IsolatedStorageFileStream stream = IsoStorageHelpers.IsoStore.OpenFile(TargetIsoFullPath, FileMode.Open, FileAccess.Read))
            {
                return FileDownloadManager.CustomFileVerifyFunc(uri, stream);
            }
        }
    }
}

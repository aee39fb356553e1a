/*
 * Persists per-component state to isolated storage across two phone lifecycle paths: tombstoning,
 * where the app is deactivated and later reactivated, and a full close followed by a fresh launch.
 * Components register a named callback for either path, and each callback both writes its state
 * (flag true) and reads it back (flag false) through a stream over a file named after the
 * component. On Deactivated each tombstone callback writes its file and may ask its exit callback
 * to write too; on Closing each exit callback writes and tombstone files are removed. Restoring
 * happens at registration time, chosen by WasLaunchedFromTombstoned, so OverrideLaunchState must
 * be called before registering.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Net.NetworkInformation;

namespace DLCFramework
{
    public class DLCStatesManager
    {
        /// <summary>
        /// Set by the constructor, so it points at the most recently constructed manager;
        /// Initialize relies on this instead of returning the object.
        /// </summary>
        public static DLCStatesManager Instance { get; private set; }

        public DLCStatesManager(bool rehydrated_from_MOW)
        {
            Instance = this;

            this.rehydrateFromMOW = rehydrated_from_MOW;
            this.useOverriddenState = false;
            this.tombstoneHandlerStack = new Dictionary<string, TombstoneHandlerDelegate>(capacity: 3);
            this.gameExitLaunchHandlerStack = new Dictionary<string, ExitLaunchHandlerDelegate>(capacity: 3);

            // Deactivate handling. fastLaunchEnabled case: Game thumbnail fades, then Bing search splash screen shows, then the game's splash screen shows, then the loading screen which shows the game thumbnail again shows.  This first deactivated event happens right before the Bing search splash screen which is why the game thumbnail fades.
            PhoneApplicationService.Current.Deactivated += (o, e) => 
            {
                // Made before any file is opened inside it, since OpenFile needs the directory to
                // exist.
                IsoStorageHelpers.IsoStore.CreateDirectory(TombstoneDataDirectory);

                // Update the tombstone data
                foreach (KeyValuePair<string, TombstoneHandlerDelegate> pair in this.tombstoneHandlerStack)
                {
                    string component_filename = GetTombstoneFileName(pair.Key);
                    // FileMode.Create truncates any earlier file, so each deactivation leaves only
                    // the latest state.
                    using (IsolatedStorageFileStream isfs = IsoStorageHelpers.IsoStore.OpenFile(component_filename, FileMode.Create, FileAccess.Write))
                    {
                        bool should_store_off_data_for_exit_handler = false;
                        // The handler writes its state and sets the out flag when its exit data
                        // should also be saved now, so a later fresh launch has exit data even
                        // without a Closing event.
                        pair.Value(isfs, true, out should_store_off_data_for_exit_handler);

                        IsoStorageHelpers.IsoStore.CreateDirectory(StatesToPreserveAfterExitDirectory);
                        // The request is ignored unless an exit handler is registered under the
                        // same component name.
                        if (should_store_off_data_for_exit_handler && this.gameExitLaunchHandlerStack.ContainsKey(pair.Key))
                        {
                            using (IsolatedStorageFileStream isfs_exit_data = IsoStorageHelpers.IsoStore.OpenFile(GetExitLaunchFileName(pair.Key), FileMode.Create, FileAccess.Write))
                            {
                                this.gameExitLaunchHandlerStack[pair.Key](isfs_exit_data, is_being_exited: true);
                            }
                        }
                    }
                }
            };

            // Save state to disk for the exit launch handler
            PhoneApplicationService.Current.Closing += (o, e) =>
            {
                IsoStorageHelpers.IsoStore.CreateDirectory(StatesToPreserveAfterExitDirectory);

                foreach (KeyValuePair<string, ExitLaunchHandlerDelegate> pair in this.gameExitLaunchHandlerStack)
                {
                    string file_name = GetExitLaunchFileName(pair.Key);
                    using (IsolatedStorageFileStream isfs = IsoStorageHelpers.IsoStore.OpenFile(file_name, FileMode.Create, FileAccess.Write))
                    {
                        pair.Value(isfs, true);
                    }
                }

                // Tombstone files are only read on reactivation, which does not follow a close, so
                // they are removed here.
                this.CleanupTombstoneData();
            };
        }
        
        private void NotifyActivating(KeyValuePair<string, TombstoneHandlerDelegate> pair)
        {
            // Retrieve the tombstone data that we previously recorded
            string component_filename = GetTombstoneFileName(pair.Key);
            // A missing or empty file means nothing was saved, so the handler is not called; the
            // file is deleted either way so old state is not replayed on a later activation.
            if (IsoStorageHelpers.IsoStore.FileExists(component_filename))
            {
                using (IsolatedStorageFileStream isfs = IsoStorageHelpers.IsoStore.OpenFile(component_filename, FileMode.Open, FileAccess.Read))
                {
                    bool discard;
                    if (isfs.Length > 0)
                    {
                        pair.Value(isfs, false, out discard);
                    }
                }
            }

            IsoStorageHelpers.SafeDeleteFile(component_filename);
        }

        public bool WasLaunchedFromTombstoned
        {
            get
            {
                // Example: rehydrated flag false and StartupMode.Activate gives true; once
                // OverrideLaunchState has run the result is false regardless, which makes
                // registration read exit data instead of tombstone data.
                return (!this.useOverriddenState && (this.rehydrateFromMOW || (PhoneApplicationService.Current.StartupMode == StartupMode.Activate)));
            }
        }

        public void OverrideLaunchState()
        {
            this.useOverriddenState = true;
        }

        public delegate void ExitLaunchHandlerDelegate(Stream stream, bool is_being_exited);
        public delegate void TombstoneHandlerDelegate(Stream stream, bool is_being_tombstoned, out bool call_exit_handler);

        public void RegisterForTombstoning(string component_name, TombstoneHandlerDelegate callback)
        {
            KeyValuePair<string, TombstoneHandlerDelegate> pair = new KeyValuePair<string, TombstoneHandlerDelegate>(component_name, callback);
            // Dictionary.Add throws ArgumentException if the name is already registered.
            this.tombstoneHandlerStack.Add(component_name, callback);

            // Restores immediately, so the component must be ready to read its state when it
            // registers.
            if (this.WasLaunchedFromTombstoned)
            {
                this.NotifyActivating(pair);
            }
        }
        
        public void RegisterForExitingLaunching(string component_name, ExitLaunchHandlerDelegate callback)
        {
            this.gameExitLaunchHandlerStack.Add(component_name, callback);

            // Exit data is read only on a fresh launch; after tombstoning the file is left in
            // place.
            if (!this.WasLaunchedFromTombstoned)
            {
                string exit_launch_filename = GetExitLaunchFileName(component_name);
                if (IsoStorageHelpers.IsoStore.FileExists(exit_launch_filename))
                {
                    using (IsolatedStorageFileStream isfs = IsoStorageHelpers.IsoStore.OpenFile(exit_launch_filename, FileMode.Open, FileAccess.Read))
                    {
                        if (isfs.Length > 0)
                        {
                            callback(isfs, is_being_exited: false);
                        }
                    }

                    // Deleted even when empty, so saved exit data is consumed once.
                    IsoStorageHelpers.IsoStore.DeleteFile(exit_launch_filename);
                }
            }
        }

        public void UnregisterForTombstoning(string component_name)
        {
            // Unknown names are ignored; saved files and any exit handler of the same name are
            // left as they are.
            this.tombstoneHandlerStack.Remove(component_name);
        }

        private static string GetTombstoneFileName(string component_name)
        {
            // For example, component "Player" maps to a file named Player inside the tombstone
            // directory.
            return Path.Combine(TombstoneDataDirectory, component_name);
        }

        private static string GetExitLaunchFileName(string component_name)
        {
            return Path.Combine(StatesToPreserveAfterExitDirectory, component_name);
        }

        /// <summary>
        /// Best effort: any exception, for example when no tombstone directory exists, is caught
        /// and ignored.
        /// </summary>
        private void CleanupTombstoneData()
        {
            // Clear out the data saved off relating to tombstone data
            try
            {
                // GetFileNames returns bare names, so each is joined with the directory again; the
                // directory must be emptied before DeleteDirectory can remove it.
                foreach (string tombstone_data_file in IsoStorageHelpers.IsoStore.GetFileNames(Path.Combine(TombstoneDataDirectory, "*.*")))
                {
                    IsoStorageHelpers.IsoStore.DeleteFile(Path.Combine(TombstoneDataDirectory, tombstone_data_file));
                }

                IsoStorageHelpers.IsoStore.DeleteDirectory(TombstoneDataDirectory);
            }
            catch { }
        }
        
        public static void Initialize(bool rehydrated_from_MOW)
        {
            // The new object stores itself in Instance and hooks the lifecycle events from its
            // constructor, so the result need not be kept.
            new DLCStatesManager(rehydrated_from_MOW);
        }

        private Dictionary<string, TombstoneHandlerDelegate> tombstoneHandlerStack;
        private Dictionary<string, ExitLaunchHandlerDelegate> gameExitLaunchHandlerStack;
        private bool rehydrateFromMOW, useOverriddenState;
        /// <summary>
        /// Subdirectories of the isolated store root; component names become file names within
        /// them.
        /// </summary>
        private const string TombstoneDataDirectory = "$_TombstoneData_$";
        private const string StatesToPreserveAfterExitDirectory = "$_StatesAfterExitData_$";
    }
}

using System;
using System.Diagnostics;
using System.IO.IsolatedStorage;
using System.Threading;
using Microsoft.Phone.Marketplace;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using System.Xml.Serialization;

namespace DLCFramework
{
    /// <summary>
    /// Holds globally available data.
    /// </summary>
    public static class DLC
    {
        /// <summary>
        /// Wipes all useful DLC state.  For QA.
        /// </summary>
        /// <param name="force">If false, will not do this if the DLC system is still handling any queries.</param>
        [Conditional("PROFILE")]
        [Conditional("DEBUG")]
        public static void DbgResetAllDLCState(bool force = false)
        {
            // Compiled in when either PROFILE or DEBUG is defined. Without force, the folder is
            // deleted only while no marketplace request is outstanding and no download is listed
            // as active, because completed requests and downloads write their caches and packages
            // under this folder.
            if (force || (!DLCManager.Instance.HasRequestsInFlight && FileDownloadManager.Instance.DbgActiveDownloads.Count == 0))
                IsoStorageHelpers.RecursiveDeleteFolder(DLCManager.DlcIsoStoreFolder);
        }

        /// <summary>
        /// Helpful debugging stuff.
        /// </summary>
        public static bool TracingEnabled;

        /// <summary>
        /// Debugging output.
        /// </summary>
        [Conditional("DEBUG")]
        public static void DbgOutput(string msg)
        {
            // Calls are removed outside DEBUG builds, and so is evaluation of the argument at the
            // call site; at run time, output also needs TracingEnabled.
            if (TracingEnabled)
                Debug.WriteLine(string.Format("DLC: TID {0:00} @{1}: {2}", Thread.CurrentThread.ManagedThreadId, Utility.DbgDateTimeToPreciseTimeString(DateTime.Now), msg));
        }
    }
}

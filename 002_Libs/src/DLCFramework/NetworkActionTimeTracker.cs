namespace DLCFramework
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Keeps, per kind of network query (keyed by the object it refreshes), when it was last sent and when it last
    /// succeeded, so that queries are repeated only after a while, and failed ones are retried with a growing delay.
    /// </summary>
    public class NetworkActionTimeTracker
    {
        /// <summary>
        /// How long a successful answer stays fresh.
        /// </summary>
        public static TimeSpan RefreshInterval = TimeSpan.FromMinutes(15);

        /// <summary>
        /// The first retry delay after a query got no successful answer; it doubles with each failure.
        /// </summary>
        public static TimeSpan FirstRetryDelay = TimeSpan.FromSeconds(10);

        /// <summary>
        /// The longest retry delay.
        /// </summary>
        public static TimeSpan MaxRetryDelay = TimeSpan.FromMinutes(10);

        public class Entry
        {
            public DateTime? LastOutgoingQueryAttempt;
            public DateTime? LastIncomingSuccessfulResponse;
            public int AttemptsWithoutResponse;
        }

        /// <summary>
        /// Keys are compared by reference, so two equal but distinct objects are tracked
        /// separately.
        /// </summary>
        private Dictionary<object, Entry> entries = new Dictionary<object, Entry>(ReferenceEqualityComparer.Instance);

        /// <summary>
        /// The times kept for a key (all null if nothing was recorded).
        /// </summary>
        public Entry this[object key]
        {
            // An unknown or null key gets a fresh Entry that is not stored, so changes to it are
            // lost.
            get
            {
                Entry entry;
                if (key != null && entries.TryGetValue(key, out entry))
                {
                    return entry;
                }
                return new Entry();
            }
        }

        /// <summary>
        /// A key never queried is ready. After failures, the wait from the last attempt is 10 s, 20
        /// s, 40 s and so on, capped at 600 s from the 7th attempt (10 * 2^6 = 640). Otherwise the
        /// key is ready when it has no success or its last success is older than RefreshInterval.
        /// </summary>
        public bool IsReadyForNextAction(object key)
        {
            Entry entry = this[key];
            DateTime now = DateTime.Now;
            if (entry.LastOutgoingQueryAttempt == null)
            {
                return true;
            }
            if (entry.AttemptsWithoutResponse > 0)
            {
                double seconds = FirstRetryDelay.TotalSeconds * Math.Pow(2, entry.AttemptsWithoutResponse - 1);
                TimeSpan delay = TimeSpan.FromSeconds(Math.Min(seconds, MaxRetryDelay.TotalSeconds));
                return now - entry.LastOutgoingQueryAttempt.Value >= delay;
            }
            return entry.LastIncomingSuccessfulResponse == null || now - entry.LastIncomingSuccessfulResponse.Value >= RefreshInterval;
        }

        public void RecordOutgoingQueryAttempt(object key)
        {
            Entry entry = GetOrAdd(key);
            entry.LastOutgoingQueryAttempt = DateTime.Now;
            // Every send counts as a failure until a success resets the count. A reply still
            // pending after 10 s therefore allows a resend.
            entry.AttemptsWithoutResponse++;
        }

        public void RecordIncomingSuccessfulResponse(object key)
        {
            Entry entry = GetOrAdd(key);
            entry.LastIncomingSuccessfulResponse = DateTime.Now;
            entry.AttemptsWithoutResponse = 0;
        }

        public void Remove(object key)
        {
            if (key != null)
            {
                entries.Remove(key);
            }
        }

        /// <summary>
        /// A null key throws here, as Dictionary does not accept null keys.
        /// </summary>
        private Entry GetOrAdd(object key)
        {
            Entry entry;
            if (!entries.TryGetValue(key, out entry))
            {
                entry = new Entry();
                entries[key] = entry;
            }
            return entry;
        }
    }
}

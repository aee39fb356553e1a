/*
 * Keeps purchase receipts keyed by Guid and round-trips them through Utility.DictionarySerializer:
 * the public constructor starts empty, and Deserialize passes the dictionary it reads to a private
 * constructor that uses it by reference. It can also report the latest purchase date among the
 * stored receipts.
 */
namespace DLCFramework
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using Microsoft.Phone.Marketplace;
    using Microsoft.Phone.Shell;

    public class PurchaseHistoryManager
    {
        public Dictionary<Guid, SerializablePurchaseReceipt> PurchaseHistory;

        public PurchaseHistoryManager()
        {
            this.PurchaseHistory = new Dictionary<Guid, SerializablePurchaseReceipt>();
        }

        private PurchaseHistoryManager(Dictionary<Guid, SerializablePurchaseReceipt> purchase_history)
        {
            this.PurchaseHistory = purchase_history;
        }
        
        /// <summary>
        /// A linear scan that keeps the largest PurchaseDate. It returns null for an empty history,
        /// and because the comparison is strict a tie keeps the first receipt found. Example:
        /// receipts at t1 &lt; t2 yield t2.
        /// </summary>
        public DateTime? FindMostRecentPurchaseTime()
        {
            DateTime? most_recent_purchase_time = null;
            foreach (SerializablePurchaseReceipt purchase_receipt in this.PurchaseHistory.Values)
            {
                if (!most_recent_purchase_time.HasValue || (most_recent_purchase_time.Value < purchase_receipt.PurchaseDate))
                {
                    most_recent_purchase_time = purchase_receipt.PurchaseDate;
                }
            }
            return most_recent_purchase_time;
        }

        public void Serialize(Stream stream)
        {
            Utility.DictionarySerializer<Guid, SerializablePurchaseReceipt>.Serialize(this.PurchaseHistory, stream);
        }

        public static PurchaseHistoryManager Deserialize(Stream stream)
        {
            Dictionary<Guid, SerializablePurchaseReceipt> purchase_history = Utility.DictionarySerializer<Guid, SerializablePurchaseReceipt>.Deserialize(stream);
            return new PurchaseHistoryManager(purchase_history);
        }
    }
}

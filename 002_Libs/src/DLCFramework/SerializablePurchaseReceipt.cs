/*
 * Flattens a Marketplace PurchaseReceipt into public fields: the asset balance as a
 * SerializableAsset, the download URLs as absolute-URI strings, the offer id and name, the
 * purchase date and the transaction id. PurchaseHistoryManager stores these keyed by Guid and
 * scans PurchaseDate to find the latest purchase.
 */
#region Using Clauses
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Phone.Marketplace;
#endregion

namespace DLCFramework
{
    public class SerializablePurchaseReceipt
    {
        #region Constructors

        public SerializablePurchaseReceipt()
        {
        }

        public SerializablePurchaseReceipt(PurchaseReceipt purchase_receipt)
        {
            // A missing asset balance stays null instead of becoming an empty SerializableAsset.
            this.AssetBalance = (purchase_receipt.AssetBalance != null) ? new SerializableAsset(purchase_receipt.AssetBalance) : null;
            this.DownloadUrls_AsStrings = purchase_receipt.DownloadUrls.Select(uri => uri.AbsoluteUri).ToList();
            this.OfferId = purchase_receipt.OfferId;
            this.OfferName = purchase_receipt.OfferName;
            this.PurchaseDate = purchase_receipt.PurchaseDate;
            this.TransactionId = purchase_receipt.TransactionId;
        }

        #endregion

        #region Public functions

        public List<Uri> GetDownloadUrls_AsListOfUris()
        {
            // Builds fresh Uri objects from the stored strings on every call, so changing the
            // returned list does not alter the receipt.
            return DownloadUrls_AsStrings.Select(uriString => new Uri(uriString)).ToList();
        }
        
        public override string ToString()
        {
            return Utility.ToStringHelper(this);
        }

        #endregion

        #region Public data

        public SerializableAsset AssetBalance;
        public List<string> DownloadUrls_AsStrings;
        public Guid OfferId;
        public string OfferName;
        public DateTime PurchaseDate;
        public Guid TransactionId;
        
        #endregion
    }
}

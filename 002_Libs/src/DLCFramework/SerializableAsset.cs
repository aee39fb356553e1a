/*
 * Copies a Marketplace Asset's id, quantity and download URLs into plain public fields, storing
 * each URL as its absolute-URI string, and turns those strings back into Uri objects on request;
 * the parameterless constructor leaves every field at its default.
 */
#region Using Clauses
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Phone.Marketplace;
#endregion

namespace DLCFramework
{
    public class SerializableAsset
    {
        #region Constructors

        public SerializableAsset()
        {
        }

        public SerializableAsset(Asset asset)
        {
            this.AssetId = asset.AssetId;
            this.Quantity = asset.Quantity;
            // A null URL collection stays null rather than becoming an empty list.
            this.DownloadUrls_AsStrings = (asset.DownloadUrls != null) ? asset.DownloadUrls.Select(uri => uri.AbsoluteUri).ToList() : null;
        }
        #endregion

        #region Public functions

        public List<Uri> GetDownloadUrls_AsListOfUris()
        {
            // Each string is parsed with new Uri, so it must be an absolute URI, as the
            // constructor stores it; a new list is built on every call.
            return DownloadUrls_AsStrings.Select(uriString => new Uri(uriString)).ToList();
        }

        public override string ToString()
        {
            return Utility.ToStringHelper(this);
        }

        #endregion

        #region Public data

        public int AssetId;
        public int Quantity;
        public List<string> DownloadUrls_AsStrings;

        #endregion
    }
}

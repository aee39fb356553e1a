/*
 * Holds a map from integer keys to integer balances and round-trips it through a stream with
 * Utility.DictionarySerializer; the public constructor starts empty, while Deserialize hands the
 * dictionary it reads back to a private constructor.
 */
namespace DLCFramework
{
    using System.Collections.Generic;
    using System.IO;
    using Microsoft.Phone.Marketplace;
    using Microsoft.Phone.Shell;

    public class AssetBalancesManager
    {
        public Dictionary<int, int> AssetBalances;

        public AssetBalancesManager()
        {
            this.AssetBalances = new Dictionary<int, int>();
        }

        /// <summary>
        /// Keeps the passed dictionary by reference rather than copying it; within this class only
        /// Deserialize calls it.
        /// </summary>
        private AssetBalancesManager(Dictionary<int, int> asset_balances)
        {
            this.AssetBalances = asset_balances;
        }

        public void Serialize(Stream stream)
        {
            Utility.DictionarySerializer<int, int>.Serialize(this.AssetBalances, stream);
        }

        public static AssetBalancesManager Deserialize(Stream stream)
        {
            Dictionary<int, int> asset_balances = Utility.DictionarySerializer<int, int>.Deserialize(stream);
            return new AssetBalancesManager(asset_balances);
        }
    }
}

// Stands in for Microsoft.Phone.Marketplace (the Xbox LIVE marketplace used by the DLC framework): a marketplace with no offers, no purchase history and no assets, where every purchase is cancelled and every consume fails.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Microsoft.Xna.Framework;

namespace Microsoft.Phone.Marketplace
{
	public enum OrderingOption
	{
		OfferId
	}

	public enum OrderingDirection
	{
		Ascending
	}

	public enum MediaType
	{
		None
	}

	public class BrowserNavigationException : Exception
	{
	}

	public class Asset
	{
		public Asset(int assetId, int quantity)
		{
			AssetId = assetId;
			Quantity = quantity;
			DownloadUrls = new List<Uri>();
		}

		public int AssetId { get; private set; }
		public int Quantity { get; private set; }
		public List<Uri> DownloadUrls { get; private set; }
	}

	public class Offer
	{
		public Guid OfferId { get; private set; }
		public Asset Asset { get; private set; }
	}

	public class PurchaseReceipt
	{
		public Guid OfferId { get; private set; }
		public string OfferName { get; private set; }
		public DateTime PurchaseDate { get; private set; }
		public Guid TransactionId { get; private set; }
		public List<Uri> DownloadUrls { get; private set; }
		public Asset AssetBalance { get; private set; }
	}

	public class EnumerateOffersCompletedEventArgs : AsyncCompletedEventArgs
	{
		public EnumerateOffersCompletedEventArgs(List<Offer> offers, Exception error, bool cancelled, object userState)
			: base(error, cancelled, userState)
		{
			Offers = offers;
		}

		public List<Offer> Offers { get; private set; }
	}

	public class EnumeratePurchaseHistoryCompletedEventArgs : AsyncCompletedEventArgs
	{
		public EnumeratePurchaseHistoryCompletedEventArgs(List<PurchaseReceipt> purchases, Exception error, bool cancelled, object userState)
			: base(error, cancelled, userState)
		{
			Purchases = purchases;
		}

		public List<PurchaseReceipt> Purchases { get; private set; }
	}

	public class ShowPurchaseCompletedEventArgs : AsyncCompletedEventArgs
	{
		public ShowPurchaseCompletedEventArgs(PurchaseReceipt receipt, Exception error, bool cancelled, object userState)
			: base(error, cancelled, userState)
		{
			PurchaseReceipt = receipt;
		}

		public PurchaseReceipt PurchaseReceipt { get; private set; }
	}

	public class EnumerateAssetsCompletedEventArgs : AsyncCompletedEventArgs
	{
		public EnumerateAssetsCompletedEventArgs(List<Asset> assets, Exception error, bool cancelled, object userState)
			: base(error, cancelled, userState)
		{
			Assets = assets;
		}

		public List<Asset> Assets { get; private set; }
	}

	// Lists the title's offers: there are none. Completes at once.
	public class OfferEnumerationRequest
	{
		public event EventHandler<EnumerateOffersCompletedEventArgs> EnumerateOffersCompleted;

		public void EnumerateOffersAsync(int titleId, int maxOffers, int offersPerPage, string category, OrderingOption ordering, OrderingDirection direction, object userState)
		{
			if (EnumerateOffersCompleted != null)
			{
				EnumerateOffersCompleted(this, new EnumerateOffersCompletedEventArgs(new List<Offer>(), null, false, userState));
			}
		}
	}

	// Lists the gamer's purchases: there are none. Completes at once.
	public class PurchaseHistoryRequest
	{
		public event EventHandler<EnumeratePurchaseHistoryCompletedEventArgs> EnumeratePurchaseHistoryCompleted;

		public void EnumeratePurchaseHistoryAsync(int titleId, int maxReceipts, int receiptsPerPage, string category, MediaType mediaType, DateTime? since, object userState)
		{
			if (EnumeratePurchaseHistoryCompleted != null)
			{
				EnumeratePurchaseHistoryCompleted(this, new EnumeratePurchaseHistoryCompletedEventArgs(new List<PurchaseReceipt>(), null, false, userState));
			}
		}
	}

	// Shows the purchase UI: the purchase is cancelled. The result arrives on the game's next update
	// (the caller records its pending purchase after ShowPurchaseAsync returns), or at once without a game.
	public class PurchaseRequest
	{
		public event EventHandler<ShowPurchaseCompletedEventArgs> ShowPurchaseCompleted;

		public void ShowPurchaseAsync(int titleId, Offer offer, Game game, out Guid transactionId)
		{
			transactionId = Guid.NewGuid();
			if (game == null)
			{
				RaiseCancelled();
			}
			else
			{
				game.Components.Add(new OneShotComponent(game, RaiseCancelled));
			}
		}

		void RaiseCancelled()
		{
			if (ShowPurchaseCompleted != null)
			{
				ShowPurchaseCompleted(this, new ShowPurchaseCompletedEventArgs(null, null, true, null));
			}
		}
	}

	// Consumes assets: there are none to consume, so it fails. Completes at once.
	public class ConsumeAssetRequest
	{
		public event EventHandler<AsyncCompletedEventArgs> ConsumeCompleted;

		public void ConsumeAsync(int titleId, Guid transactionId, List<Asset> assets, object userState)
		{
			if (ConsumeCompleted != null)
			{
				ConsumeCompleted(this, new AsyncCompletedEventArgs(new InvalidOperationException("No assets to consume."), false, userState));
			}
		}
	}

	// Lists the gamer's asset balances: there are none. Completes at once.
	public class AssetRequest
	{
		public event EventHandler<EnumerateAssetsCompletedEventArgs> EnumerateAssetsCompleted;

		public void EnumerateAssetsAsync(int titleId)
		{
			if (EnumerateAssetsCompleted != null)
			{
				EnumerateAssetsCompleted(this, new EnumerateAssetsCompletedEventArgs(new List<Asset>(), null, false, null));
			}
		}

		public void CancelAsync()
		{
		}
	}

	// Runs an action on the game's next update, then removes itself.
	class OneShotComponent : GameComponent
	{
		Action action;

		public OneShotComponent(Game game, Action action)
			: base(game)
		{
			this.action = action;
		}

		public override void Update(GameTime gameTime)
		{
			Game.Components.Remove(this);
			Action a = action;
			action = null;
			if (a != null)
			{
				a();
			}
		}
	}
}

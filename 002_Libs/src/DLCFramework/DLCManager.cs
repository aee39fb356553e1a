using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using Microsoft.Phone.Marketplace;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using System.Xml.Serialization;

namespace DLCFramework
{
    /// <summary>
    /// DLCManager is the publicly accessible DLC class you should use to determine which DLC the current gamer
    /// has purchased and to get metadata about his purchases.
    /// This object periodically sends out queries to the server for which assets the gamer has and
    /// exposes them as an easy-to-access list of offers.
    /// </summary>
    public abstract class DLCManager : GameComponent
    {
        /// <summary>
        /// The isolated storage folder that holds the DLC caches and packages.
        /// </summary>
        public const string DlcIsoStoreFolder = "DLC";

        /// <summary>Called on the game's main thread when the offers have changed.</summary>
        public event Action OffersChanged;
        
        /// <summary>Called on the game's main thread when the gamer's purchase history list has been updated.</summary>
        public event Action PurchaseHistoryChanged;
        
        /// <summary>Called on the game's main thread when the asset balance list has been updated.</summary>
        public event Action AssetBalancesChanged;
        
        /// <summary>Called on the game's main thread when a network error has occurred. LastError will contain the exception.</summary>
        public event Action LastErrorChanged;

        /// <summary>Called on the game's main thread when the gamer cancels a purchase while on the Marketplace screen.</summary>
        public event Action PurchaseCancelled;

        /// <summary>
        /// The most recent exception reported by a marketplace request.
        /// </summary>
        public Exception LastError;

        private PurchaseHistoryManager purchaseHistoryManager;
        private AssetBalancesManager assetBalancesManager;
        private OfferEnumerationRequest offerEnumerationRequest;
        private PurchaseHistoryRequest purchaseHistoryRequest;
        private PurchaseRequest purchaseRequest;
        private ConsumeAssetRequest consumeAssetRequest;
        private AssetRequest assetRequest;
        private PendingPurchase pendingPurchaseRequest;
        /// <summary>
        /// Both cache files sit inside DlcIsoStoreFolder, so DbgResetAllDLCState's folder delete
        /// removes them too.
        /// </summary>
        private string purchaseHistoryCachePath = Path.Combine(DlcIsoStoreFolder, "PurchaseHistoryCache.xml");
        private string assetBalancesCachePath = Path.Combine(DlcIsoStoreFolder, "AssetBalancesCache.xml");
        /// <summary>
        /// FIFO queue: only index 0 is ever sent, and it is removed only after the server reports
        /// success, so consumes go out strictly in order.
        /// </summary>
        private List<PendingConsume> pendingConsumes = new List<PendingConsume>();
        private NetworkActionTimeTracker networkActionTimeTracker = new NetworkActionTimeTracker();
        /// <summary>
        /// Starts 60 seconds in the past so the 60-second throttle in
        /// ProcessFirstPendingConsumeAsync lets the first consume through. At startup, now - 60s +
        /// 60s is not later than the time of any later call.
        /// </summary>
        private DateTime timeLastSuccessfulPendingConsume = DateTime.Now - TimeSpan.FromSeconds(60);

        /// <summary>
        /// Returns the package filename for a given offer id.
        /// </summary>
        public abstract string GetPackageFileNameForOfferId(Guid offer_id);

        /// <summary>
        /// Returns the directory for a given offer id.
        /// </summary>
        public abstract string GetPackageDirectoryForOfferId(Guid offer_id);

        /// <summary>
        /// The global DLCManager singleton reference.
        /// </summary>
        public static DLCManager Instance { get; private set; }

        /// <summary>
        /// The current Title ID.
        /// </summary>
        public static int TitleId { get; set; }
        
        /// <summary>
        /// The game's call to Update.  Don't call this directly.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // Nothing is queried without a Live-signed-in gamer. The else-if chain starts at most
            // one new request per Update, in priority order: offers, purchase history, asset
            // balances, pending consume, pending purchase.
            if (HaveGamerSignedIntoLive)
            {
                if (offerEnumerationRequest == null && networkActionTimeTracker.IsReadyForNextAction(Offers))
                    EnumerateOffersAsync();

                else if (purchaseHistoryRequest == null && networkActionTimeTracker.IsReadyForNextAction(purchaseHistoryManager))
                    EnumeratePurchaseHistoryAsync();

                else if (assetRequest == null && networkActionTimeTracker.IsReadyForNextAction(assetBalancesManager) && pendingConsumes.Count == 0)
                    EnumerateAssetBalancesAsync();

                else if (pendingConsumes.Count > 0 && consumeAssetRequest == null && networkActionTimeTracker.IsReadyForNextAction(pendingConsumes[0]))
                    ProcessFirstPendingConsumeAsync();

                else if (pendingPurchaseRequest != null && purchaseRequest == null && HaveValidOfferData && HaveRefreshedPurchaseHistoryThisInstance)
                    LaunchPendingPurchaseAsync();
            }
            
            base.Update(gameTime);
        }

        /// <summary>
        /// Constructor called by the game.  This creates the first instance of this object if one does not already exist.
        /// </summary>
        public DLCManager(Game game) : base(game)
        {
            // Instance always points at the most recently constructed manager.
            Instance = this;
        }
        
        /// <summary>
        /// Loads the caches and registers for state callbacks.
        /// </summary>
        public override void Initialize()
        {
            // Both handlers write and read the same pending purchase and consume queue, so the
            // state survives both tombstoning and exit/relaunch.
            DLCStatesManager.Instance.RegisterForTombstoning("DLCManager", OnTombstoning);
            DLCStatesManager.Instance.RegisterForExitingLaunching("DLCManager", OnExitingLaunching);
            
            try
            {
                // Throws if a cache file cannot be read or deserialized.
                LoadOrCreateCaches();
            }
            catch (Exception)
            {
                // Maybe we changed how the cache is serialized, so this could've simply failed trying to restore an out of date format
                IsoStorageHelpers.SafeDeleteFile(purchaseHistoryCachePath);
                // Both caches are deleted even if only one failed to load.
                IsoStorageHelpers.SafeDeleteFile(assetBalancesCachePath);

                // Once the files are gone, this takes the create branches. An exception from this
                // call is not caught.
                LoadOrCreateCaches();
            }
        }
        
        // Manage serializing out any operations that we want to tombstone

        /// <summary>
        /// The state persisted across tombstoning and exiting.
        /// </summary>
        public class PersistedDLCManagerState
        {
            /// <summary>
            /// A tombstoned request to purchase an offer.
            /// </summary>
            public PendingPurchase PendingPurchaseRequest;

            /// <summary>
            /// Any assets we were still consuming when we were tombstoned.
            /// </summary>
            public PendingConsume[] PendingConsumes;
            
            /// <summary>
            /// For the serializer.
            /// </summary>
            public PersistedDLCManagerState()
            {
            }
            
            /// <summary>
            /// Debug helper
            /// </summary>
            public override string ToString()
            {
                return string.Format("PPR {0}, PCs {1}", PendingPurchaseRequest, Utility.ContainerToString(PendingConsumes));
            }
        }

        /// <summary>
        /// An asset consume that is still ongoing.
        /// </summary>
        public class PendingConsume
        {
            /// <summary>
            /// Which asset we're spending.
            /// </summary>
            public SerializableAsset[] AssetsToConsume;
            
            /// <summary>
            /// The transaction we created for the spend.  This MUST stay constant when re-submitting a tombstoned consume
            /// or we'll be charged twice.
            /// </summary>
            public Guid TransactionId;
            
            /// <summary>
            /// For the serializer.
            /// </summary>
            public PendingConsume()
            {
            }

            /// <summary>
            /// For debugging
            /// </summary>
            public override string ToString()
            {
                return this.ToStringHelper();
            }
        }
        
        /// <summary>
        /// Writes the pending purchase and pending consumes to the stream.  Returns what was serialized for debugging's sake.
        /// </summary>
        private PersistedDLCManagerState SerializeStates(Stream stream)
        {
            XmlSerializer xs = new XmlSerializer(typeof(PersistedDLCManagerState));
            PersistedDLCManagerState state = new PersistedDLCManagerState();

            // Non-durable pending purchases (offers with an Asset) are not written, so only
            // durable purchases resume after tombstoning or exit.
            if (pendingPurchaseRequest != null)
            {
                // Only durable pending purchases are persisted.
                if (pendingPurchaseRequest.IsDurable)
                    state.PendingPurchaseRequest = pendingPurchaseRequest;
            }

            // Copies the queue head first, so a restore keeps the order and each entry's
            // TransactionId.
            state.PendingConsumes = pendingConsumes.ToArray();
            
            xs.Serialize(stream, state);
            
            return state;
        }

        /// <summary>
        /// Restores the pending purchase and pending consumes from the stream.  Returns what was deserialized for debugging's sake.
        /// </summary>
        private PersistedDLCManagerState DeserializeStates(Stream stream)
        {
            XmlSerializer xs = new XmlSerializer(typeof(PersistedDLCManagerState));
            PersistedDLCManagerState state = (PersistedDLCManagerState)xs.Deserialize(stream);

            // Restored state replaces the in-memory pending purchase and queue outright; it is not
            // merged.
            pendingPurchaseRequest = state.PendingPurchaseRequest;
            pendingConsumes = state.PendingConsumes.ToList();
            
            return state;
        }

        private void OnTombstoning(Stream stream, bool is_being_tombstoned, out bool call_exit_handler)
        {
            // true writes the state out on deactivation; false reads it back on activation.
            if (is_being_tombstoned)
                SerializeStates(stream);
            else
                DeserializeStates(stream);

            // ALWAYS call the exit handler so any in-flight consumes or purchases are continued
            call_exit_handler = true;
        }

        /// <summary>
        /// Uses the same format as OnTombstoning, so state written by either handler reads back in
        /// either.
        /// </summary>
        private void OnExitingLaunching(Stream stream, bool is_being_exited)
        {
            if (is_being_exited)
                SerializeStates(stream);
            else
                DeserializeStates(stream);
        }
        
        /// <summary>
        /// Launches the purchase process for the pending purchase request.
        /// </summary>
        private bool LaunchPendingPurchaseAsync()
        {
            if (!VerifyWeHaveAGamerSignedIntoLive())
                return false;

            // If the offer is already in the purchase history, or no longer appears in Offers, the
            // pending purchase is discarded below instead of relaunched.
            if (!purchaseHistoryManager.PurchaseHistory.ContainsKey(pendingPurchaseRequest.OfferId))
            {
                Offer offer = FindOfferForOfferId(pendingPurchaseRequest.OfferId);
                if (offer != null)
                    return LaunchPurchaseAsync(offer);
            }
            
            // Clears both the in-flight slot and the pending purchase, so Update stops retrying
            // it.
            CompletePurchaseRequest(true);

            return false;
        }

        /// <summary>
        /// Launches the purchase process for the offer with a given offer id.
        /// </summary>
        public bool LaunchPurchaseAsync(Offer offer)
        {
            if (!VerifyWeHaveAGamerSignedIntoLive())
                return false;

            // An already-owned offer never gets the purchase UI. This returns false, the same
            // result as having no Live gamer.
            SerializablePurchaseReceipt duplicate_receipt = FindPurchaseReceiptForOfferId(offer.OfferId);
            if (duplicate_receipt != null)
                return false;

            // A non-null purchaseRequest counts as in flight for HasRequestsInFlight and stops
            // Update from relaunching the pending purchase.
            purchaseRequest = new PurchaseRequest();

            purchaseRequest.ShowPurchaseCompleted += (o, e) =>
                {
                    // Runs first on every outcome, so DLCUIIsActive drops even if the handling
                    // below throws.
                    ExitDLCUI();
                    // The pending purchase is cleared unless the error is a browser navigation.
                    bool clear_pending_request = true;
                    try
                    {
                        if (e.Cancelled)
                        {
                            HandleCancel();
                        }

                        else if (e.Error != null)
                        {
                            // The offer and transaction stay in pendingPurchaseRequest and are
                            // persisted if durable. Update relaunches the purchase once the offer
                            // data and a purchase history refresh are in.
                            if (e.Error is BrowserNavigationException)
                            {
                                // The purchase will continue once the game is reactivated.
                                clear_pending_request = false;
                            }
                            else
                            {
                                // After other errors the purchase outcome is unknown, and it
                                // affects both lists, so their timing records are dropped.
                                networkActionTimeTracker.Remove(purchaseHistoryManager);
                                networkActionTimeTracker.Remove(assetBalancesManager);

                                HandleError(e.Error);
                            }
                        }
                        else if (FindOfferForOfferId(e.PurchaseReceipt.OfferId) != null)
                        {
                            // Receipts for offers not in Offers are ignored. A receipt with an
                            // AssetBalance is a consumable: the server's quantity overwrites the
                            // local balance and nothing goes into purchase history.
                            if (e.PurchaseReceipt.AssetBalance != null)
                            {
                                // We're already consumed!
                                assetBalancesManager.AssetBalances[e.PurchaseReceipt.AssetBalance.AssetId] = e.PurchaseReceipt.AssetBalance.Quantity;
                                OnAssetBalancesChanged();
                            }
                            else
                                AppendToLocalPurchaseHistory(new[] {e.PurchaseReceipt}, false);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exceptions raised while applying the result are reported, and the
                        // request is still completed below.
                        HandleError(ex);
                    }

                    // Runs on every path; clear_pending_request is false only after a browser
                    // navigation.
                    CompletePurchaseRequest(clear_pending_request);
                };
            
            try
            {
                Guid transaction_id;
                EnterDLCUI();
                purchaseRequest.ShowPurchaseAsync(TitleId, offer, Game, out transaction_id);

                // A relaunched pending purchase keeps its offer and durability but takes the new
                // transaction ID. A fresh purchase is durable when the offer has no Asset.
                if (pendingPurchaseRequest == null)
                {
                    bool isDurable = offer.Asset == null;
                    pendingPurchaseRequest = new PendingPurchase(offer.OfferId, transaction_id, isDurable);
                }
                else
                    pendingPurchaseRequest.TransactionId = transaction_id;
            }
            catch (Exception ex)
            {
                HandleError(ex);
                // A synchronous failure clears any pending purchase too. The method still returns
                // true on this path.
                CompletePurchaseRequest(true);
            }

            // true means a launch was attempted, not that the purchase succeeded.
            return true;
        }

        /// <summary>
        /// Resets the purchaseRequest to null, and optionally clears out any pending purchase request.
        /// </summary>
        private void CompletePurchaseRequest(bool clear_pending_request)
        {
            purchaseRequest = null;
            if (clear_pending_request)
                pendingPurchaseRequest = null;
        }

        /// <summary>
        /// Resets the consumeAssetRequest to null, and optionally removes the first element of pendingConsumes.
        /// </summary>
        private void CompleteConsumeRequest(bool succeeded)
        {
            consumeAssetRequest = null;
            // Only success removes the head. A failed consume stays queued and is resent with the
            // same TransactionId.
            if (succeeded)
                pendingConsumes.RemoveAt(0);
        }

        /// <summary>
        /// Enqueues an offer enumeration on the XBL marketplace.
        /// </summary>
        public bool EnumerateOffersAsync()
        {
            if (!VerifyWeHaveAGamerSignedIntoLive())
                return false;
            
            const int OffersPerPage = 1;
            offerEnumerationRequest = new OfferEnumerationRequest();
            offerEnumerationRequest.EnumerateOffersCompleted += (s, e) =>
            {
                // Cleared before the outcome is handled, so event handlers see no offer request in
                // flight and may start another.
                offerEnumerationRequest = null;
                if (e.Cancelled)
                    HandleCancel();
                else if (e.Error != null)
                    HandleError(e.Error);
                else
                {
                    // Filled in place so the same list object stays the tracker argument and any
                    // reference callers hold stays current.
                    Offers.Clear();
                    Offers.AddRange(e.Offers);
                    // From here HaveValidOfferData is true, even if the server returned zero
                    // offers.
                    networkActionTimeTracker.RecordIncomingSuccessfulResponse(Offers);
                    if (OffersChanged != null)
                    {
                        OffersChanged();
                    }
                }
            };

            networkActionTimeTracker.RecordOutgoingQueryAttempt(Offers);

            offerEnumerationRequest.EnumerateOffersAsync(TitleId, 20, OffersPerPage, null, OrderingOption.OfferId,
                OrderingDirection.Ascending, null);
            return true;
        }

        /// <summary>
        /// Enqueues an purchase history retrieval on the XBL marketplace.
        /// </summary>
        public bool EnumeratePurchaseHistoryAsync()
        {
            if (!VerifyWeHaveAGamerSignedIntoLive())
                return false;
            
            const int ReceiptsPerPage = 1;
            purchaseHistoryRequest = new PurchaseHistoryRequest();

            // Buffer it by a second because there's a bug in XBL where it refuses to report back purchases that happened up until a second before, so
            // we continuously request another purchase that we already have.
            DateTime? most_recent_purchase_time = purchaseHistoryManager.FindMostRecentPurchaseTime();
            // If the newest cached purchase was at 12:00:00, the query starts at 12:00:01. With an
            // empty history there is no start filter, and the full history is requested.
            if (most_recent_purchase_time.HasValue)
                most_recent_purchase_time = most_recent_purchase_time.Value.AddSeconds(1);
            
            purchaseHistoryRequest.EnumeratePurchaseHistoryCompleted += (s, e) =>
            {
                purchaseHistoryRequest = null;
                if (e.Cancelled)
                    HandleCancel();
                else if (e.Error != null)
                    HandleError(e.Error);
                else
                {
                    AppendToLocalPurchaseHistory(e.Purchases, true);
                    networkActionTimeTracker.RecordIncomingSuccessfulResponse(purchaseHistoryManager);
                    // Re-checks every receipt, not only the new ones.
                    EnsureAllItemsInPurchaseHistoryAreDownloaded(true);
                    // Set only on success; this gates LaunchPendingPurchaseAsync in Update.
                    HaveRefreshedPurchaseHistoryThisInstance = true;
                }
            };

            networkActionTimeTracker.RecordOutgoingQueryAttempt(purchaseHistoryManager);

            purchaseHistoryRequest.EnumeratePurchaseHistoryAsync(TitleId, 100, ReceiptsPerPage, null, MediaType.None, most_recent_purchase_time == null ? null : most_recent_purchase_time, null);
            return true;
        }
        
        /// <summary>
        /// Re-triggers downloads of all purchased items that aren't yet downloaded.
        /// </summary>
        public void EnsureAllItemsInPurchaseHistoryAreDownloaded(bool download_requires_user_permission)
        {
            foreach (SerializablePurchaseReceipt receipt in purchaseHistoryManager.PurchaseHistory.Values)
                EnsurePurchaseReceiptHasBeenDownloaded(receipt, download_requires_user_permission);
        }

        /// <summary>
        /// Updates the PurchaseHistoryList for any PurchaseReceipts that are new, presumably from
        /// recent calls to EnumeratePurchaseHistory.
        /// </summary>
        public void AppendToLocalPurchaseHistory(IEnumerable<PurchaseReceipt> new_receipts, bool download_requires_user_permission)
        {
            foreach (PurchaseReceipt receipt in new_receipts)
            {
                // Keyed by OfferId, so a later receipt for the same offer replaces the earlier one
                // instead of adding a duplicate.
                purchaseHistoryManager.PurchaseHistory[receipt.OfferId] = new SerializablePurchaseReceipt(receipt);

                if (receipt.DownloadUrls.Count > 0) // Some content may not have urls for downloading, but is still content
                    EnsurePurchaseReceiptHasBeenDownloaded(purchaseHistoryManager.PurchaseHistory[receipt.OfferId], download_requires_user_permission);
            }

            // Runs even when new_receipts is empty, so every successful enumeration rewrites the
            // cache and raises PurchaseHistoryChanged.
            OnPurchaseHistoryChanged();
        }

        /// <summary>
        /// Starts a background download, if one isn't already in progress, to ensure that all of the content for a given receipt are downloaded.
        /// </summary>
        public void EnsurePurchaseReceiptHasBeenDownloaded(SerializablePurchaseReceipt receipt, bool download_requires_user_permission)
        {
            if (receipt.DownloadUrls_AsStrings.Count > 0) // Some content may not have urls for downloading, but is still content
            {
                // The file name must match the one IsOfferContentDownloaded combines with
                // DlcIsoStoreFolder, or downloaded content is never reported as ready.
                string filename = GetPackageFileNameForOfferId(receipt.OfferId);
                string directory = GetPackageDirectoryForOfferId(receipt.OfferId);
                FileDownloadManager.Instance.EnsureOneOfTheseUrisHasBeenDownloaded(receipt.GetDownloadUrls_AsListOfUris(), receipt.OfferId, DlcIsoStoreFolder, filename, true, FileDownloadManager.HasZipExtension(filename), download_requires_user_permission, directory);
            }
        }

        /// <summary>
        /// Called on the main game thread when the purchase history changes.
        /// </summary>
        private void OnPurchaseHistoryChanged()
        {
            // Saved before the event, so the file already matches the in-memory history when
            // handlers run.
            SavePurchaseHistoryCache();
            
            if (PurchaseHistoryChanged != null)
                PurchaseHistoryChanged();
        }
        
        /// <summary>
        /// Called on the main game thread when the asset balances change.
        /// </summary>
        private void OnAssetBalancesChanged()
        {
            SaveAssetBalancesCache();
            
            if (AssetBalancesChanged != null)
                AssetBalancesChanged();
        }
        
        /// <summary>
        /// Queues an asset to be consumed AND updates our local asset balances to do a negative transaction.
        /// </summary>
        public void QueueAssetConsume(Asset asset)
        {
            PendingConsume pending_consume = new PendingConsume();
            pending_consume.AssetsToConsume = new SerializableAsset[] { new SerializableAsset(asset) };
            // Generated once here. Every resend, including after a restore, uses this same value.
            pending_consume.TransactionId = Guid.NewGuid();

            pendingConsumes.Add(pending_consume);

            // Dictionary indexer: an unknown AssetId throws KeyNotFoundException. With a balance
            // of 5 and a quantity of 2, the local balance becomes 3. With a balance of 1 and a
            // quantity of 2 the result is -1: the local value is left alone and a fresh
            // enumeration is requested. The consume is queued in both cases.
            int? new_balance = assetBalancesManager.AssetBalances[asset.AssetId] - asset.Quantity;
            if (new_balance < 0)
            {
                // Send our query asap
                EnumerateAssetBalancesAsync();
            }
            else
            {
                assetBalancesManager.AssetBalances[asset.AssetId] -= asset.Quantity;
                OnAssetBalancesChanged();
            }
        }

        /// <summary>
        /// Checks if pendingConsumes has anything pending.  If it does, it launches a consume on the first item, but only if consumeAssetRequest is null.
        /// </summary>
        private bool ProcessFirstPendingConsumeAsync()
        {
            // After a success, the next consume waits 60 seconds. A success at 10:00:00 blocks
            // sending until 10:01:00.
            if (timeLastSuccessfulPendingConsume + TimeSpan.FromSeconds(60) > DateTime.Now)
            {
                return false; // Give consume a few seconds to return to avoid potentially endless loops.
            }

            try
            {
                // Returns without creating a request; the head stays queued.
                if (!VerifyWeHaveAGamerSignedIntoLive())
                    return false;
                
                consumeAssetRequest = new ConsumeAssetRequest();
                consumeAssetRequest.ConsumeCompleted += (s, e) =>
                {
                    bool succeeded = false;
                    if (e.Cancelled)
                        HandleCancel();
                    else if (e.Error != null)
                    {
                        HandleError(e.Error);

                        // Don't leave it stale, since we started off with a speculative negative balance.  Allow it to be re-enumerated since we couldn't consume this.
                        EnumerateAssetBalancesAsync();
                    }
                    else
                    {
                        succeeded = true;
                        // The tracker entry for this PendingConsume is dropped because it is about
                        // to leave the queue.
                        networkActionTimeTracker.RecordIncomingSuccessfulResponse(pendingConsumes[0]);
                        networkActionTimeTracker.Remove(pendingConsumes[0]);
                        timeLastSuccessfulPendingConsume = DateTime.Now;
                    }
                    
                    // Removes index 0, which is the entry sent, since only the head is ever sent.
                    CompleteConsumeRequest(succeeded);
                };

                PendingConsume pending_consume = pendingConsumes[0];
                List<Asset> assets_to_consume = new List<Asset>();
                foreach (SerializableAsset asset in pending_consume.AssetsToConsume)
                    assets_to_consume.Add(new Asset(asset.AssetId, asset.Quantity));

                networkActionTimeTracker.RecordOutgoingQueryAttempt(pendingConsumes[0]);
                // Reuses the persisted TransactionId, so a resend after tombstoning or exit names
                // the same transaction.
                consumeAssetRequest.ConsumeAsync(TitleId, pendingConsumes[0].TransactionId, assets_to_consume, assets_to_consume);
            }
            catch (Exception ex)
            {
                // Allow re-enumeration
                CompleteConsumeRequest(false);

                HandleError(ex);
            }

            // true even when the catch path ran.
            return true;
        }

        /// <summary>
        /// Enqueues an asset balance retrieval on the XBL marketplace.
        /// </summary>
        public bool EnumerateAssetBalancesAsync()
        {
            if (!VerifyWeHaveAGamerSignedIntoLive())
                return false;
            
            if (assetRequest != null)
            {
                // An outstanding balance query is cancelled and replaced, so only the newest
                // query's result is applied.
                assetRequest.CancelAsync();
                assetRequest = null;
            }

            assetRequest = new AssetRequest();
            assetRequest.EnumerateAssetsCompleted += (s, e) =>
            {
                assetRequest = null;
                if (e.Cancelled)
                    HandleCancel();
                else if (e.Error != null)
                    HandleError(e.Error);
                else
                {
                    // Cleared before refilling, so assets the server no longer lists disappear
                    // instead of keeping an old count.
                    assetBalancesManager.AssetBalances.Clear();
                    foreach (Asset asset in e.Assets)
                        assetBalancesManager.AssetBalances[asset.AssetId] = asset.Quantity;

                    networkActionTimeTracker.RecordIncomingSuccessfulResponse(assetBalancesManager);
                    OnAssetBalancesChanged();
                }
            };

            networkActionTimeTracker.RecordOutgoingQueryAttempt(assetBalancesManager);

            assetRequest.EnumerateAssetsAsync(TitleId);
            return true;
        }

        /// <summary>
        /// Called when a request reports that it was cancelled; raises PurchaseCancelled.
        /// </summary>
        private void HandleCancel()
        {
            if (PurchaseCancelled != null)
                PurchaseCancelled();
        }
        
        /// <summary>
        /// Called when we get exceptions, and stores the exception for the game to examine later if it calls LastError.
        /// </summary>
        private void HandleError(Exception err)
        {
            // Kept until the next error; success never clears it.
            LastError = err;

            if (LastErrorChanged != null)
            {
                LastErrorChanged();
            }
        }

        /// <summary>
        /// Any request to the XBL marketplace in flight?
        /// </summary>
        public bool HasRequestsInFlight
        {
            get
            {
                // The open purchase UI counts as in flight, so an unforced DbgResetAllDLCState
                // waits for it.
                return offerEnumerationRequest != null ||
                    purchaseHistoryRequest != null ||
                    purchaseRequest != null ||
                    consumeAssetRequest != null ||
                    assetRequest != null;
            }
        }
        
        /// <summary>
        /// The master list of Offers.
        /// </summary>
        public List<Offer> Offers { get; private set; }
        
        /// <summary>
        /// Returns if Offers has any data in it, or if the call that returned it returned zero Offers.
        /// </summary>
        public bool HaveValidOfferData
        {
            get
            {
                // Stays false until the first successful offer enumeration, even if cached history
                // exists.
                return networkActionTimeTracker[Offers].LastIncomingSuccessfulResponse != null;
            }
        }

        /// <summary>
        /// Convenience method.
        /// </summary>
        public bool HasPurchasedOffer(Offer offer)
        {
            return FindPurchaseReceiptForOfferId(offer.OfferId) != null;
        }

        /// <summary>
        /// Returns the Offer matching the offer_id out of the offers list, or null if it does not exist.
        /// Use HaveValidOfferData to make sure you're not looking at outdated data or something not yet retrieved.
        /// </summary>
        public Offer FindOfferForOfferId(Guid offer_id)
        {
            // Linear scan; the first matching offer wins.
            return Offers == null ? null : Offers.Where(offer => offer.OfferId.CompareTo(offer_id) == 0).FirstOrDefault();
        }

        /// <summary>
        /// Returns the purchase receipt matching the offer_id out of the purchase history list, or null if it does not exist.
        /// </summary>
        public SerializablePurchaseReceipt FindPurchaseReceiptForOfferId(Guid offer_id)
        {
            SerializablePurchaseReceipt receipt = null;
            // Returns null before Initialize has loaded the caches.
            if (purchaseHistoryManager != null)
                purchaseHistoryManager.PurchaseHistory.TryGetValue(offer_id, out receipt);
            return receipt;
        }
        
        /// <summary>
        /// Returns the purchase history dictionary, or null if it isn't loaded.
        /// </summary>
        public Dictionary<Guid, SerializablePurchaseReceipt> GetPurchaseHistory()
        {
            if (purchaseHistoryManager == null)
                return null;
            return purchaseHistoryManager.PurchaseHistory;
        }

        /// <summary>
        /// Returns the asset balance dictionary, or null if it isn't loaded.
        /// </summary>
        public Dictionary<int, int> GetAssetBalences()
        {
            if (assetBalancesManager == null)
                return null;
            return assetBalancesManager.AssetBalances;
        }

        /// <summary>
        /// Returns if an offer has been downloaded and is ready to use.  Note that this doesn't check for disc content.
        /// </summary>
        public bool IsOfferContentDownloaded(Guid offer_id)
        {
            string filename = Path.Combine(DlcIsoStoreFolder, GetPackageFileNameForOfferId(offer_id));
            // The completion marker decides readiness, not the package file, so a partial download
            // reads as not downloaded.
            return IsoStorageHelpers.IsoStore.FileExists(FileDownloadManager.GetCompletionMarkerFilename(filename));
        }
        
        /// <summary>
        /// Used after the purchase history list is updated.
        /// </summary>
        private void SavePurchaseHistoryCache()
        {
            IsoStorageHelpers.EnsureDirectoryExists(DlcIsoStoreFolder);
            // FileMode.Create truncates, so each save fully replaces the previous cache.
            using (IsolatedStorageFileStream fs = IsoStorageHelpers.IsoStore.OpenFile(purchaseHistoryCachePath, FileMode.Create, FileAccess.Write))
                purchaseHistoryManager.Serialize(fs);
        }

        /// <summary>
        /// Used after the asset balances list is updated.
        /// </summary>
        private void SaveAssetBalancesCache()
        {
            IsoStorageHelpers.EnsureDirectoryExists(DlcIsoStoreFolder);
            using (IsolatedStorageFileStream fs = IsoStorageHelpers.IsoStore.OpenFile(assetBalancesCachePath, FileMode.Create, FileAccess.Write))
                assetBalancesManager.Serialize(fs);
        }
        
        /// <summary>
        /// Loads the caches we stored in isostore and brings back serialized in-memory representation of our most recent data.  Or
        /// creates them if they don't exist.
        /// </summary>
        private void LoadOrCreateCaches()
        {
            // Offers are never cached on disk and always start empty; only purchase history and
            // balances are restored.
            Offers = new List<Offer>();

            // A missing file gives an empty manager. An unreadable one throws to Initialize, which
            // deletes both caches and retries.
            if (IsoStorageHelpers.IsoStore.FileExists(purchaseHistoryCachePath))
            {
                using (IsolatedStorageFileStream fs = IsoStorageHelpers.IsoStore.OpenFile(purchaseHistoryCachePath, FileMode.Open, FileAccess.Read))
                    purchaseHistoryManager = PurchaseHistoryManager.Deserialize(fs);
            }
            else
                purchaseHistoryManager = new PurchaseHistoryManager();
            
            if (IsoStorageHelpers.IsoStore.FileExists(assetBalancesCachePath))
            {
                using (IsolatedStorageFileStream fs = IsoStorageHelpers.IsoStore.OpenFile(assetBalancesCachePath, FileMode.Open, FileAccess.Read))
                    assetBalancesManager = AssetBalancesManager.Deserialize(fs);
            }
            else
                assetBalancesManager = new AssetBalancesManager();
        }
        
        /// <summary>
        /// Resets the in-memory caches and request timing.  For QA.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        public void DbgResetInMemoryCachesAndNetworkActionTimeTracker()
        {
            // Pending purchase and consume queues are left untouched.
            Offers = new List<Offer>();
            purchaseHistoryManager = new PurchaseHistoryManager();
            assetBalancesManager = new AssetBalancesManager();
            networkActionTimeTracker = new NetworkActionTimeTracker();
        }

        /// <summary>
        /// Set once the purchase history has been refreshed from the marketplace during this run.
        /// </summary>
        public bool HaveRefreshedPurchaseHistoryThisInstance;

        /// <summary>
        /// Returns whether any gamer is logged on and signed into live.
        /// </summary>
        public bool HaveGamerSignedIntoLive
        {
            get
            {
                SignedInGamerCollection gamers = Gamer.SignedInGamers;
                // Only PlayerIndex.One's Live state counts, whatever other gamers are signed in.
                return gamers != null && gamers.Count > 0 && gamers[PlayerIndex.One].IsSignedInToLive;
            }
        }

        /// <summary>
        /// Whether the marketplace purchase UI is currently shown.
        /// </summary>
        public bool DLCUIIsActive { get; private set; }
        
        /// <summary>
        /// Marks DLCUIIsActive so we can know when the gamer's bouncing between the main game and the DLC UI,
        /// and allows the game to know what recursive calls we might make.
        /// </summary>
        protected virtual void EnterDLCUI()
        {
            // Overrides must call the base method, or DLCUIIsActive stays false while the purchase
            // UI is shown.
            DLCUIIsActive = true;
        }

        /// <summary>
        /// Marks DLCUIIsActive so we can know when the gamer's bouncing between the main game and the DLC UI.
        /// </summary>
        protected virtual void ExitDLCUI()
        {
            DLCUIIsActive = false;
        }

        /// <summary>
        /// Ensures that we have a gamer signed in to Live, so we know that we can make the requests that we want to make.
        /// </summary>
        private bool VerifyWeHaveAGamerSignedIntoLive()
        {
            if (!HaveGamerSignedIntoLive)
            {
                return false;
            }
            return true;
        }
    }
}

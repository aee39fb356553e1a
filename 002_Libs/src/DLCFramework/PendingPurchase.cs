using System;
using Microsoft.Phone.Marketplace;

namespace DLCFramework
{
    /// <summary>
    /// Remembers what the gamer asked to purchase if DLCManager.LaunchPurchaseAsync is called but its in-memory representation
    /// of the current list of offers doesn't contain it.
    /// </summary>
    public class PendingPurchase
    {
        /// <summary>
        /// The offer in question.
        /// </summary>
        public Guid OfferId;

        /// <summary>
        /// The transaction of the purchase in question.
        /// </summary>
        public Guid TransactionId;
        
        /// <summary>
        /// Whether this pending purchase is persisted when the game is tombstoned or exited.
        /// </summary>
        public bool IsDurable;

        /// <summary>
        /// Neither constructor sets this. As a public field, XmlSerializer still writes and reads
        /// it with the rest.
        /// </summary>
        public string OfferName; 

        /// <summary>
        /// For the serializer.
        /// </summary>
        public PendingPurchase()
        {
        }

        /// <summary>
        /// For internal use.
        /// </summary>
        public PendingPurchase(Guid offerID, Guid transactionID, bool isDurable)
        {
            // LaunchPurchaseAsync passes true for offers without an Asset. SerializeStates
            // persists only durable purchases.
            OfferId = offerID;
            TransactionId = transactionID;
            IsDurable = isDurable;
        }
        
        /// <summary>
        /// Manual debug printout.
        /// </summary>
        public override string ToString()
        {
            return Utility.ToStringHelper(this);
        }
    }
}

/*
 * Defines the abstract surface of the purchasing component. It covers the Observer, Host and Port
 * settings, every service method without credentials, and the component lifecycle methods. Program
 * shows the call order: call OnInit with the user's credentials first, then the service methods
 * with a DBSession, and end with Dispose through a using block. The part of the class shown here
 * holds no state beyond one constant.
 */
using System;
using System.Collections;
using System.Data;

using TrackIt.Core.BOM;
using TrackIt.Core.BOM.Notification;
using TrackIt.Core.BOM.Purchasing;
using TrackIt.Core.BOM.SoftwareLicensing;
using TrackIt.Core.DataAccess;
using TrackIt.Core.Search;
using TrackIt.Framework.Component;

namespace TrackIt.Business.Purchasing
{
    /// <summary>
    /// The purchasing component as its callers see it: the in-process wrapper and the
    /// implementation behind it both derive from this class.
    /// </summary>
    public abstract partial class Purchasing : IDisposable
    {
        /// <summary>
        /// The category of the component's log lines.
        /// </summary>
        protected const string ServiceLoggingCategory = "Purchasing";

        /// <summary>
        /// Abstract, so where the observer is stored, and what a null one means, is left to each
        /// subclass.
        /// </summary>
        public abstract AbstractPurchasingObserver Observer { get; set; }

        /// <summary>
        /// Host and Port have no defaults here and no member of this class reads them.
        /// </summary>
        public abstract string Host { get; set; }

        public abstract int Port { get; set; }

        public abstract int GetNextPurchaseOrderNumber(DBSession session);

        /// <summary>
        /// Program calls this first to get a new order, fills in its lines and shipping, then
        /// passes it to CreatePurchaseOrder and uses the order returned in its place.
        /// </summary>
        public abstract PurchaseOrder BuildPurchaseOrder(DBSession session, bool useMetadataDefaultValues);

        public abstract bool SetPurchaseOrderNumber(DBSession session, PurchaseOrder lockedPurchaseOrder, string oldPurchaseOrderNumber);

        /// <summary>
        /// This method takes no session and returns nothing. Program calls it after
        /// CreatePurchaseOrder and before reading the stored order back.
        /// </summary>
        public abstract void CalculateTotal(PurchaseOrder lockedPurchaseOrder);

        public abstract void ReceiveAllItems(DBSession session, int purchaseOrderId);

        public abstract void ReceiveAllItems(DBSession session, PurchaseOrder lockedPurchaseOrder);

        public abstract void Receive(DBSession session, LineItem lineItem, int numberOfItemsReceived);

        public abstract bool IsAssociatedWithTitle(DBSession session, LineItem lineItem);

        public abstract IList FindAssociatedTitleIds(DBSession session, LineItem lineItem);

        public abstract IdCollection CopyPurchaseOrder(DBSession session, int purchaseOrderId, int numCopies, bool copyLineItems);

        public abstract IdCollection CopyPurchaseOrder(DBSession session, PurchaseOrder lockedPurchaseOrder, int numCopies, bool copyLineItems);

        public abstract Message CreateNotificationMessageContent(DBSession session, PurchaseOrder purchaseOrder);

        public abstract void DeletePurchaseOrder(DBSession session, PurchaseOrder purchaseOrder);

        /// <summary>
        /// The result maps each id to a DeletePurchaseOrderFailureReason, with None when nothing
        /// went wrong for that id.
        /// </summary>
        public abstract DeletePurchaseOrdersOutcome DeletePurchaseOrders(DBSession session, IdCollection ids);

        public abstract Message BuildPurchaseOrderEmail(PurchaseOrder purchaseOrder, string toAddress);

        public abstract SearchHandler SearchPurchasing(DBSession session, string searchTerms);

        public abstract DataSet GetPurchasingSearchResults(DBSession session, SearchHandler searchHandler);

        public abstract PurchaseOrder CreatePurchaseOrder(DBSession session, PurchaseOrder o);

        public abstract void PersistPurchaseOrder(DBSession session, PurchaseOrder o);

        /// <summary>
        /// The id is typed object, so callers pass whatever key type the implementation expects;
        /// Program passes the order's Id.
        /// </summary>
        public abstract PurchaseOrder GetPurchaseOrder(DBSession session, object id);

        public abstract PurchaseOrder GetPurchaseOrder(DBSession session, object id, bool obtainLock);

        public abstract PurchaseOrder Convert(DBSession session, PurchaseOrderInfo info);

        public abstract PurchaseOrderCollection GetAllPurchaseOrders(DBSession session);

        public abstract PurchaseOrderInfoCollection GetAllPurchaseOrderInfos(DBSession session);

        public abstract PurchaseOrderInfo GetPurchaseOrderInfo(DBSession session, object id);

        /// <summary>
        /// Lock and unlock answer with a bool; callers must check it, as no exception type is part
        /// of these signatures.
        /// </summary>
        public abstract bool LockPurchaseOrder(DBSession session, PurchaseOrder lockableObject);

        public abstract bool UnlockPurchaseOrder(DBSession session, PurchaseOrder lockableObject);

        public abstract LineItem CreateLineItem(DBSession session, LineItem o);

        public abstract void PersistLineItem(DBSession session, LineItem o);

        public abstract LineItem GetLineItem(DBSession session, object id);

        public abstract LineItem Convert(DBSession session, LineItemInfo info);

        public abstract LineItemCollection GetAllLineItems(DBSession session);

        public abstract LineItemInfoCollection GetAllLineItemInfos(DBSession session);

        public abstract LineItemInfo GetLineItemInfo(DBSession session, object id);

        public abstract LineItemCollection GetLineItems(DBSession session, string purchaseOrderNumber);

        public abstract PurchaseOrderCollection GetPurchaseOrderByNumber(DBSession session, string purchaseOrderNumber);

        public abstract SoftwareLicenseCollection FindSoftwareLicenses(DBSession session, string purchaseOrderNumber);

        public abstract InstanceInformation GetInstanceInformation();

        /// <summary>
        /// Both Dispose, from IDisposable, and the OnDispose and OnRelease lifecycle calls exist,
        /// and a subclass decides how they relate. Program's using block triggers Dispose only.
        /// </summary>
        public abstract void Dispose();

        /// <summary>
        /// Program passes its SecurityCredentials here, the same type that PurchasingInterceptor
        /// casts initData to.
        /// </summary>
        public abstract void OnInit(object initData);

        public abstract void OnReinit(object initData);

        public abstract void OnRegister();

        public abstract void OnDispose();

        public abstract void OnRelease();
    }
}

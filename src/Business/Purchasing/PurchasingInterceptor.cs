/*
 * Holds the caller's credentials and a secure delegator, and turns each service call into the
 * delegator's call with those credentials added. Before any service call, SecureDelegator must be
 * set and OnInit called. With no delegator each method throws NullReferenceException, and without
 * OnInit the credentials passed on are null. OnInit only stores the credentials and is not
 * forwarded, while OnRegister, OnDispose and OnRelease are. Every method is virtual, so a subclass
 * can wrap any single call.
 */
using System;
using System.Collections;
using System.Data;

using TrackIt.Core.BOM;
using TrackIt.Core.BOM.Notification;
using TrackIt.Core.BOM.Purchasing;
using TrackIt.Core.BOM.SoftwareLicensing;
using TrackIt.Core.Credential;
using TrackIt.Core.DataAccess;
using TrackIt.Core.Search;
using TrackIt.Framework.Component;

namespace TrackIt.Business.Purchasing
{
    /// <summary>
    /// Sits between the wrapper and the secure delegator. Each service method passes the call on
    /// with the credentials kept by OnInit; a subclass named in the settings can override any of
    /// them to act before or after the call.
    /// </summary>
    public class PurchasingInterceptor
    {
        /// <summary>
        /// Set only by OnInit and read by every service method, so all calls through one
        /// interceptor carry the same credentials until OnInit runs again.
        /// </summary>
        private SecurityCredentials _credentials;

        /// <summary>
        /// Leaves both the credentials and SecureDelegator null until they are set.
        /// </summary>
        public PurchasingInterceptor()
        {
        }

        /// <summary>
        /// Public and settable, so the delegator can be replaced between calls; nothing here guards
        /// it against null.
        /// </summary>
        public IPurchasingSecureDelegator SecureDelegator { get; set; }

        /// <summary>
        /// initData is the caller's SecurityCredentials.
        /// </summary>
        public virtual void OnInit(object initData)
        {
            // The cast throws InvalidCastException if initData is anything other than
            // SecurityCredentials. A null initData passes the cast and leaves the credentials
            // null.
            _credentials = (SecurityCredentials)initData;
        }

        public virtual void OnRegister()
        {
            // Lifecycle calls go on with no credentials, as the delegator's lifecycle methods take
            // none.
            SecureDelegator.OnRegister();
        }

        public virtual void OnDispose()
        {
            SecureDelegator.OnDispose();
        }

        /// <summary>
        /// No Dispose, OnReinit or GetInstanceInformation is defined here, so of the lifecycle
        /// calls only these three reach the delegator through this class.
        /// </summary>
        public virtual void OnRelease()
        {
            SecureDelegator.OnRelease();
        }

        public virtual int GetNextPurchaseOrderNumber(DBSession session)
        {
            // Every service method below has this form: _credentials first, then the caller's
            // arguments in their order, with the delegator's return value passed back as received.
            return SecureDelegator.GetNextPurchaseOrderNumber(_credentials, session);
        }

        public virtual PurchaseOrder BuildPurchaseOrder(DBSession session, bool useMetadataDefaultValues)
        {
            return SecureDelegator.BuildPurchaseOrder(_credentials, session, useMetadataDefaultValues);
        }

        public virtual bool SetPurchaseOrderNumber(DBSession session, PurchaseOrder lockedPurchaseOrder, string oldPurchaseOrderNumber)
        {
            return SecureDelegator.SetPurchaseOrderNumber(_credentials, session, lockedPurchaseOrder, oldPurchaseOrderNumber);
        }

        public virtual void CalculateTotal(PurchaseOrder lockedPurchaseOrder)
        {
            // No session goes on, matching the delegator's CalculateTotal signature.
            SecureDelegator.CalculateTotal(_credentials, lockedPurchaseOrder);
        }

        public virtual void ReceiveAllItems(DBSession session, int purchaseOrderId)
        {
            // Each ReceiveAllItems overload reaches the delegator overload of the same shape, id
            // to id and order to order.
            SecureDelegator.ReceiveAllItems(_credentials, session, purchaseOrderId);
        }

        public virtual void ReceiveAllItems(DBSession session, PurchaseOrder lockedPurchaseOrder)
        {
            SecureDelegator.ReceiveAllItems(_credentials, session, lockedPurchaseOrder);
        }

        public virtual void Receive(DBSession session, LineItem lineItem, int numberOfItemsReceived)
        {
            SecureDelegator.Receive(_credentials, session, lineItem, numberOfItemsReceived);
        }

        public virtual bool IsAssociatedWithTitle(DBSession session, LineItem lineItem)
        {
            return SecureDelegator.IsAssociatedWithTitle(_credentials, session, lineItem);
        }

        public virtual IList FindAssociatedTitleIds(DBSession session, LineItem lineItem)
        {
            return SecureDelegator.FindAssociatedTitleIds(_credentials, session, lineItem);
        }

        public virtual IdCollection CopyPurchaseOrder(DBSession session, int purchaseOrderId, int numCopies, bool copyLineItems)
        {
            // The copy overloads are forwarded separately, so a subclass that adds behaviour to
            // copying must override both.
            return SecureDelegator.CopyPurchaseOrder(_credentials, session, purchaseOrderId, numCopies, copyLineItems);
        }

        public virtual IdCollection CopyPurchaseOrder(DBSession session, PurchaseOrder lockedPurchaseOrder, int numCopies, bool copyLineItems)
        {
            return SecureDelegator.CopyPurchaseOrder(_credentials, session, lockedPurchaseOrder, numCopies, copyLineItems);
        }

        public virtual Message CreateNotificationMessageContent(DBSession session, PurchaseOrder purchaseOrder)
        {
            return SecureDelegator.CreateNotificationMessageContent(_credentials, session, purchaseOrder);
        }

        public virtual void DeletePurchaseOrder(DBSession session, PurchaseOrder purchaseOrder)
        {
            SecureDelegator.DeletePurchaseOrder(_credentials, session, purchaseOrder);
        }

        public virtual DeletePurchaseOrdersOutcome DeletePurchaseOrders(DBSession session, IdCollection ids)
        {
            // The outcome comes back from the delegator as it is; this layer neither fills nor
            // checks it.
            return SecureDelegator.DeletePurchaseOrders(_credentials, session, ids);
        }

        public virtual Message BuildPurchaseOrderEmail(PurchaseOrder purchaseOrder, string toAddress)
        {
            // Forwarded without a session, like CalculateTotal.
            return SecureDelegator.BuildPurchaseOrderEmail(_credentials, purchaseOrder, toAddress);
        }

        public virtual SearchHandler SearchPurchasing(DBSession session, string searchTerms)
        {
            // The handler returned here is the type that GetPurchasingSearchResults takes next.
            return SecureDelegator.SearchPurchasing(_credentials, session, searchTerms);
        }

        public virtual DataSet GetPurchasingSearchResults(DBSession session, SearchHandler searchHandler)
        {
            return SecureDelegator.GetPurchasingSearchResults(_credentials, session, searchHandler);
        }

        public virtual PurchaseOrder CreatePurchaseOrder(DBSession session, PurchaseOrder o)
        {
            return SecureDelegator.CreatePurchaseOrder(_credentials, session, o);
        }

        public virtual void PersistPurchaseOrder(DBSession session, PurchaseOrder o)
        {
            SecureDelegator.PersistPurchaseOrder(_credentials, session, o);
        }

        public virtual PurchaseOrder GetPurchaseOrder(DBSession session, object id)
        {
            // The two GetPurchaseOrder overloads stay separate down to the delegator, so a
            // subclass that changes lookups must override both.
            return SecureDelegator.GetPurchaseOrder(_credentials, session, id);
        }

        public virtual PurchaseOrder GetPurchaseOrder(DBSession session, object id, bool obtainLock)
        {
            return SecureDelegator.GetPurchaseOrder(_credentials, session, id, obtainLock);
        }

        public virtual PurchaseOrder Convert(DBSession session, PurchaseOrderInfo info)
        {
            // The compiler picks the delegator's Convert by the static type of info:
            // PurchaseOrderInfo here and LineItemInfo in the line item version.
            return SecureDelegator.Convert(_credentials, session, info);
        }

        public virtual PurchaseOrderCollection GetAllPurchaseOrders(DBSession session)
        {
            return SecureDelegator.GetAllPurchaseOrders(_credentials, session);
        }

        public virtual PurchaseOrderInfoCollection GetAllPurchaseOrderInfos(DBSession session)
        {
            return SecureDelegator.GetAllPurchaseOrderInfos(_credentials, session);
        }

        public virtual PurchaseOrderInfo GetPurchaseOrderInfo(DBSession session, object id)
        {
            return SecureDelegator.GetPurchaseOrderInfo(_credentials, session, id);
        }

        public virtual bool LockPurchaseOrder(DBSession session, PurchaseOrder lockableObject)
        {
            // The delegator's bool is returned as the lock result; no retry or exception is added
            // here.
            return SecureDelegator.LockPurchaseOrder(_credentials, session, lockableObject);
        }

        public virtual bool UnlockPurchaseOrder(DBSession session, PurchaseOrder lockableObject)
        {
            return SecureDelegator.UnlockPurchaseOrder(_credentials, session, lockableObject);
        }

        public virtual LineItem CreateLineItem(DBSession session, LineItem o)
        {
            return SecureDelegator.CreateLineItem(_credentials, session, o);
        }

        public virtual void PersistLineItem(DBSession session, LineItem o)
        {
            SecureDelegator.PersistLineItem(_credentials, session, o);
        }

        public virtual LineItem GetLineItem(DBSession session, object id)
        {
            return SecureDelegator.GetLineItem(_credentials, session, id);
        }

        public virtual LineItem Convert(DBSession session, LineItemInfo info)
        {
            return SecureDelegator.Convert(_credentials, session, info);
        }

        public virtual LineItemCollection GetAllLineItems(DBSession session)
        {
            return SecureDelegator.GetAllLineItems(_credentials, session);
        }

        public virtual LineItemInfoCollection GetAllLineItemInfos(DBSession session)
        {
            return SecureDelegator.GetAllLineItemInfos(_credentials, session);
        }

        public virtual LineItemInfo GetLineItemInfo(DBSession session, object id)
        {
            return SecureDelegator.GetLineItemInfo(_credentials, session, id);
        }

        public virtual LineItemCollection GetLineItems(DBSession session, string purchaseOrderNumber)
        {
            // The number string is passed on without trimming or a null check.
            return SecureDelegator.GetLineItems(_credentials, session, purchaseOrderNumber);
        }

        public virtual PurchaseOrderCollection GetPurchaseOrderByNumber(DBSession session, string purchaseOrderNumber)
        {
            return SecureDelegator.GetPurchaseOrderByNumber(_credentials, session, purchaseOrderNumber);
        }

        public virtual SoftwareLicenseCollection FindSoftwareLicenses(DBSession session, string purchaseOrderNumber)
        {
            // Like the two lookups above, this takes the order number rather than an id and
            // returns the delegator's collection.
            return SecureDelegator.FindSoftwareLicenses(_credentials, session, purchaseOrderNumber);
        }
    }
}

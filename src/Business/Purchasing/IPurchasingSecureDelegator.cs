/*
 * Declares the service methods of Purchasing, each with a SecurityCredentials parameter put in
 * front, plus lifecycle methods that take no credentials. PurchasingInterceptor holds one of these
 * in SecureDelegator and calls it with the credentials that OnInit stored. The interface declares
 * Dispose but does not extend IDisposable, so a variable of this type alone cannot be used in a
 * using statement.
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
    /// The secure layer between the interceptor and the implementation: each service method takes
    /// the caller's credentials first and runs the call with them in context.
    /// </summary>
    public interface IPurchasingSecureDelegator
    {
        /// <summary>
        /// Unlike Purchasing, no Observer, Host or Port members appear here; only the calls are
        /// delegated.
        /// </summary>
        int GetNextPurchaseOrderNumber(SecurityCredentials credentials, DBSession session);

        PurchaseOrder BuildPurchaseOrder(SecurityCredentials credentials, DBSession session, bool useMetadataDefaultValues);

        bool SetPurchaseOrderNumber(SecurityCredentials credentials, DBSession session, PurchaseOrder lockedPurchaseOrder, string oldPurchaseOrderNumber);

        /// <summary>
        /// CalculateTotal and BuildPurchaseOrderEmail take credentials but no session.
        /// </summary>
        void CalculateTotal(SecurityCredentials credentials, PurchaseOrder lockedPurchaseOrder);

        /// <summary>
        /// Both ReceiveAllItems overloads, and both CopyPurchaseOrder overloads below, keep the id
        /// and order forms of the public surface.
        /// </summary>
        void ReceiveAllItems(SecurityCredentials credentials, DBSession session, int purchaseOrderId);

        void ReceiveAllItems(SecurityCredentials credentials, DBSession session, PurchaseOrder lockedPurchaseOrder);

        void Receive(SecurityCredentials credentials, DBSession session, LineItem lineItem, int numberOfItemsReceived);

        bool IsAssociatedWithTitle(SecurityCredentials credentials, DBSession session, LineItem lineItem);

        IList FindAssociatedTitleIds(SecurityCredentials credentials, DBSession session, LineItem lineItem);

        IdCollection CopyPurchaseOrder(SecurityCredentials credentials, DBSession session, int purchaseOrderId, int numCopies, bool copyLineItems);

        IdCollection CopyPurchaseOrder(SecurityCredentials credentials, DBSession session, PurchaseOrder lockedPurchaseOrder, int numCopies, bool copyLineItems);

        Message CreateNotificationMessageContent(SecurityCredentials credentials, DBSession session, PurchaseOrder purchaseOrder);

        void DeletePurchaseOrder(SecurityCredentials credentials, DBSession session, PurchaseOrder purchaseOrder);

        /// <summary>
        /// One DeletePurchaseOrdersOutcome comes back for the whole batch, mapping ids to
        /// DeletePurchaseOrderFailureReason values.
        /// </summary>
        DeletePurchaseOrdersOutcome DeletePurchaseOrders(SecurityCredentials credentials, DBSession session, IdCollection ids);

        Message BuildPurchaseOrderEmail(SecurityCredentials credentials, PurchaseOrder purchaseOrder, string toAddress);

        SearchHandler SearchPurchasing(SecurityCredentials credentials, DBSession session, string searchTerms);

        DataSet GetPurchasingSearchResults(SecurityCredentials credentials, DBSession session, SearchHandler searchHandler);

        PurchaseOrder CreatePurchaseOrder(SecurityCredentials credentials, DBSession session, PurchaseOrder o);

        void PersistPurchaseOrder(SecurityCredentials credentials, DBSession session, PurchaseOrder o);

        /// <summary>
        /// The two GetPurchaseOrder overloads differ only by obtainLock, and the interceptor
        /// forwards each to its own counterpart.
        /// </summary>
        PurchaseOrder GetPurchaseOrder(SecurityCredentials credentials, DBSession session, object id);

        PurchaseOrder GetPurchaseOrder(SecurityCredentials credentials, DBSession session, object id, bool obtainLock);

        PurchaseOrder Convert(SecurityCredentials credentials, DBSession session, PurchaseOrderInfo info);

        PurchaseOrderCollection GetAllPurchaseOrders(SecurityCredentials credentials, DBSession session);

        PurchaseOrderInfoCollection GetAllPurchaseOrderInfos(SecurityCredentials credentials, DBSession session);

        PurchaseOrderInfo GetPurchaseOrderInfo(SecurityCredentials credentials, DBSession session, object id);

        /// <summary>
        /// Locking and unlocking report through a bool rather than by returning a lock object.
        /// </summary>
        bool LockPurchaseOrder(SecurityCredentials credentials, DBSession session, PurchaseOrder lockableObject);

        bool UnlockPurchaseOrder(SecurityCredentials credentials, DBSession session, PurchaseOrder lockableObject);

        LineItem CreateLineItem(SecurityCredentials credentials, DBSession session, LineItem o);

        void PersistLineItem(SecurityCredentials credentials, DBSession session, LineItem o);

        LineItem GetLineItem(SecurityCredentials credentials, DBSession session, object id);

        LineItem Convert(SecurityCredentials credentials, DBSession session, LineItemInfo info);

        LineItemCollection GetAllLineItems(SecurityCredentials credentials, DBSession session);

        LineItemInfoCollection GetAllLineItemInfos(SecurityCredentials credentials, DBSession session);

        LineItemInfo GetLineItemInfo(SecurityCredentials credentials, DBSession session, object id);

        LineItemCollection GetLineItems(SecurityCredentials credentials, DBSession session, string purchaseOrderNumber);

        PurchaseOrderCollection GetPurchaseOrderByNumber(SecurityCredentials credentials, DBSession session, string purchaseOrderNumber);

        SoftwareLicenseCollection FindSoftwareLicenses(SecurityCredentials credentials, DBSession session, string purchaseOrderNumber);

        /// <summary>
        /// From here on the methods take no credentials. The interceptor forwards OnRegister,
        /// OnDispose and OnRelease to them, but not OnInit, OnReinit, Dispose or
        /// GetInstanceInformation.
        /// </summary>
        InstanceInformation GetInstanceInformation();

        void Dispose();

        /// <summary>
        /// initData is typed object, so the compiler does not check what the caller and the
        /// implementation agree to pass.
        /// </summary>
        void OnInit(object initData);

        void OnReinit(object initData);

        void OnRegister();

        void OnDispose();

        void OnRelease();
    }
}

/*
 * Wraps each purchasing operation of a PurchasingImpl so that the caller's SecurityCredentials sit
 * in context for exactly one delegated call. Every handler calls SetClientCredentialsInContext and
 * forwards its other arguments unchanged to the same-named method on the wrapped object. It then
 * calls RemoveClientCredentialsFromContext in a finally block, so removal runs whether the call
 * returns or throws. The lifecycle members also forward to the wrapped object. Dispose drops the
 * reference, after which the handlers can no longer be used.
 */
using System;
using System.Collections;
using System.Data;
using System.Diagnostics;

using TrackIt.Business.Purchasing;
using TrackIt.Core.BOM;
using TrackIt.Core.BOM.Notification;
using TrackIt.Core.BOM.Purchasing;
using TrackIt.Core.BOM.SoftwareLicensing;
using TrackIt.Core.Configuration;
using TrackIt.Core.Credential;
using TrackIt.Core.DataAccess;
using TrackIt.Core.DAO;
using TrackIt.Core.FileStorage;
using TrackIt.Core.Localization;
using TrackIt.Core.Search;
using TrackIt.Core.Security;
using TrackIt.Framework.Component;
using TrackIt.Framework.ErrorHandling;
using TrackIt.Utility.Common;
using TrackIt.Utility.Encryption;

namespace TrackIt.Business.Purchasing.PurchasingImpl
{
    /// <summary>
    /// The class is marked as non-user code, so a debugger with Just My Code enabled steps through
    /// these pass-through frames into the wrapped implementation.
    /// </summary>
    [DebuggerNonUserCodeAttribute()]
    internal sealed class PurchasingSecure : IPurchasingSecureDelegator, IDisposable
    {
        /// <summary>
        /// The single wrapped implementation, set once by the constructor and cleared by Dispose.
        /// Every handler and lifecycle member reaches the real work through this field, and the
        /// handlers dereference it without a null check.
        /// </summary>
        private PurchasingImpl impl;

        /// <summary>
        /// Accepts the implementation with no null check. A null argument surfaces only later, as a
        /// NullReferenceException on the first handler call.
        /// </summary>
        internal PurchasingSecure(PurchasingImpl impl)
        {
            this.impl = impl;
        }

        #region Impl Method Handlers

        [DebuggerNonUserCode()]
        public int GetNextPurchaseOrderNumber(
             SecurityCredentials credentials
            , DBSession session)
        {
            // Setting the credentials inside the try, rather than before it, means the finally
            // still clears the context even if SetClientCredentialsInContext itself throws part
            // way through.
            try
            {
                this.impl.SetClientCredentialsInContext(credentials);

                // The number comes straight from the implementation. This layer neither validates
                // nor caches it, so each call returns whatever the implementation produces at that
                // moment.
                return impl.GetNextPurchaseOrderNumber(
                 session);
            }
            finally
            {
                // Runs on both normal return and exception. If the delegated call throws, the
                // context is cleared first and the exception then reaches the caller unchanged,
                // since there is no catch block.
                impl.RemoveClientCredentialsFromContext();
            }
        }

        /// <summary>
        /// The flag is forwarded unchanged. Which default values are applied when
        /// useMetadataDefaultValues is true is decided entirely by the implementation.
        /// </summary>
        [DebuggerNonUserCode()]
        public PurchaseOrder BuildPurchaseOrder(
             SecurityCredentials credentials
            , DBSession session
            , bool useMetadataDefaultValues)
        {
            try
            {
                this.impl.SetClientCredentialsInContext(credentials);

                return impl.BuildPurchaseOrder(
                 session
                , useMetadataDefaultValues);
            }
            finally
            {
                impl.RemoveClientCredentialsFromContext();
            }
        }

        /// <summary>
        /// The order object and the previous number string are passed through as given. This
        /// wrapper checks neither for null nor for a held lock, and returns the implementation's
        /// boolean directly.
        /// </summary>
        [DebuggerNonUserCode()]
        public bool SetPurchaseOrderNumber(
             SecurityCredentials credentials
            , DBSession session
            , PurchaseOrder lockedPurchaseOrder
            , string oldPurchaseOrderNumber)
        {
            try
            {
                this.impl.SetClientCredentialsInContext(credentials);

                return impl.SetPurchaseOrderNumber(
                 session
                , lockedPurchaseOrder
                , oldPurchaseOrderNumber);
            }
            finally
            {
                impl.RemoveClientCredentialsFromContext();
            }
        }

        /// <summary>
        /// Unlike most handlers here, this one takes no DBSession, so the implementation receives
        /// only the order object. Credentials are still set and cleared around the call in the same
        /// way.
        /// </summary>
        [DebuggerNonUserCode()]
        public void CalculateTotal(
             SecurityCredentials credentials
            , PurchaseOrder lockedPurchaseOrder)
        {
            try
            {
                this.impl.SetClientCredentialsInContext(credentials);

                impl.CalculateTotal(
                 lockedPurchaseOrder);
            }
            finally
            {
                impl.RemoveClientCredentialsFromContext();
            }
        }

        /// <summary>
        /// Identifies the order by its integer id. The overload below takes an order object
        /// instead; both share the same credential handling and differ only in which implementation
        /// overload they reach.
        /// </summary>
        [DebuggerNonUserCode()]
        public void ReceiveAllItems(
             SecurityCredentials credentials
            , DBSession session
            , int purchaseOrderId)
        {
            try
            {
                this.impl.SetClientCredentialsInContext(credentials);

                impl.ReceiveAllItems(
                 session
                , purchaseOrderId);
            }
            finally
            {
                impl.RemoveClientCredentialsFromContext();
            }
        }

        /// <summary>
        /// Chosen by overload resolution when a PurchaseOrder is passed. The name
        /// lockedPurchaseOrder is not enforced here, so any order object reaches the
        /// implementation.
        /// </summary>
        [DebuggerNonUserCode()]
        public void ReceiveAllItems(
             SecurityCredentials credentials
            , DBSession session
            , PurchaseOrder lockedPurchaseOrder)
        {
            try
            {
                this.impl.SetClientCredentialsInContext(credentials);

                impl.ReceiveAllItems(
                 session
                , lockedPurchaseOrder);
            }
            finally
            {
                impl.RemoveClientCredentialsFromContext();
            }
        }

        /// <summary>
        /// The received count is forwarded without a range check, so zero or negative values reach
        /// the implementation as they are.
        /// </summary>
        [DebuggerNonUserCode()]
        public void Receive(
             SecurityCredentials credentials
            , DBSession session
            , LineItem lineItem
            , int numberOfItemsReceived)
        {
            try
            {
                this.impl.SetClientCredentialsInContext(credentials);

                impl.Receive(
                 session
                , lineItem
                , numberOfItemsReceived);
            }
            finally
            {
                impl.RemoveClientCredentialsFromContext();
            }
        }

        /// <summary>
        /// Returns the implementation's yes-or-no answer for the line item. FindAssociatedTitleIds
        /// below returns the matching ids for the same kind of input.
        /// </summary>
        [DebuggerNonUserCode()]
        public bool IsAssociatedWithTitle(
             SecurityCredentials credentials
            , DBSession session
            , LineItem lineItem)
        {
            try
            {
                this.impl.SetClientCredentialsInContext(credentials);

                return impl.IsAssociatedWithTitle(
                 session
                , lineItem);
            }
            finally
            {
                impl.RemoveClientCredentialsFromContext();
            }
        }

        /// <summary>
        /// The IList returned is the implementation's own object, handed back without being copied
        /// or wrapped by this layer.
        /// </summary>
        [DebuggerNonUserCode()]
        public IList FindAssociatedTitleIds(
             SecurityCredentials credentials
            , DBSession session
            , LineItem lineItem)
        {
            try
            {
                this.impl.SetClientCredentialsInContext(credentials);

                return impl.FindAssociatedTitleIds(
                 session
                , lineItem);
            }
            finally
            {
                impl.RemoveClientCredentialsFromContext();
            }
        }

        /// <summary>
        /// numCopies and copyLineItems pass through unchanged; for example, a call with numCopies 3
        /// forwards 3. The contents of the returned IdCollection depend entirely on the
        /// implementation.
        /// </summary>
        [DebuggerNonUserCode()]
        public IdCollection CopyPurchaseOrder(
             SecurityCredentials credentials
            , DBSession session
            , int purchaseOrderId
            , int numCopies
            , bool copyLineItems)
        {
            try
            {
                this.impl.SetClientCredentialsInContext(credentials);

                return impl.CopyPurchaseOrder(
                 session
                , purchaseOrderId
                , numCopies
                , copyLineItems);
            }
            finally
            {
                impl.RemoveClientCredentialsFromContext();
            }
        }

        /// <summary>
        /// Same as the id-based copy above but starting from an order object. Both overloads return
        /// the implementation's collection directly.
        /// </summary>
        [DebuggerNonUserCode()]
        public IdCollection CopyPurchaseOrder(
             SecurityCredentials credentials
            , DBSession session
            , PurchaseOrder lockedPurchaseOrder
            , int numCopies
            , bool copyLineItems)
        {
            try
            {
                this.impl.SetClientCredentialsInContext(credentials);

                return impl.CopyPurchaseOrder(
                 session
                , lockedPurchaseOrder
                , numCopies
                , copyLineItems);
            }
            finally
            {
                impl.RemoveClientCredentialsFromContext();
            }
        }

        /// <summary>
        /// Obtains message content for the given order from the implementation. Nothing in this
        /// wrapper sends the message.
        /// </summary>
        [DebuggerNonUserCode()]
        public TrackIt.Core.BOM.Notification.Message CreateNotificationMessageContent(
             SecurityCredentials credentials
            , DBSession session
            , PurchaseOrder purchaseOrder)
        {
            try
            {
                this.impl.SetClientCredentialsInContext(credentials);

                return impl.CreateNotificationMessageContent(
                 session
                , purchaseOrder);
            }
            finally
            {
                impl.RemoveClientCredentialsFromContext();
            }
        }

        /// <summary>
        /// Single-order delete with no return value. Any failure reaches the caller only as an
        /// exception, after the finally has cleared the credentials.
        /// </summary>
        [DebuggerNonUserCode()]
        public void DeletePurchaseOrder(
             SecurityCredentials credentials
            , DBSession session
            , PurchaseOrder purchaseOrder)
        {
            try
            {
                this.impl.SetClientCredentialsInContext(credentials);

                impl.DeletePurchaseOrder(
                 session
                , purchaseOrder);
            }
            finally
            {
                impl.RemoveClientCredentialsFromContext();
            }
        }

        /// <summary>
        /// Batch counterpart taking a collection of ids. The implementation's
        /// DeletePurchaseOrdersOutcome is returned as is, with no inspection here.
        /// </summary>
        [DebuggerNonUserCode()]
        public DeletePurchaseOrdersOutcome DeletePurchaseOrders(
             SecurityCredentials credentials
            , DBSession session
            , IdCollection ids)
        {
            try
            {
                this.impl.SetClientCredentialsInContext(credentials);

                return impl.DeletePurchaseOrders(
                 session
                , ids);
            }
            finally
            {
                impl.RemoveClientCredentialsFromContext();
            }
        }

        /// <summary>
        /// Takes no DBSession. The order and the destination address string are forwarded
        /// unchanged, and the implementation's built message is returned.
        /// </summary>
        [DebuggerNonUserCode()]
        public TrackIt.Core.BOM.Notification.Message BuildPurchaseOrderEmail(
             SecurityCredentials credentials
            , PurchaseOrder purchaseOrder
            , string toAddress)
        {
            try
            {
                this.impl.SetClientCredentialsInContext(credentials);

                return impl.BuildPurchaseOrderEmail(
                 purchaseOrder
                , toAddress);
            }
            finally
            {
                impl.RemoveClientCredentialsFromContext();
            }
        }

        /// <summary>
        /// Returns a SearchHandler of the kind GetPurchasingSearchResults takes. When a caller
        /// chains the two, each call sets and clears the credentials on its own, so nothing stays
        /// in context between them.
        /// </summary>
        [DebuggerNonUserCode()]
        public SearchHandler SearchPurchasing(
             SecurityCredentials credentials
            , DBSession session
            , string searchTerms)
        {
            try
            {
                this.impl.SetClientCredentialsInContext(credentials);

                return impl.SearchPurchasing(
                 session
                , searchTerms);
            }
            finally
            {
                impl.RemoveClientCredentialsFromContext();
            }
        }

        [DebuggerNonUserCode()]
        public DataSet GetPurchasingSearchResults(
            SecurityCredentials credentials
            , DBSession session
            , SearchHandler searchHandler)
        {
            try
            {
                this.impl.SetClientCredentialsInContext(credentials);

                return impl.GetPurchasingSearchResults(
                 session
                , searchHandler);
            }
            finally
            {
                impl.RemoveClientCredentialsFromContext();
            }
        }

        #endregion // Impl Method Handlers

        #region CRUD Method Handlers

        /// <summary>
        /// The object o is handed over and the implementation's returned PurchaseOrder is passed
        /// back. Whether that is the same instance or a new one is up to the implementation.
        /// </summary>
        [DebuggerNonUserCode()]
        public PurchaseOrder CreatePurchaseOrder(
            SecurityCredentials credentials
          , DBSession session
          , PurchaseOrder o)
        {
            try
            {
                this.impl.SetClientCredentialsInContext(credentials);
                return impl.CreatePurchaseOrder(session, o);
            }
            finally
            {
                impl.RemoveClientCredentialsFromContext();
            }
        }

        /// <summary>
        /// Returns nothing, so a successful persist is signalled only by the absence of an
        /// exception.
        /// </summary>
        [DebuggerNonUserCode()]
        public void PersistPurchaseOrder(
            SecurityCredentials credentials
          , DBSession session
          , PurchaseOrder o)
        {
            try
            {
                this.impl.SetClientCredentialsInContext(credentials);
                impl.PersistPurchaseOrder(session, o);
            }
            finally
            {
                impl.RemoveClientCredentialsFromContext();
            }
        }

        /// <summary>
        /// The id is typed as object and forwarded untouched, so any check of its type or value
        /// happens only in the implementation.
        /// </summary>
        [DebuggerNonUserCode()]
        public PurchaseOrder GetPurchaseOrder(
            SecurityCredentials credentials
          , DBSession session
          , object id)
        {
            try
            {
                this.impl.SetClientCredentialsInContext(credentials);
                return impl.GetPurchaseOrder(session, id);
            }
            finally
            {
                impl.RemoveClientCredentialsFromContext();
            }
        }

        /// <summary>
        /// Overload that adds obtainLock and passes the flag straight through. LockPurchaseOrder
        /// and UnlockPurchaseOrder below use the same credential pattern for explicit locking.
        /// </summary>
        [DebuggerNonUserCode()]
        public PurchaseOrder GetPurchaseOrder(
            SecurityCredentials credentials
          , DBSession session
          , object id
          , bool obtainLock)
        {
            try
            {
                this.impl.SetClientCredentialsInContext(credentials);
                return impl.GetPurchaseOrder(session, id, obtainLock);
            }
            finally
            {
                impl.RemoveClientCredentialsFromContext();
            }
        }

        /// <summary>
        /// Converts a PurchaseOrderInfo into a PurchaseOrder through the implementation. The
        /// LineItemInfo overload further down follows the same shape for line items.
        /// </summary>
        [DebuggerNonUserCode()]
        public PurchaseOrder Convert(
            SecurityCredentials credentials
          , DBSession session
          , PurchaseOrderInfo info)
        {
            try
            {
                this.impl.SetClientCredentialsInContext(credentials);
                return impl.Convert(session, info);
            }
            finally
            {
                impl.RemoveClientCredentialsFromContext();
            }
        }

        /// <summary>
        /// The two GetAll handlers for orders differ only in returning full orders or info objects.
        /// Both forward just the session.
        /// </summary>
        [DebuggerNonUserCode()]
        public PurchaseOrderCollection GetAllPurchaseOrders(
            SecurityCredentials credentials
          , DBSession session)
        {
            try
            {
                this.impl.SetClientCredentialsInContext(credentials);
                return impl.GetAllPurchaseOrders(session);
            }
            finally
            {
                impl.RemoveClientCredentialsFromContext();
            }
        }

        [DebuggerNonUserCode()]
        public PurchaseOrderInfoCollection GetAllPurchaseOrderInfos(
            SecurityCredentials credentials
          , DBSession session)
        {
            try
            {
                this.impl.SetClientCredentialsInContext(credentials);
                return impl.GetAllPurchaseOrderInfos(session);
            }
            finally
            {
                impl.RemoveClientCredentialsFromContext();
            }
        }

        [DebuggerNonUserCode()]
        public PurchaseOrderInfo GetPurchaseOrderInfo(
            SecurityCredentials credentials
          , DBSession session
          , object id)
        {
            try
            {
                this.impl.SetClientCredentialsInContext(credentials);
                return impl.GetPurchaseOrderInfo(session, id);
            }
            finally
            {
                impl.RemoveClientCredentialsFromContext();
            }
        }

        /// <summary>
        /// The lock result is returned directly. This layer keeps no record of which objects it
        /// locked, so pairing each Lock with an Unlock is up to the caller.
        /// </summary>
        [DebuggerNonUserCode()]
        public bool LockPurchaseOrder(
            SecurityCredentials credentials
          , DBSession session
          , PurchaseOrder lockableObject)
        {
            try
            {
                this.impl.SetClientCredentialsInContext(credentials);
                return impl.LockPurchaseOrder(session, lockableObject);
            }
            finally
            {
                impl.RemoveClientCredentialsFromContext();
            }
        }

        [DebuggerNonUserCode()]
        public bool UnlockPurchaseOrder(
            SecurityCredentials credentials
          , DBSession session
          , PurchaseOrder lockableObject)
        {
            try
            {
                this.impl.SetClientCredentialsInContext(credentials);
                return impl.UnlockPurchaseOrder(session, lockableObject);
            }
            finally
            {
                impl.RemoveClientCredentialsFromContext();
            }
        }

        /// <summary>
        /// The line item handlers mirror the order handlers above one to one: each sets
        /// credentials, forwards the session and argument, and clears the credentials in finally.
        /// </summary>
        [DebuggerNonUserCode()]
        public LineItem CreateLineItem(
            SecurityCredentials credentials
          , DBSession session
          , LineItem o)
        {
            try
            {
                this.impl.SetClientCredentialsInContext(credentials);
                return impl.CreateLineItem(session, o);
            }
            finally
            {
                impl.RemoveClientCredentialsFromContext();
            }
        }

        [DebuggerNonUserCode()]
        public void PersistLineItem(
            SecurityCredentials credentials
          , DBSession session
          , LineItem o)
        {
            try
            {
                this.impl.SetClientCredentialsInContext(credentials);
                impl.PersistLineItem(session, o);
            }
            finally
            {
                impl.RemoveClientCredentialsFromContext();
            }
        }

        [DebuggerNonUserCode()]
        public LineItem GetLineItem(
            SecurityCredentials credentials
          , DBSession session
          , object id)
        {
            try
            {
                this.impl.SetClientCredentialsInContext(credentials);
                return impl.GetLineItem(session, id);
            }
            finally
            {
                impl.RemoveClientCredentialsFromContext();
            }
        }

        [DebuggerNonUserCode()]
        public LineItem Convert(
            SecurityCredentials credentials
          , DBSession session
          , LineItemInfo info)
        {
            try
            {
                this.impl.SetClientCredentialsInContext(credentials);
                return impl.Convert(session, info);
            }
            finally
            {
                impl.RemoveClientCredentialsFromContext();
            }
        }

        [DebuggerNonUserCode()]
        public LineItemCollection GetAllLineItems(
            SecurityCredentials credentials
          , DBSession session)
        {
            try
            {
                this.impl.SetClientCredentialsInContext(credentials);
                return impl.GetAllLineItems(session);
            }
            finally
            {
                impl.RemoveClientCredentialsFromContext();
            }
        }

        [DebuggerNonUserCode()]
        public LineItemInfoCollection GetAllLineItemInfos(
            SecurityCredentials credentials
          , DBSession session)
        {
            try
            {
                this.impl.SetClientCredentialsInContext(credentials);
                return impl.GetAllLineItemInfos(session);
            }
            finally
            {
                impl.RemoveClientCredentialsFromContext();
            }
        }

        [DebuggerNonUserCode()]
        public LineItemInfo GetLineItemInfo(
            SecurityCredentials credentials
          , DBSession session
          , object id)
        {
            try
            {
                this.impl.SetClientCredentialsInContext(credentials);
                return impl.GetLineItemInfo(session, id);
            }
            finally
            {
                impl.RemoveClientCredentialsFromContext();
            }
        }

        /// <summary>
        /// Looks up line items by order number string rather than by id. The string is forwarded
        /// with no null or empty check.
        /// </summary>
        [DebuggerNonUserCode()]
        public LineItemCollection GetLineItems(
             SecurityCredentials credentials
           , DBSession session
           , string purchaseOrderNumber)
        {
            try
            {
                this.impl.SetClientCredentialsInContext(credentials);
                return impl.GetLineItems(
                    session
                    , purchaseOrderNumber);
            }
            finally
            {
                impl.RemoveClientCredentialsFromContext();
            }
        }

        /// <summary>
        /// Returns a collection rather than a single order, so one number can yield zero, one or
        /// several orders, depending on what the implementation finds.
        /// </summary>
        [DebuggerNonUserCode()]
        public PurchaseOrderCollection GetPurchaseOrderByNumber(
             SecurityCredentials credentials
           , DBSession session
           , string purchaseOrderNumber)
        {
            try
            {
                this.impl.SetClientCredentialsInContext(credentials);
                return impl.GetPurchaseOrderByNumber(
                    session
                    , purchaseOrderNumber);
            }
            finally
            {
                impl.RemoveClientCredentialsFromContext();
            }
        }

        /// <summary>
        /// Same number-based lookup pattern, returning the implementation's
        /// SoftwareLicenseCollection unchanged.
        /// </summary>
        [DebuggerNonUserCode()]
        public SoftwareLicenseCollection FindSoftwareLicenses(
             SecurityCredentials credentials
           , DBSession session
           , string purchaseOrderNumber)
        {
            try
            {
                this.impl.SetClientCredentialsInContext(credentials);
                return impl.FindSoftwareLicenses(
                    session
                    , purchaseOrderNumber);
            }
            finally
            {
                impl.RemoveClientCredentialsFromContext();
            }
        }

        #endregion // CRUD Method Handlers

        #region IInstance Members

        //
        // This implementation is referred for all other 
        // secure private instances delegated by this class. 
        // This implementation is borrowed by the returned instance as well.
        //
        public InstanceInformation GetInstanceInformation()
        {
            // Unlike the handlers, this call sets no credentials and has no try/finally. After
            // Dispose it throws NullReferenceException, because impl is null.
            return impl.GetInstanceInformation();
        }

        /// <summary>
        /// The null check makes a second call a no-op. Only a NonstaticSingleton implementation
        /// gets its OnDispose call; for other creation strategies the reference is dropped without
        /// notifying the implementation.
        /// </summary>
        public void Dispose()
        {
            if (impl != null)
            {
                // Give a chance to the original to clean up.
                //
                if (impl.CreationStrategyType == InstanceCreationStrategyType.NonstaticSingleton)
                    impl.OnDispose();

                // Clearing the field ends this wrapper's use. Later handler calls fail with
                // NullReferenceException, while OnReinit, OnRegister and OnRelease become silent
                // no-ops.
                impl = null;
            }
        }

        /// <summary>
        /// Does nothing. The init data is not forwarded to the implementation, unlike OnReinit
        /// below.
        /// </summary>
        public void OnInit(object initData)
        {
        }

        /// <summary>
        /// Forwards reinit data only while impl is set, so after Dispose this call has no effect.
        /// </summary>
        public void OnReinit(object initData)
        {
            if (impl != null)
                impl.OnReinit(initData);
        }

        public void OnRegister()
        {
            if (impl != null)
                impl.OnRegister();
        }

        /// <summary>
        /// Routes the lifecycle dispose through Dispose, so the NonstaticSingleton check and the
        /// null check apply to both entry points.
        /// </summary>
        public void OnDispose()
        {
            this.Dispose();
        }

        /// <summary>
        /// Forwards release only while impl is set. Unlike Dispose, this does not clear the field,
        /// so the wrapper keeps its reference afterwards.
        /// </summary>
        public void OnRelease()
        {
            if (impl != null)
                impl.OnRelease();
        }

        #endregion // IInstance Members

    } // End of PurchasingSecure
} // End of PurchasingSecure.cs

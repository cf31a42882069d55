/*
 * Gives empty virtual hooks in Pre and Post pairs. There is one pair for each service method of
 * Purchasing, and one for each overload, and each hook takes that method's own arguments. A
 * subclass overrides only the hooks it needs, and the rest stay no-ops. Post hooks get the same
 * arguments as Pre hooks but never the call's return value. An override that wants the outcome
 * must look at the objects it was given. The class holds no fields.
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

namespace TrackIt.Business.Purchasing
{
    /// <summary>
    /// Told before and after each service call of the wrapper, with the call's arguments. Every
    /// method does nothing here: a caller overrides those it needs and sets the wrapper's Observer.
    /// </summary>
    public abstract class AbstractPurchasingObserver
    {
        /// <summary>
        /// Both hooks get only the session, and the number that the call produces is not passed to
        /// the Post hook.
        /// </summary>
        public virtual void PreGetNextPurchaseOrderNumber(DBSession session)
        {
        }

        public virtual void PostGetNextPurchaseOrderNumber(DBSession session)
        {
        }

        /// <summary>
        /// useMetadataDefaultValues reaches the hook as the caller gave it; Program, for example,
        /// passes false.
        /// </summary>
        public virtual void PreBuildPurchaseOrder(DBSession session, bool useMetadataDefaultValues)
        {
        }

        public virtual void PostBuildPurchaseOrder(DBSession session, bool useMetadataDefaultValues)
        {
        }

        /// <summary>
        /// oldPurchaseOrderNumber comes alongside lockedPurchaseOrder, so an override can see the
        /// previous number next to the order carrying the new one.
        /// </summary>
        public virtual void PreSetPurchaseOrderNumber(DBSession session, PurchaseOrder lockedPurchaseOrder, string oldPurchaseOrderNumber)
        {
        }

        public virtual void PostSetPurchaseOrderNumber(DBSession session, PurchaseOrder lockedPurchaseOrder, string oldPurchaseOrderNumber)
        {
        }

        /// <summary>
        /// This pair and the email pair are the only hooks with no session argument, matching
        /// CalculateTotal and BuildPurchaseOrderEmail, which take none.
        /// </summary>
        public virtual void PreCalculateTotal(PurchaseOrder lockedPurchaseOrder)
        {
        }

        public virtual void PostCalculateTotal(PurchaseOrder lockedPurchaseOrder)
        {
        }

        /// <summary>
        /// ReceiveAllItems has two overloads, one by id and one by order object, and each has its
        /// own hook pair. An observer meant for both must override all four methods.
        /// </summary>
        public virtual void PreReceiveAllItems(DBSession session, int purchaseOrderId)
        {
        }

        public virtual void PostReceiveAllItems(DBSession session, int purchaseOrderId)
        {
        }

        public virtual void PreReceiveAllItems(DBSession session, PurchaseOrder lockedPurchaseOrder)
        {
        }

        public virtual void PostReceiveAllItems(DBSession session, PurchaseOrder lockedPurchaseOrder)
        {
        }

        /// <summary>
        /// The base hooks make no check here, so a zero or negative numberOfItemsReceived reaches
        /// an override as given.
        /// </summary>
        public virtual void PreReceive(DBSession session, LineItem lineItem, int numberOfItemsReceived)
        {
        }

        public virtual void PostReceive(DBSession session, LineItem lineItem, int numberOfItemsReceived)
        {
        }

        /// <summary>
        /// IsAssociatedWithTitle and FindAssociatedTitleIds are observed with the line item only;
        /// the bool and the id list they return are not handed to the Post hooks.
        /// </summary>
        public virtual void PreIsAssociatedWithTitle(DBSession session, LineItem lineItem)
        {
        }

        public virtual void PostIsAssociatedWithTitle(DBSession session, LineItem lineItem)
        {
        }

        public virtual void PreFindAssociatedTitleIds(DBSession session, LineItem lineItem)
        {
        }

        public virtual void PostFindAssociatedTitleIds(DBSession session, LineItem lineItem)
        {
        }

        /// <summary>
        /// Like ReceiveAllItems, CopyPurchaseOrder is observed through two overloads, by id and by
        /// order. The new ids it returns are not given to the Post hooks.
        /// </summary>
        public virtual void PreCopyPurchaseOrder(DBSession session, int purchaseOrderId, int numCopies, bool copyLineItems)
        {
        }

        public virtual void PostCopyPurchaseOrder(DBSession session, int purchaseOrderId, int numCopies, bool copyLineItems)
        {
        }

        public virtual void PreCopyPurchaseOrder(DBSession session, PurchaseOrder lockedPurchaseOrder, int numCopies, bool copyLineItems)
        {
        }

        public virtual void PostCopyPurchaseOrder(DBSession session, PurchaseOrder lockedPurchaseOrder, int numCopies, bool copyLineItems)
        {
        }

        public virtual void PreCreateNotificationMessageContent(DBSession session, PurchaseOrder purchaseOrder)
        {
        }

        public virtual void PostCreateNotificationMessageContent(DBSession session, PurchaseOrder purchaseOrder)
        {
        }

        /// <summary>
        /// The single and batch deletes have separate pairs, so an observer of deletions must
        /// override both. The batch Post hook does not receive the DeletePurchaseOrdersOutcome, so
        /// it cannot tell which ids failed.
        /// </summary>
        public virtual void PreDeletePurchaseOrder(DBSession session, PurchaseOrder purchaseOrder)
        {
        }

        public virtual void PostDeletePurchaseOrder(DBSession session, PurchaseOrder purchaseOrder)
        {
        }

        public virtual void PreDeletePurchaseOrders(DBSession session, IdCollection ids)
        {
        }

        public virtual void PostDeletePurchaseOrders(DBSession session, IdCollection ids)
        {
        }

        /// <summary>
        /// toAddress is the only recipient detail passed, and there is no session, as
        /// BuildPurchaseOrderEmail takes none.
        /// </summary>
        public virtual void PreBuildPurchaseOrderEmail(PurchaseOrder purchaseOrder, string toAddress)
        {
        }

        public virtual void PostBuildPurchaseOrderEmail(PurchaseOrder purchaseOrder, string toAddress)
        {
        }

        public virtual void PreSearchPurchasing(DBSession session, string searchTerms)
        {
        }

        public virtual void PostSearchPurchasing(DBSession session, string searchTerms)
        {
        }

        /// <summary>
        /// The search is observed in two steps. SearchPurchasing is seen with the terms, and
        /// GetPurchasingSearchResults with a SearchHandler, the type that SearchPurchasing returns.
        /// </summary>
        public virtual void PreGetPurchasingSearchResults(DBSession session, SearchHandler searchHandler)
        {
        }

        public virtual void PostGetPurchasingSearchResults(DBSession session, SearchHandler searchHandler)
        {
        }

        /// <summary>
        /// o is the order the caller passed. The order that CreatePurchaseOrder returns, which
        /// Program keeps in place of its own, is not given to the Post hook.
        /// </summary>
        public virtual void PreCreatePurchaseOrder(DBSession session, PurchaseOrder o)
        {
        }

        public virtual void PostCreatePurchaseOrder(DBSession session, PurchaseOrder o)
        {
        }

        public virtual void PrePersistPurchaseOrder(DBSession session, PurchaseOrder o)
        {
        }

        public virtual void PostPersistPurchaseOrder(DBSession session, PurchaseOrder o)
        {
        }

        /// <summary>
        /// id is typed object, as on the service method, so an override that needs a number must
        /// cast it itself.
        /// </summary>
        public virtual void PreGetPurchaseOrder(DBSession session, object id)
        {
        }

        public virtual void PostGetPurchaseOrder(DBSession session, object id)
        {
        }

        /// <summary>
        /// The overload with obtainLock has its own pair, so overriding only the two-argument pair
        /// misses lookups made with obtainLock.
        /// </summary>
        public virtual void PreGetPurchaseOrder(DBSession session, object id, bool obtainLock)
        {
        }

        public virtual void PostGetPurchaseOrder(DBSession session, object id, bool obtainLock)
        {
        }

        /// <summary>
        /// The Convert hooks are overloaded on PurchaseOrderInfo and LineItemInfo, and C# picks the
        /// pair by the static type of info.
        /// </summary>
        public virtual void PreConvert(DBSession session, PurchaseOrderInfo info)
        {
        }

        public virtual void PostConvert(DBSession session, PurchaseOrderInfo info)
        {
        }

        public virtual void PreGetAllPurchaseOrders(DBSession session)
        {
        }

        public virtual void PostGetAllPurchaseOrders(DBSession session)
        {
        }

        public virtual void PreGetAllPurchaseOrderInfos(DBSession session)
        {
        }

        public virtual void PostGetAllPurchaseOrderInfos(DBSession session)
        {
        }

        public virtual void PreGetPurchaseOrderInfo(DBSession session, object id)
        {
        }

        public virtual void PostGetPurchaseOrderInfo(DBSession session, object id)
        {
        }

        /// <summary>
        /// Lock and unlock hooks get the order but not the bool result, so a Post hook cannot tell
        /// whether the lock was taken or released.
        /// </summary>
        public virtual void PreLockPurchaseOrder(DBSession session, PurchaseOrder lockableObject)
        {
        }

        public virtual void PostLockPurchaseOrder(DBSession session, PurchaseOrder lockableObject)
        {
        }

        public virtual void PreUnlockPurchaseOrder(DBSession session, PurchaseOrder lockableObject)
        {
        }

        public virtual void PostUnlockPurchaseOrder(DBSession session, PurchaseOrder lockableObject)
        {
        }

        /// <summary>
        /// The line item hooks repeat the purchase order set: create, persist, get by id, convert,
        /// get all and the info forms.
        /// </summary>
        public virtual void PreCreateLineItem(DBSession session, LineItem o)
        {
        }

        public virtual void PostCreateLineItem(DBSession session, LineItem o)
        {
        }

        public virtual void PrePersistLineItem(DBSession session, LineItem o)
        {
        }

        public virtual void PostPersistLineItem(DBSession session, LineItem o)
        {
        }

        public virtual void PreGetLineItem(DBSession session, object id)
        {
        }

        public virtual void PostGetLineItem(DBSession session, object id)
        {
        }

        public virtual void PreConvert(DBSession session, LineItemInfo info)
        {
        }

        public virtual void PostConvert(DBSession session, LineItemInfo info)
        {
        }

        public virtual void PreGetAllLineItems(DBSession session)
        {
        }

        public virtual void PostGetAllLineItems(DBSession session)
        {
        }

        public virtual void PreGetAllLineItemInfos(DBSession session)
        {
        }

        public virtual void PostGetAllLineItemInfos(DBSession session)
        {
        }

        public virtual void PreGetLineItemInfo(DBSession session, object id)
        {
        }

        public virtual void PostGetLineItemInfo(DBSession session, object id)
        {
        }

        /// <summary>
        /// These last three pairs, for GetLineItems, GetPurchaseOrderByNumber and
        /// FindSoftwareLicenses, identify the order by its number string rather than by id.
        /// </summary>
        public virtual void PreGetLineItems(DBSession session, string purchaseOrderNumber)
        {
        }

        public virtual void PostGetLineItems(DBSession session, string purchaseOrderNumber)
        {
        }

        public virtual void PreGetPurchaseOrderByNumber(DBSession session, string purchaseOrderNumber)
        {
        }

        public virtual void PostGetPurchaseOrderByNumber(DBSession session, string purchaseOrderNumber)
        {
        }

        public virtual void PreFindSoftwareLicenses(DBSession session, string purchaseOrderNumber)
        {
        }

        public virtual void PostFindSoftwareLicenses(DBSession session, string purchaseOrderNumber)
        {
        }
    }
}

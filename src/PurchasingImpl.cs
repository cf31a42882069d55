/*
 * Builds, copies, receives, deletes and searches purchase orders, and exposes thin wrappers over
 * the purchase order and line item data-access objects. Receiving a line item reaches into
 * software licensing and inventory: it finds the product relationship for the line item, locks the
 * first associated software title to add licenses, and creates inventory items that are then moved
 * to unassigned. Methods that take a purchase order id retrieve it with a lock, do the work and
 * release the lock, while overloads that take an already locked order leave locking to the caller.
 * Attachments live in file storage under the order id, so copy and delete handle them next to the
 * database rows. Per-thread client credentials and lazily created component credentials are kept
 * as instance state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;

using TrackIt.Business.Inventory;
using TrackIt.Core.BOM;
using TrackIt.Core.BOM.Administration;
using TrackIt.Core.BOM.Common;
using TrackIt.Core.BOM.Inventory;
using TrackIt.Core.BOM.Notification;
using TrackIt.Core.BOM.Purchasing;
using TrackIt.Core.BOM.SoftwareLicensing;
using TrackIt.Core.Configuration;
using TrackIt.Core.Credential;
using TrackIt.Core.DAO;
using TrackIt.Core.DAO.Inventory;
using TrackIt.Core.DAO.Purchasing;
using TrackIt.Core.DAO.SoftwareLicensing;
using TrackIt.Core.DataAccess;
using TrackIt.Core.FileStorage;
using TrackIt.Core.Localization;
using TrackIt.Core.Search;
using TrackIt.Core.Security;
using TrackIt.Framework.Component;
using TrackIt.Framework.ErrorHandling;
using TrackIt.Utility.Common;
using TrackIt.Utility.Common.Logging;
using TrackIt.Utility.Encryption;

using Log = TrackIt.Utility.Common.Logging.Log;
using SoftwareLicensing = TrackIt.Business.SoftwareLicensing;
using TrackIt.Core.DAO.Common;

namespace TrackIt.Business.Purchasing
{
    namespace PurchasingImpl
    {
        /// <summary>
        /// Sealed implementation of the abstract Purchasing service; the lifecycle members satisfy
        /// IComponentImpl. Work methods take the caller's DBSession, and instance state is limited
        /// to the init flag, the two kinds of credentials, the observer and the creation strategy
        /// type.
        /// </summary>
        internal sealed class PurchasingImpl : Purchasing, IComponentImpl
        {
            /// <summary>
            /// Identifier handed to GetNextGeneratedId; GetNextPurchaseOrderNumber draws every
            /// generated order number from this one sequence.
            /// </summary>
            private static readonly string PurchaseOrderNumberTableIdentifier = "PURCHASE.PONUM";
            /// <summary>
            /// Union query: the first branch returns orders that own a matched line item, joined on
            /// PONUM, and the second returns directly matched orders. {0} takes line item ids and
            /// {1} order ids, each a comma list from GetIdSearchString that starts with -1, so
            /// neither IN list is ever empty.
            /// </summary>
            private static readonly string PurchasingSearchResultsQueryString = "select * from PURCHASE p where p.Id in (  select p.Id from PURCHASE p  join POITEM pi on pi.PONUM = p.PONUM  where pi.POITEM_ID in ({0})  union  select p.Id from PURCHASE p where p.Id in ({1}) )";
            /// <summary>
            /// Search name put on every handler that SearchPurchasing creates.
            /// </summary>
            private static readonly string PurchasingSearchName = "Purchasing";
            /// <summary>
            /// Used both as the search result key for directly matched orders and as the name of
            /// the DataSet table returned by GetPurchasingSearchResults.
            /// </summary>
            private static readonly string PurchaseOrderTable = "PURCHASE";
            /// <summary>
            /// Search result key whose identifiers are line item ids; they fill the {0} slot of the
            /// query.
            /// </summary>
            private static readonly string LineItemTable = "POITEM";

            /// <summary>
            /// BuildPurchaseOrderEmail passes this length, the line limit below and the ellipsis to
            /// StringUtility.Shorten when it puts the order comment into the subject.
            /// </summary>
            private const int MaxEmailSubjectCommentLength = 30;
            private const int MaxEmailSubjectLines = 1;
            /// <summary>
            /// Marker that Shorten receives for a cut comment; CreateNotificationMessageContent
            /// also uses it as the whole subject and the whole body.
            /// </summary>
            private const string Ellipsis = "...";

            /// <summary>
            /// Set by OnInit and cleared by OnReinit, so a second OnInit returns without work.
            /// </summary>
            private bool _isInitialized = false;

            /// <summary>
            /// Filled by GetComponentCredentials on its first call and returned as is on later
            /// calls.
            /// </summary>
            private SecurityCredentials _generatedComponentCredentials;

            /// <summary>
            /// Client credentials per thread, keyed by SystemUtility.CurrentThreadId. Every read
            /// and write in the three context methods goes through ContextMapLock, since Dictionary
            /// does not support concurrent writers.
            /// </summary>
            private Dictionary<int, SecurityCredentials> ThreadingContextMap = new Dictionary<int, SecurityCredentials>();
            /// <summary>
            /// Monitor object that serialises Get, Set and Remove on the context map.
            /// </summary>
            private Object ContextMapLock = new Object();

            #region Instance Purchasing Functionality Implementation

            /// <summary>
            /// Asks the data layer for the next id in the PURCHASE.PONUM sequence inside the
            /// caller's session. The -1 start value is replaced by whatever the call returns, and
            /// an exception from the call propagates. BuildPurchaseOrder calls this when
            /// auto-increment is on, and CopyPurchaseOrder calls it once per copy.
            /// </summary>
            public override int GetNextPurchaseOrderNumber(DBSession session)
            {
                /*
                 * return the next purchase order number - -1 means that the next number was not obtained
                 */
                int nextNumber = -1;

                /*
                 * get the data access instance
                 */
                using (DataAccess dbConnection = DataAccessFactory.GetInstance())
                {
                    /*
                     * get the next purchase order number
                     */
                    nextNumber = dbConnection.GetNextGeneratedId(session, PurchaseOrderNumberTableIdentifier);
                }

                /*
                 * return the next purchase order number
                 */
                return nextNumber;
            }

            /// <summary>
            /// Creates an unsaved order filled from configuration first and then, if asked, from
            /// localized metadata defaults. For number, bill-to, ship-to and tax rate the
            /// configured value wins: the metadata default is used only when the configured value
            /// is blank or missing. Other fields take the metadata default directly.
            /// </summary>
            public override PurchaseOrder BuildPurchaseOrder(DBSession session, bool useMetadataDefaultValues)
            {
                /*
                 * Create a new purchase order
                 */
                PurchaseOrder newOrder = new PurchaseOrder();

                /*
                 * generate a new purchase order number based on preferences
                 */
                if (Purchasing.ConfigurationManager.PurchaseOrderNumberingConfiguration.AutoIncrementPurchaseOrders)
                {
                    // The number is only set here when auto-increment is on; otherwise it stays
                    // empty, and the PONUM metadata default further down may fill it.
                    newOrder.Number = GetNextPurchaseOrderNumber(session).ToString();
                }

                /*
                 * get the bill + ship to addresses configuration
                 */
                PurchasingBillToShipToAddressesConfiguration billShipToConfig =
                   Purchasing.ConfigurationManager.PurchasingBillToShipToAddressesConfiguration;

                /*
                 * Get the bill to info object
                 */
                PurchaseOrderBillingInfo billToInfo = newOrder.BillingInformation;

                /*
                * set the bill to info
                */
                billToInfo.BillTo = billShipToConfig.BillToAddress1 + Environment.NewLine +
                   billShipToConfig.BillToAddress2 + Environment.NewLine +
                   billShipToConfig.BillToAddress3 + Environment.NewLine +
                   billShipToConfig.BillToAddress4;

                /*
                * Get the ship to info object
                */
                PurchaseOrderShippingInfo shipToInfo = newOrder.ShippingInformation;

                /*
                 * set the ship to info
                 */
                shipToInfo.ShipTo = billShipToConfig.ShipToAddress1 + Environment.NewLine +
                   billShipToConfig.ShipToAddress2 + Environment.NewLine +
                   billShipToConfig.ShipToAddress3 + Environment.NewLine +
                   billShipToConfig.ShipToAddress4;

                /*
                 * set the tax rate based on the configuration
                 */
                newOrder.BillingInformation.TaxRate = Purchasing.ConfigurationManager.PurchasingSalesTaxConfiguration.POTaxRate;

                // Each check below reuses the one localizedMetadata and reads DefaultValue only
                // after HasDefaultValue returned true for that label. A default that cannot be
                // parsed leaves its field untouched instead of raising an error.
                if (useMetadataDefaultValues)
                {

                    // Defaults come from the default localizer; the session is not consulted for
                    // them.
                    ILocalizer localizer = Localization.GetDefaultLocalizer();

                    LocalizedMetadata localizedMetadata = default(LocalizedMetadata);

                    #region VendorInfo

                    if (localizer.HasDefaultValue((short)IdLabelEnum.PURCHASING_VENDORINFO_ADDRESS_ADDRESSLINE1, ref localizedMetadata))
                    {
                        newOrder.VendorInformation.Address.Line1 = localizedMetadata.Metadata.DefaultValue;
                    }

                    if (localizer.HasDefaultValue((short)IdLabelEnum.PURCHASING_VENDORINFO_ADDRESS_ADDRESSLINE2, ref localizedMetadata))
                    {
                        newOrder.VendorInformation.Address.Line2 = localizedMetadata.Metadata.DefaultValue;
                    }

                    if (localizer.HasDefaultValue((short)IdLabelEnum.PURCHASING_VENDORINFO_ADDRESS_ADDRESSLINE3, ref localizedMetadata))
                    {
                        newOrder.VendorInformation.Address.Line3 = localizedMetadata.Metadata.DefaultValue;
                    }

                    // Works as a fallback only. If all four configured bill-to lines are empty or
                    // null, the joined value is just three newlines, which IsNullOrWhiteSpace
                    // counts as blank, so this default replaces it; any non-blank configured line
                    // keeps the configured text.
                    if (localizer.HasDefaultValue((short)IdLabelEnum.PURCHASING_ORDERBILLINGINFO_BILLTO, ref localizedMetadata) &&
                        string.IsNullOrWhiteSpace(newOrder.BillingInformation.BillTo))
                    {
                        newOrder.BillingInformation.BillTo = localizedMetadata.Metadata.DefaultValue;
                    }

                    if (localizer.HasDefaultValue((short)IdLabelEnum.PURCHASING_VENDORINFO_CONTACT, ref localizedMetadata))
                    {
                        newOrder.VendorInformation.Contact = localizedMetadata.Metadata.DefaultValue;
                    }

                    // For date labels only the presence of a default counts: the stored default
                    // text is ignored and the current local time is used instead.
                    if (localizer.HasDefaultValue((short)IdLabelEnum.PURCHASING_CREATEDDATE, ref localizedMetadata))
                    {
                        newOrder.CreatedDate = DateTime.Now;
                    }

                    if (localizer.HasDefaultValue((short)IdLabelEnum.PURCHASING_USERINFO_DATEFIELD1, ref localizedMetadata))
                    {
                        // Date user fields are addressed by index, 0 and 1 here, so the collection
                        // on a new order must already hold those slots.
                        newOrder.UserDefinedFields[UserDefinedFieldType.DateField][0].Value = DateTime.Now;
                    }

                    if (localizer.HasDefaultValue((short)IdLabelEnum.PURCHASING_USERINFO_DATEFIELD2, ref localizedMetadata))
                    {
                        newOrder.UserDefinedFields[UserDefinedFieldType.DateField][1].Value = DateTime.Now;
                    }

                    double dblValue;
                    // The money default is parsed with double.TryParse in the current culture; if
                    // parsing fails the field stays unset.
                    if (localizer.HasDefaultValue((short)IdLabelEnum.PURCHASING_USERINFO_MONEYFIELD1, ref localizedMetadata) &&
                        double.TryParse(localizedMetadata.Metadata.DefaultValue, out dblValue))
                    {
                        newOrder.UserDefinedFields[UserDefinedFieldType.MoneyField][0].Value = dblValue;
                    }

                    if (localizer.HasDefaultValue((short)IdLabelEnum.PURCHASING_VENDORINFO_FAXNUMBER, ref localizedMetadata))
                    {
                        newOrder.VendorInformation.Fax.Number = localizedMetadata.Metadata.DefaultValue;
                    }

                    // An integer parse failure is skipped the same way; for example a default of
                    // "5" sets 5, while "5.5" leaves the field empty.
                    if (localizer.HasDefaultValue((short)IdLabelEnum.PURCHASING_USERINFO_NUMBERFIELD1, ref localizedMetadata))
                    {
                        int intValue;
                        if (int.TryParse(localizedMetadata.Metadata.DefaultValue, out intValue))
                        {
                            newOrder.UserDefinedFields[UserDefinedFieldType.NumberField][0].Value = intValue;
                        }
                    }

                    if (localizer.HasDefaultValue((short)IdLabelEnum.PURCHASING_ORDERINFO_NOTE, ref localizedMetadata))
                    {
                        newOrder.Note = localizedMetadata.Metadata.DefaultValue;
                    }

                    if (localizer.HasDefaultValue((short)IdLabelEnum.PURCHASING_ORDERINFO_COMMENT, ref localizedMetadata))
                    {
                        newOrder.Comment = localizedMetadata.Metadata.DefaultValue;
                    }
                    
                    if (localizer.HasDefaultValue((short)IdLabelEnum.PURCHASING_ORDERBILLINGINFO_PAYMENTTERMS, ref localizedMetadata))
                    {
                        newOrder.BillingInformation.PaymentTerms = localizedMetadata.Metadata.DefaultValue;
                    }

                    if (localizer.HasDefaultValue((short)IdLabelEnum.PURCHASING_VENDORINFO_PHONENUMBER, ref localizedMetadata))
                    {
                        newOrder.VendorInformation.Phone.Number = localizedMetadata.Metadata.DefaultValue;
                    }

                    // Fills the number only when auto-increment left it blank, so a generated
                    // number is never replaced by the default.
                    if (localizer.HasDefaultValue((short)IdLabelEnum.PURCHASING_PONUM, ref localizedMetadata) &&
                        string.IsNullOrWhiteSpace(newOrder.Number))
                    {
                        newOrder.Number = localizedMetadata.Metadata.DefaultValue;
                    }

                    if (localizer.HasDefaultValue((short)IdLabelEnum.PURCHASING_RECEIVEDDATE, ref localizedMetadata))
                    {
                        newOrder.ReceivedDate = DateTime.Now;
                    }

                    if (localizer.HasDefaultValue((short)IdLabelEnum.PURCHASING_REQUESTEDBY, ref localizedMetadata))
                    {
                        // RequestedBy, and Vendor further down, are built by passing the default
                        // text to their constructors.
                        newOrder.RequestedBy = new UserInfo(localizedMetadata.Metadata.DefaultValue);
                    }

                    if (localizer.HasDefaultValue((short)IdLabelEnum.PURCHASING_REQUIREDBYDATE, ref localizedMetadata))
                    {
                        newOrder.RequiredByDate = DateTime.Now;
                    }

                    // Same fallback rule as bill-to: the default applies only when the configured
                    // ship-to lines joined to blank text.
                    if (localizer.HasDefaultValue((short)IdLabelEnum.PURCHASING_SHIPORDERINFO_SHIPTO, ref localizedMetadata) &&
                        string.IsNullOrWhiteSpace(newOrder.ShippingInformation.ShipTo))
                    {
                        newOrder.ShippingInformation.ShipTo = localizedMetadata.Metadata.DefaultValue;
                    }

                    if (localizer.HasDefaultValue((short)IdLabelEnum.PURCHASING_ORDERINFO_SHIPPINGCOMMENT, ref localizedMetadata))
                    {
                        newOrder.ShippingInformation.Comment = localizedMetadata.Metadata.DefaultValue;
                    }

                    // The tax rate default applies only when the configured POTaxRate gave no
                    // value; for example a configured 0.07 stays even if the default says 0.05.
                    if (localizer.HasDefaultValue((short)IdLabelEnum.PURCHASING_ORDERBILLINGINFO_TAXRATE, ref localizedMetadata))
                    {
                        double taxRate;
                        if (!newOrder.BillingInformation.TaxRate.HasValue &&
                            double.TryParse(localizedMetadata.Metadata.DefaultValue, out taxRate))
                        {
                            newOrder.BillingInformation.TaxRate = taxRate;
                        }
                    }

                    // Text user fields 0 to 3 each map to their own label.
                    if (localizer.HasDefaultValue((short)IdLabelEnum.PURCHASING_USERINFO_TEXTFIELD1, ref localizedMetadata))
                    {
                        newOrder.UserDefinedFields[UserDefinedFieldType.TextField][0].Value = localizedMetadata.Metadata.DefaultValue;
                    }

                    if (localizer.HasDefaultValue((short)IdLabelEnum.PURCHASING_USERINFO_TEXTFIELD2, ref localizedMetadata))
                    {
                        newOrder.UserDefinedFields[UserDefinedFieldType.TextField][1].Value = localizedMetadata.Metadata.DefaultValue;
                    }

                    if (localizer.HasDefaultValue((short)IdLabelEnum.PURCHASING_USERINFO_TEXTFIELD3, ref localizedMetadata))
                    {
                        newOrder.UserDefinedFields[UserDefinedFieldType.TextField][2].Value = localizedMetadata.Metadata.DefaultValue;
                    }

                    if (localizer.HasDefaultValue((short)IdLabelEnum.PURCHASING_USERINFO_TEXTFIELD4, ref localizedMetadata))
                    {
                        newOrder.UserDefinedFields[UserDefinedFieldType.TextField][3].Value = localizedMetadata.Metadata.DefaultValue;
                    }

                    if (localizer.HasDefaultValue((short)IdLabelEnum.PURCHASING_VENDORINFO_VENDOR, ref localizedMetadata))
                    {
                        newOrder.VendorInformation.Vendor = new VendorInfo(localizedMetadata.Metadata.DefaultValue);
                    }

                    #endregion

                }

                /*
                 * return the newly created purchase order
                 */
                return newOrder;
            }

            /// <summary>
            /// Moves the software licenses that carry oldPurchaseOrderNumber to the number now on
            /// lockedPurchaseOrder. Returns true when no license references the old number or when
            /// every affected title was locked and updated. Returns false, after releasing the
            /// titles, if any title could not be locked.
            /// </summary>
            public override bool SetPurchaseOrderNumber(DBSession session, PurchaseOrder lockedPurchaseOrder, string oldPurchaseOrderNumber)
            {
                SoftwareLicenseCollection oldPOLicenses = SoftwareLicenseDAO.Instance().FindByPurchaseOrderNumber(session, oldPurchaseOrderNumber);

                if (oldPOLicenses != null && oldPOLicenses.Count > 0)
                {
                    // Titles are collected without duplicates, so for example five licenses on two
                    // titles lead to a batch of two ids.
                    IdCollection ids = new IdCollection();

                    foreach (SoftwareLicense lic in oldPOLicenses)
                    {
                        if (!ids.Contains(lic.Title.Id))
                        {
                            ids.Add(lic.Title.Id);
                        }
                    }

                    // Licensing is opened with the session's credentials and disposed in the
                    // finally below.
                    SoftwareLicensing.SoftwareLicensing softwareLicensing = SoftwareLicensing.SoftwareLicensingFactory.GetInstance(session.Credentials);

                    try
                    {
                        IdCollection failedLockIds = new IdCollection();

                        // All titles are locked as one batch before any license is touched.
                        softwareLicensing.BatchLockSoftwareTitles(session, ids, ref failedLockIds);

                        // One failed lock aborts the whole change: every id in the batch, not just
                        // the ones that did lock, is passed to unlock, and no license is edited.
                        if (failedLockIds.Count > 0)
                        {
                            IdCollection failedUnlockIds = new IdCollection();

                            softwareLicensing.BatchUnLockSoftwareTitles(session, ids, ref failedUnlockIds);

                            if (failedUnlockIds.Count > 0)
                            {
                                // Unlock failures are only logged with their count; the result
                                // stays false.
                                Log.Error("Could not unlock Licenses: " + failedUnlockIds.Count);
                            }

                            return false;
                        }

                        // Every license in the old set gets the locked order's current Number.
                        foreach (SoftwareLicense lic in oldPOLicenses)
                        {
                            lic.PurchaseInformation.PurchaseOrderNumber = lockedPurchaseOrder.Number;
                        }

                        IdCollection failedUnlockIds2 = new IdCollection();

                        // Titles are released after the edit; unlock failures are logged and the
                        // method still returns true.
                        softwareLicensing.BatchUnLockSoftwareTitles(session, ids, ref failedUnlockIds2);

                        if (failedUnlockIds2.Count > 0)
                        {
                            Log.Error("Could not unlock Licenses: " + failedUnlockIds2.Count);
                        }
                    }
                    finally
                    {
                        // The licensing instance is disposed on every path, including the early
                        // false return and exceptions.
                        if (softwareLicensing != null)
                        {
                            softwareLicensing.Dispose();
                        }
                    }
                }

                return true;
            }

            /// <summary>
            /// Recomputes the order total in place; whether shipping is taxed comes from the
            /// POTaxShipping setting, the same flag CopyPurchaseOrder passes.
            /// </summary>
            public override void CalculateTotal(PurchaseOrder lockedPurchaseOrder)
            {
                ValueUtility.AssertNotNullObject("lockedPurchaseOrder", lockedPurchaseOrder);

                lockedPurchaseOrder.CalculateTotal(Purchasing.ConfigurationManager.PurchasingSalesTaxConfiguration.POTaxShipping);
            }

            /// <summary>
            /// Id-based entry point: loads the order with a lock, receives everything through the
            /// order overload, then releases the lock. Throws PessimisticLockException naming the
            /// holder when the lock is not obtained, and PurchasingException with the order number
            /// if the unlock fails.
            /// </summary>
            public override void ReceiveAllItems(DBSession session, int purchaseOrderId)
            {
                ValueUtility.AssertNotNullObject("session", session);

                PurchaseOrder order = PurchaseOrderDAO.Instance().Retrieve(session, purchaseOrderId, true);

                if (!order.WasLocked)
                {
                    throw new PessimisticLockException(
                        PurchasingErrorCode.LockedPurchaseOrder,
                        order.LockedBy);
                }

                ReceiveAllItems(session, order);

                if (!PurchaseOrderDAO.Instance().Unlock(session, order))
                {
                    throw new PurchasingException(
                        PurchasingErrorCode.UnlockPurchaseOrder,
                        order.Number);
                }
            }

            /// <summary>
            /// Receives, for each line item, the quantity still outstanding, then stamps the
            /// received date if none was set. Any exception from a line, including the licensing
            /// and inventory errors thrown by Receive, is wrapped in PurchaseOrderReceiveException
            /// with the order number.
            /// </summary>
            public override void ReceiveAllItems(DBSession session, PurchaseOrder lockedPurchaseOrder)
            {
                ValueUtility.AssertNotNullObject("session", session);
                ValueUtility.AssertNotNullObject("lockedPurchaseOrder", lockedPurchaseOrder);

                try
                {
                    foreach (LineItem item in lockedPurchaseOrder.LineItems)
                    {
                        // Lines with a null quantity or a null received count are skipped, and so
                        // are fully received lines. Example: Quantity 10 with 4 received calls
                        // Receive with 6; Quantity 10 with 10 received is skipped.
                        if (item.ItemsReceivedCount < item.Quantity && item.ItemsReceivedCount.HasValue && item.Quantity.HasValue)
                        {
                            Receive(session, item, item.Quantity.Value - item.ItemsReceivedCount.Value);
                        }
                    }

                    // An existing received date is kept. Because the date is stamped after the
                    // loop, licenses and items created in this pass use the order's earlier
                    // received date if it had one, or else the time of their own creation.
                    if (!lockedPurchaseOrder.ReceivedDate.HasValue)
                    {
                        lockedPurchaseOrder.ReceivedDate = DateTime.Now;
                    }
                }
                catch (Exception x)
                {
                    throw new PurchaseOrderReceiveException(x,
                        PurchasingErrorCode.ReceiveAllError,
                        lockedPurchaseOrder.Number);
                }
            }

            /// <summary>
            /// Records numberOfItemsReceived units of one line item. If the line creates licenses,
            /// that many licenses are added to the first associated software title; if it creates
            /// tracked items, that many inventory items are created and moved to unassigned; both
            /// can happen. A branch raises its own counter only after its work finished, so a throw
            /// leaves that branch's counter and ItemsReceivedCount unchanged.
            /// </summary>
            public override void Receive(DBSession session, LineItem lineItem, int numberOfItemsReceived)
            {
                ValueUtility.AssertNotNullObject("lineItem", lineItem);

                PurchasingProductRelationship productRelationship = null;

                // A missing product relationship is not an error here. The license and inventory
                // branches check for it and throw.
                try
                {
                    // The relationship is looked up by the line item's product name and type.
                    productRelationship = PurchasingProductRelationshipDAO.Instance().Get(session,
                        lineItem.ProductInformation.Name,
                        lineItem.ProductInformation.Type);
                }
                catch (ObjectNotFoundException) { }

                #region Create SoftwareLicenses

                if (lineItem.ShouldCreateSoftwareLicenses)
                {
                    // Licenses need the relationship to find their titles.
                    if (productRelationship == null)
                    {
                        throw new InvalidSoftwareTitleException(
                            PurchasingErrorCode.NoMatchingProductAssociatedWithLineItem,
                            lineItem.ProductInformation.Name,
                            lineItem.ProductInformation.Type);
                    }

                    // Titles come from the receive rules of the relationship; only the first one
                    // is used below.
                    IList titles = ProductReceiveRuleDAO.Instance().FindTitles(session, productRelationship.Id);

                    if (titles.Count == 0)
                    {
                        throw new InvalidSoftwareTitleException(
                            PurchasingErrorCode.NoMatchingProductAssociatedWithTitle,
                            lineItem.ProductInformation.Name,
                            lineItem.ProductInformation.Type);
                    }


                    int? licenseCount = lineItem.LicenseCount;

                    // A license count is required because every created license copies it; this
                    // check runs before any title is locked.
                    if (!licenseCount.HasValue)
                    {
                        throw new LineItemReceiveException(PurchasingErrorCode.NoLicenseCountError);
                    }

                    using (SoftwareLicensing.SoftwareLicensing softwareLicensing =
                        SoftwareLicensing.SoftwareLicensingFactory.GetInstance(session.Credentials))
                    {
                        // A child session holds the title lock and the title save; it is committed
                        // with SaveChanges and closed in the finally.
                        DBSession childSession = session.OpenChild();

                        SoftwareTitle title = null;
                        try
                        {
                            // The title is fetched with a lock request; titles[0] is cast to int,
                            // so the list holds boxed ids.
                            title = softwareLicensing.GetSoftwareTitle(childSession, (int)titles[0], true);

                            // If another user holds the title, no license is created and the error
                            // names the title and its holder.
                            if (!title.WasLocked)
                            {
                                throw new PurchasingException(PurchasingErrorCode.CouldNotLockSoftwareTitle, title.Name, title.LockedBy);
                            }

                            // One license per unit received; for example 3 units with a license
                            // count of 25 add three licenses of 25 each.
                            for (int i = 1; i <= numberOfItemsReceived; i++)
                            {
                                SoftwareLicense license = new SoftwareLicense();

                                license.Description = lineItem.ProductInformation.Name;

                                license.PurchaseInformation.PurchaseOrderNumber = lineItem.PurchaseOrderNumber;

                                // The purchase date is the order's received date when set, else
                                // the current time.
                                license.PurchaseInformation.PurchaseOrderDate =
                                    lineItem.Parent.ReceivedDate ?? DateTime.Now;

                                if (lineItem.Parent.VendorInformation != null)
                                {
                                    license.Vendor = lineItem.Parent.VendorInformation.Vendor;
                                }

                                // Status and origin take their configured defaults, read once per
                                // license from the parent session.
                                license.Status = SoftwareLicenseStatusDAO.Instance().GetDefault(session);

                                license.Origin = SoftwareLicenseOriginDAO.Instance().GetDefault(session);

                                license.LicenseCount = lineItem.LicenseCount.Value;

                                softwareLicensing.AddSoftwareLicense(session, title, license);
                            }

                            // The title is persisted once after all licenses are added, and then
                            // the child session commits.
                            softwareLicensing.PersistSoftwareTitle(childSession, title);

                            // Commit
                            childSession.SaveChanges();

                        }
                        finally
                        {
                            // Nested finally: the child session is closed even when unlocking the
                            // title throws.
                            try
                            {
                                softwareLicensing.UnlockSoftwareTitle(childSession, title);
                            }
                            finally
                            {
                                // Close
                                childSession.Close();
                            }
                        }
                    }
                    // Reached only after the commit and the unlock completed.
                    lineItem.LicensesCreatedCount += numberOfItemsReceived;
                }

                #endregion

                #region Create Inventory

                // Tracked items also need the relationship; the error type here is
                // LineItemReceiveException, unlike the license branch.
                if (lineItem.ShouldCreateTrackedItems)
                {
                    if (productRelationship == null)
                    {
                        throw new LineItemReceiveException(
                            PurchasingErrorCode.NoMatchingProductAssociatedWithLineItem,
                            lineItem.ProductInformation.Name,
                            lineItem.ProductInformation.Type);
                    }

                    // Ids of the created items are gathered so they can be moved in one call.
                    ItemIdCollection itemIds = new ItemIdCollection();

                    for (int i = 1; i <= numberOfItemsReceived; i++)
                    {

                        Item item = new Item();
                        try
                        {
                            // Product, manufacturer, type and vendor come from the relationship,
                            // while part number, order number, date and price come from the line
                            // item and its order.
                            item.ProductInfo.Product = productRelationship.Name;
                            item.ProductInfo.Manufacturer = productRelationship.Manufacturer;
                            item.ProductInfo.ProductType = productRelationship.Type;
                            item.ProductInfo.PartNumber = lineItem.ProductInformation.PartNumber;

                            item.PurchaseInfo.PurchaseOrderNumber = lineItem.PurchaseOrderNumber;
                            item.PurchaseInfo.Date = lineItem.Parent.ReceivedDate ?? DateTime.Now;
                            item.PurchaseVendor = new VendorInfo(productRelationship.Vendor);
                            item.PurchaseInfo.Price = lineItem.Price;

                            // CreateAndLoad returns the stored item, which replaces the local one
                            // so that its Id is known.
                            item = ItemDAO.Instance().CreateAndLoad(session, item);

                            itemIds.Add(item.Id);
                        }
                        catch (ObjectNotFoundException)
                        {
                            // An ObjectNotFoundException during creation is reported as a missing
                            // product match, naming the item's product and type.
                            throw new LineItemReceiveException(
                                PurchasingErrorCode.NoMatchingProductAssociatedWithLineItem,
                                item.ProductInfo.Product,
                                item.ProductInfo.ProductType);
                        }
                    }

                    // Created items are moved to unassigned in one batch; with zero units the list
                    // is empty and inventory is not opened.
                    if (itemIds.Count > 0)
                    {
                        using (Inventory.Inventory inventory = InventoryFactory.GetInstance(session.Credentials))
                        {
                            inventory.TransferItemsToUnassigned(session, itemIds);
                        }
                    }
                    lineItem.ItemsCreatedCount += numberOfItemsReceived;
                }

                #endregion

                // The received count grows by the units recorded, whichever branches ran; with
                // neither flag set, only this counter changes.
                lineItem.ItemsReceivedCount += numberOfItemsReceived;
            }

            /// <summary>
            /// Reports whether the line item's product relationship exists and has at least one
            /// receive-rule title; a missing relationship gives false instead of an exception.
            /// </summary>
            public override bool IsAssociatedWithTitle(DBSession session, LineItem lineItem)
            {
                ValueUtility.AssertNotNullObject("lineItem", lineItem);

                PurchasingProductRelationship productRelationship = null;

                try
                {
                    productRelationship = PurchasingProductRelationshipDAO.Instance().Get(session,
                        lineItem.ProductInformation.Name,
                        lineItem.ProductInformation.Type);
                }
                catch (ObjectNotFoundException)
                {
                    return false;
                }

                IList titles = ProductReceiveRuleDAO.Instance().FindTitles(session, productRelationship.Id);

                return titles.Count > 0;
            }

            /// <summary>
            /// Same lookup as IsAssociatedWithTitle, but it returns the title list itself; a
            /// missing relationship gives an empty SoftwareTitleCollection.
            /// </summary>
            public override IList FindAssociatedTitleIds(DBSession session, LineItem lineItem)
            {
                ValueUtility.AssertNotNullObject("lineItem", lineItem);

                PurchasingProductRelationship productRelationship = null;

                try
                {
                    productRelationship = PurchasingProductRelationshipDAO.Instance().Get(session,
                        lineItem.ProductInformation.Name,
                        lineItem.ProductInformation.Type);
                }
                catch (ObjectNotFoundException)
                {
                    return new SoftwareTitleCollection();
                }

                IList titles = ProductReceiveRuleDAO.Instance().FindTitles(session, productRelationship.Id);

                return titles;
            }

            /// <summary>
            /// Id-based copy: locks the original, copies it, and unlocks it only if this call took
            /// the lock, so a lock the caller already held stays in place.
            /// </summary>
            public override IdCollection CopyPurchaseOrder(DBSession session, int purchaseOrderId, int numCopies, bool copyLineItems)
            {
                ValueUtility.AssertNotNullObject("session", session);
                // numCopies is checked against the bounds 1 and 10 before anything is loaded.
                ValueUtility.AssertValueIsInRange(numCopies, 1, 10);

                IdCollection ids = new IdCollection();

                PurchaseOrder original = PurchaseOrderDAO.Instance().Retrieve(session, purchaseOrderId, true);

                if (!original.WasLocked)
                {
                    throw new PessimisticLockException(
                        PurchasingErrorCode.LockedPurchaseOrder,
                        original.LockedBy);
                }

                ids = CopyPurchaseOrder(session, original, numCopies, copyLineItems);

                if (!original.WasAlreadyLockedBySelf
                    &&
                    !PurchaseOrderDAO.Instance().Unlock(session, original))
                {
                    throw new PurchasingException(
                        PurchasingErrorCode.UnlockPurchaseOrder,
                        original.Number);
                }

                return ids;
            }

            /// <summary>
            /// Makes numCopies new orders from a locked order, each stored with its own generated
            /// number. Without line items the copy's total is recomputed from an empty list; with
            /// them, each line's received count is reset to 0 and its order number points at the
            /// copy. Returns the new ids in creation order.
            /// </summary>
            public override IdCollection CopyPurchaseOrder(DBSession session, PurchaseOrder lockedPurchaseOrder, int numCopies, bool copyLineItems)
            {
                ValueUtility.AssertNotNullObject("session", session);
                ValueUtility.AssertNotNullObject("lockedPurchaseOrder", lockedPurchaseOrder);
                ValueUtility.AssertValueIsInRange(numCopies, 1, 10);

                IdCollection ids = new IdCollection();

                for (int i = 1; i <= numCopies; i++)
                {
                    PurchaseOrder newOrder = lockedPurchaseOrder.Clone(true, true);

                    // Dates are reset so the copy reads as newly created and not yet received.
                    newOrder.CreatedDate = DateTime.Now;
                    newOrder.ReceivedDate = null;
                    // A new number is drawn for each copy whether or not auto-increment is
                    // configured, so 3 copies use up 3 numbers from the sequence.
                    newOrder.Number = GetNextPurchaseOrderNumber(session).ToString();

                    if (!copyLineItems)
                    {
                        // Clearing the lines changes the total, so it is recomputed at once.
                        newOrder.LineItems.Clear();
                        newOrder.CalculateTotal(Purchasing.ConfigurationManager.PurchasingSalesTaxConfiguration.POTaxShipping);
                    }
                    else
                    {
                        foreach (LineItem line in newOrder.LineItems)
                        {
                            // Resetting the received count lets the copied lines be received from
                            // zero.
                            line.ItemsReceivedCount = 0;
                            line.PurchaseOrderNumber = newOrder.Number;
                        }
                    }

                    // The copy is stored only after its line items are cleared or reset. Its Id
                    // is read only after this call.
                    PurchaseOrderDAO.Instance().CreateAndLoad(session, newOrder);

                    ids.Add(newOrder.Id);
                }

                // Attachments are copied after all orders exist, each attachment once to the
                // storage paths of every new id.
                foreach (BaseAttachment attachment in lockedPurchaseOrder.Attachments)
                {
                    CopyAttachment(lockedPurchaseOrder, attachment.Name, ids);
                }

                return ids;
            }

            public override Message CreateNotificationMessageContent(DBSession session, PurchaseOrder purchaseOrder)
            {
                ValueUtility.AssertNotNullObject("session", session);
                ValueUtility.AssertNotNullObject("purchaseOrder", purchaseOrder);

                Message message = new Message();

                /*
                 * set the subject to the ellipsis
                 */
                message.Subject = Ellipsis;

                /*
                 * add a body to the message
                 */
                message.Body = Ellipsis;

                /*
                 * return the message
                 */
                return message;
            }

            /// <summary>
            /// Deletes the order row first and its stored attachments second; the attachments are
            /// removed only after the DAO delete returned.
            /// </summary>
            public override void DeletePurchaseOrder(DBSession session, PurchaseOrder purchaseOrder)
            {
                ValueUtility.AssertNotNullObject("session", session);
                ValueUtility.AssertNotNullObject("purchaseOrder", purchaseOrder);

                PurchaseOrderDAO.Instance().Delete(session, purchaseOrder);
                DeleteAttachments(purchaseOrder);
            }

            /// <summary>
            /// Bulk delete that records a result per id instead of stopping at the first problem.
            /// The security check runs once, before any lookup, and throws if the credentials lack
            /// the delete operation.
            /// </summary>
            public override DeletePurchaseOrdersOutcome DeletePurchaseOrders(DBSession session, IdCollection ids)
            {
                /*
                 * check to make sure the credentials in the session has the
                 * rights to perform this action
                 */
                UserSecurity.AssertSecurableOperation(session.Credentials, PurchasingSecurableOperations.DeletePurchaseOrder);

                /*
                 * create the outcome object
                 */
                DeletePurchaseOrdersOutcome outcome = new DeletePurchaseOrdersOutcome();

                /*
                 * parse through the ids obtaining and deleting the purchaseorder if able
                 */
                foreach (int id in ids)
                {
                    /*
                     * sanity check on the ID
                     */
                    PurchaseOrder toDelete = null;

                    try
                    {
                        // Each order is retrieved with a lock request so that the delete happens
                        // under that lock.
                        toDelete = GetPurchaseOrder(session, id, true);
                    }
                    catch (ObjectNotFoundException)
                    {
                        outcome.Add(id, DeletePurchaseOrderFailureReason.ObjectNotFound);
                        continue;
                    }

                    /*
                     * now attempt to delete it
                     */
                    if (toDelete.WasLocked || toDelete.WasAlreadyLockedBySelf)
                    {
                        // Deletion goes ahead when this call got the lock or the session already
                        // held it; success is recorded with the None reason.
                        DeletePurchaseOrder(session, toDelete);
                        outcome.Add(id, DeletePurchaseOrderFailureReason.None);
                    }
                    else
                    {
                        // Otherwise the order is left in place and reported as locked by another
                        // user.
                        outcome.Add(id, DeletePurchaseOrderFailureReason.ObjectLockedByOtherUser);
                    }
                }

                /*
                 * return the outcome
                 */
                return outcome;
            }

            /// <summary>
            /// Builds an email to one recipient whose subject is the localized order-title label
            /// formatted with {0} as the order number and {1} as the comment shortened to 30
            /// characters on one line. No body is set here.
            /// </summary>
            public override Message BuildPurchaseOrderEmail(PurchaseOrder purchaseOrder, string toAddress)
            {
                ILocalizer localizer = Localization.GetDefaultLocalizer();

                /*
                 * create the message
                 */
                Message message = new Message();

                /*
                 * add the to address
                 */
                message.ToAddresses.Add(toAddress, "");

                /*
                 * set the subject of the message to the order number and the shortened comment
                 */
                string shortComment = StringUtility.Shorten(purchaseOrder.Comment, MaxEmailSubjectCommentLength, MaxEmailSubjectLines, Ellipsis);
                // The label text is the format string, so it decides where the number and the
                // comment appear in the subject.
                string subjectFormat = localizer.GetLabelLocalized((int)IdLabelEnum.PURCHASING_ORDER_EMAIL_TITLE);
                message.Subject = string.Format(subjectFormat, purchaseOrder.Number, shortComment);

                /*
                 * return the updated message
                 */
                return message;
            }

            /// <summary>
            /// Only prepares a SearchHandler with the purchasing search name and the caller's
            /// terms; no search is run here. The Results a handler later holds are what
            /// GetPurchasingSearchResults reads.
            /// </summary>
            public override SearchHandler SearchPurchasing(DBSession session, string searchTerms)
            {
                /*
                 * Assert parameters
                 */
                ValueUtility.AssertNotNullObject("session", session);

                /*
                 * create a search handler
                 */
                SearchHandler searchHandler = new SearchHandler(session.Credentials);

                /*
                 * set the search name
                 */
                searchHandler.SearchName = PurchasingSearchName;

                /*
                 * set the terms
                 */
                searchHandler.SearchTerms = searchTerms;

                /*
                 * return the populated search handler
                 */
                return searchHandler;
            }


            /// <summary>
            /// Turns a handler's matches into a DataSet of full PURCHASE rows. Matches from
            /// PURCHASE give order ids and matches from POITEM give line item ids; the union
            /// returns each order once, whether it matched directly, through a line, or both.
            /// </summary>
            public override DataSet GetPurchasingSearchResults(DBSession session, SearchHandler searchHandler)
            {
                DataSet results = new DataSet();

                /*
                 * get the instance of the search api
                 */
                using (SearchFactory.GetInstance(session.Credentials))
                {

                    /*
                     *  set the identifier strings
                     */
                    string purchaseOrderIds = "-1";
                    // Both lists start as -1 so that a missing result table still yields a valid
                    // IN (-1) clause.
                    string lineItemIds = "-1";

                    /*
                     *set the id strings as appropriate
                     */
                    if (searchHandler.Results.ContainsKey(PurchaseOrderTable))
                    {
                        // Identifiers are filtered to integers before they are placed into the SQL
                        // text.
                        purchaseOrderIds = GetIdSearchString(searchHandler.Results[PurchaseOrderTable].Identifiers);
                    }

                    if (searchHandler.Results.ContainsKey(LineItemTable))
                    {
                        lineItemIds = GetIdSearchString(searchHandler.Results[LineItemTable].Identifiers);
                    }

                    /*
                     * format the query string
                     */
                    string queryString = string.Format(PurchasingSearchResultsQueryString, lineItemIds, purchaseOrderIds);

                    /*
                     * fetch the results
                     */
                    using (DataAccess dbConnection = DataAccessFactory.GetInstance())
                    {
                        // The returned DataSet, with its table named PURCHASE, replaces the empty
                        // one created at the start.
                        results = dbConnection.ExecuteSQLQueryAsDataSet(session, queryString, PurchaseOrderTable, true);
                    }
                }

                return results;
            }

            #endregion

            #region Interface Component Impl Implementation

            /// <summary>
            /// Initialisation is a flag flip; later calls return without work until OnReinit clears
            /// the flag.
            /// </summary>
            public override void OnInit(object initData)
            {
                if (_isInitialized)
                {
                    return;
                }

                _isInitialized = true;
            }

            /// <summary>
            /// OnRegister, OnDispose, OnRelease and Dispose have empty bodies.
            /// </summary>
            public override void OnRegister()
            {

            }

            public override void OnDispose()
            {

            }

            public override void OnRelease()
            {

            }

            /// <summary>
            /// No instance information is provided; callers get null.
            /// </summary>
            public override InstanceInformation GetInstanceInformation()
            {
                return null;
            }

            public override void Dispose()
            {

            }

            #endregion

            #region Private Interface
            /// <summary>
            /// Builds the comma list for an IN clause, starting from -1 and appending each
            /// identifier that parses as a long in invariant culture. Example: identifiers "12",
            /// "abc" and " 7" give "-1,12,7", since NumberStyles.Integer allows surrounding
            /// whitespace and the value is written back in canonical form.
            /// </summary>
            private string GetIdSearchString(IdentifierCollection identifiers)
            {
                string idString = "-1";

                foreach (string identifier in identifiers)
                {
                    long numericId;
                    if (long.TryParse(identifier, NumberStyles.Integer, CultureInfo.InvariantCulture, out numericId))
                    {
                        idString += "," + numericId.ToString(CultureInfo.InvariantCulture);
                    }
                }

                return idString;
            }


            /// <summary>
            /// Removes the order's whole storage entry in PurchaseOrderRepository, keyed by its Id
            /// as text.
            /// </summary>
            private void DeleteAttachments(PurchaseOrder purchaseOrder)
            {
                using (FileStorage fileStorage = FileStorageFactory.GetInstance(null))
                {
                    fileStorage.Delete("PurchaseOrderRepository", purchaseOrder.Id.ToString());
                }
            }

            /// <summary>
            /// Copies one named attachment from the source order's storage path to the matching
            /// path under each id in purchaseOrderIds, in a single Copy call made with the
            /// component's own credentials.
            /// </summary>
            private void CopyAttachment(PurchaseOrder purchaseOrder, string attachmentName, IdCollection purchaseOrderIds)
            {
                string srcName = FileStoragePath.GetFileStoragePath(purchaseOrder.Id, attachmentName);

                ICollection<string> destNames = FileStoragePath.GetFileStoragePaths(purchaseOrderIds);

                using (FileStorage fileStorage = FileStorageFactory.GetInstance(GetComponentCredentials()))
                {
                    fileStorage.Copy("PurchaseOrderRepository", srcName, destNames);
                }
            }

            #endregion

            #region IComponentImpl Members

            /// <summary>
            /// Gets or sets the creation strategy type.
            /// </summary>
            /// <value>The type of the creation strategy.</value>
            public InstanceCreationStrategyType CreationStrategyType { get; internal set; }

            /// <summary>
            /// Clears the init flag before calling OnInit so that initialisation really runs again;
            /// without the reset OnInit would return at once.
            /// </summary>
            public override void OnReinit(object initData)
            {
                Log.InfoForce(ServiceLoggingCategory, "Reinitializing Purchasing Service...");

                _isInitialized = false;

                OnInit(initData);
            }

            /// <summary>
            /// Observer is a plain auto-property that this class only stores.
            /// </summary>
            public override AbstractPurchasingObserver Observer { get; set; }

            /// <summary>
            /// Host always reads as "N/A" and its setter discards the value.
            /// </summary>
            public override string Host
            {
                [DebuggerNonUserCode]
                get
                {
                    return "N/A";
                }
                [DebuggerNonUserCode]
                set
                {
                }
            }

            /// <summary>
            /// Port is fixed at -1 and, like Host, ignores assignment.
            /// </summary>
            [DebuggerNonUserCode]
            public override int Port
            {
                [DebuggerNonUserCode]
                get
                {
                    return -1;
                }
                [DebuggerNonUserCode]
                set
                {
                }
            }

            #endregion

            #region private interface

            /// <summary>
            /// Authenticates the component under the name Purchasing once and caches the
            /// credentials; later calls return the cached object. CopyAttachment uses these
            /// credentials for storage access.
            /// </summary>
            [DebuggerNonUserCode]
            internal SecurityCredentials GetComponentCredentials()
            {
                if (_generatedComponentCredentials != null)
                {
                    return _generatedComponentCredentials;
                }

                // The name and password are built only when no cached credentials exist yet.
                ComponentName componentName = CreateComponentName();

                using (Security security = SecurityFactory.GetInstance())
                {
                    _generatedComponentCredentials = security.Authenticate(componentName);
                }

                return _generatedComponentCredentials;
            }

            /// <summary>
            /// Returns the credentials stored for the calling thread and throws
            /// CredentialsNotInContextException when none were set, so
            /// SetClientCredentialsInContext must run first on the same thread.
            /// </summary>
            [DebuggerNonUserCode]
            internal SecurityCredentials GetClientCredentialsFromContext()
            {
                lock (ContextMapLock)
                {
                    int threadId = SystemUtility.CurrentThreadId;

                    if (ThreadingContextMap.ContainsKey(threadId))
                    {
                        return ThreadingContextMap[threadId];
                    }

                    throw new TrackIt.Core.Credential.CredentialsNotInContextException(CredentialsErrorCode.NoCredentialsInContext);
                }
            }

            /// <summary>
            /// Stores credentials for the calling thread, replacing any earlier entry for that
            /// thread id.
            /// </summary>
            [DebuggerNonUserCode]
            internal void SetClientCredentialsInContext(SecurityCredentials credentials)
            {
                lock (ContextMapLock)
                {
                    int threadId = SystemUtility.CurrentThreadId;

                    if (ThreadingContextMap.ContainsKey(threadId))
                    {
                        ThreadingContextMap.Remove(threadId);
                    }

                    ThreadingContextMap[threadId] = credentials;
                }
            }

            /// <summary>
            /// Drops the calling thread's entry if present; with no entry it does nothing. Pairs
            /// with Set so that a reused thread id does not see earlier credentials.
            /// </summary>
            [DebuggerNonUserCode]
            internal void RemoveClientCredentialsFromContext()
            {
                lock (ContextMapLock)
                {
                    int threadId = SystemUtility.CurrentThreadId;

                    if (ThreadingContextMap.ContainsKey(threadId))
                    {
                        ThreadingContextMap.Remove(threadId);
                    }
                }
            }


            /// <summary>
            /// The component name is fixed as Purchasing, and its password is derived from that
            /// name by ComponentEncryption.
            /// </summary>
            [DebuggerNonUserCode]
            private ComponentName CreateComponentName()
            {
                string name = "Purchasing";
                string password = ComponentEncryption.CreateComponentPassword(name);

                ComponentName componentName = new ComponentName(name, password);

                return componentName;
            }


            #endregion

            #region Remote Impl

            /// <summary>
            /// The wrappers below share one pattern: the DAO call runs in the caller's session,
            /// exceptions derived from BaseException are rethrown unchanged, and any other
            /// exception is wrapped in PurchasingException. This one returns the stored, reloaded
            /// order from CreateAndLoad.
            /// </summary>
            public override PurchaseOrder CreatePurchaseOrder(
                DBSession session,
                PurchaseOrder o)
            {
                try
                {
                    return PurchaseOrderDAO.Instance().CreateAndLoad(
                        session,
                        o);
                }
                catch (BaseException)
                {
                    // throw; keeps the original BaseException and its stack trace instead of
                    // wrapping it a second time.
                    throw;
                }
                catch (Exception x)
                {
                    throw new PurchasingException(x);
                }
            }

            /// <summary>
            /// Saves changes to an existing order through the DAO.
            /// </summary>
            public override void PersistPurchaseOrder(
                DBSession session,
                PurchaseOrder o)
            {
                try
                {
                    PurchaseOrderDAO.Instance().Persist(
                        session,
                        o);
                }
                catch (BaseException)
                {
                    throw;
                }
                catch (Exception x)
                {
                    throw new PurchasingException(x);
                }
            }

            /// <summary>
            /// Plain retrieve; no lock is requested.
            /// </summary>
            public override PurchaseOrder GetPurchaseOrder(
                DBSession session,
                object id)
            {
                try
                {
                    return PurchaseOrderDAO.Instance().Retrieve(
                        session,
                        id);
                }
                catch (BaseException)
                {
                    throw;
                }
                catch (Exception x)
                {
                    throw new PurchasingException(x);
                }
            }

            /// <summary>
            /// Retrieve with an optional lock; DeletePurchaseOrders uses this overload with
            /// obtainLock true and then reads WasLocked and WasAlreadyLockedBySelf.
            /// </summary>
            public override PurchaseOrder GetPurchaseOrder(
                DBSession session,
                object id,
                bool obtainLock)
            {
                try
                {
                    return PurchaseOrderDAO.Instance().Retrieve(
                        session,
                        id,
                        obtainLock);
                }
                catch (BaseException)
                {
                    throw;
                }
                catch (Exception x)
                {
                    throw new PurchasingException(x);
                }
            }

            /// <summary>
            /// Turns a lightweight info record into a full order through the DAO.
            /// </summary>
            public override PurchaseOrder Convert(
                DBSession session,
                PurchaseOrderInfo info)
            {
                try
                {
                    return PurchaseOrderDAO.Instance().Convert(
                        session,
                        info);
                }
                catch (BaseException)
                {
                    throw;
                }
                catch (Exception x)
                {
                    throw new PurchasingException(x);
                }
            }

            /// <summary>
            /// Loads every order in full; GetAllPurchaseOrderInfos returns the info form instead.
            /// </summary>
            public override PurchaseOrderCollection GetAllPurchaseOrders(
                DBSession session)
            {
                try
                {
                    return PurchaseOrderDAO.Instance().GetAll(
                        session);
                }
                catch (BaseException)
                {
                    throw;
                }
                catch (Exception x)
                {
                    throw new PurchasingException(x);
                }
            }

            public override PurchaseOrderInfoCollection GetAllPurchaseOrderInfos(
                DBSession session)
            {
                try
                {
                    return PurchaseOrderDAO.Instance().GetAllInfos(
                        session);
                }
                catch (BaseException)
                {
                    throw;
                }
                catch (Exception x)
                {
                    throw new PurchasingException(x);
                }
            }

            public override PurchaseOrderInfo GetPurchaseOrderInfo(
                DBSession session,
                object id)
            {
                try
                {
                    return PurchaseOrderDAO.Instance().RetrieveInfo(
                        session,
                        id);
                }
                catch (BaseException)
                {
                    throw;
                }
                catch (Exception x)
                {
                    throw new PurchasingException(x);
                }
            }

            /// <summary>
            /// Lock and Unlock pass the DAO's boolean result straight through without raising on
            /// false.
            /// </summary>
            public override bool LockPurchaseOrder(
                DBSession session,
                PurchaseOrder lockableObject)
            {
                try
                {
                    return PurchaseOrderDAO.Instance().Lock(
                        session,
                        lockableObject);
                }
                catch (BaseException)
                {
                    throw;
                }
                catch (Exception x)
                {
                    throw new PurchasingException(x);
                }
            }

            public override bool UnlockPurchaseOrder(
                DBSession session,
                PurchaseOrder lockableObject)
            {
                try
                {
                    return PurchaseOrderDAO.Instance().Unlock(
                        session,
                        lockableObject);
                }
                catch (BaseException)
                {
                    throw;
                }
                catch (Exception x)
                {
                    throw new PurchasingException(x);
                }
            }





            /// <summary>
            /// The line item wrappers mirror the order wrappers, calling LineItemDAO with the same
            /// exception handling.
            /// </summary>
            public override LineItem CreateLineItem(
                DBSession session,
                LineItem o)
            {
                try
                {
                    return LineItemDAO.Instance().CreateAndLoad(
                        session,
                        o);
                }
                catch (BaseException)
                {
                    throw;
                }
                catch (Exception x)
                {
                    throw new PurchasingException(x);
                }
            }

            public override void PersistLineItem(
                DBSession session,
                LineItem o)
            {
                try
                {
                    LineItemDAO.Instance().Persist(
                        session,
                        o);
                }
                catch (BaseException)
                {
                    throw;
                }
                catch (Exception x)
                {
                    throw new PurchasingException(x);
                }
            }

            public override LineItem GetLineItem(
                DBSession session,
                object id)
            {
                try
                {
                    return LineItemDAO.Instance().Retrieve(
                        session,
                        id);
                }
                catch (BaseException)
                {
                    throw;
                }
                catch (Exception x)
                {
                    throw new PurchasingException(x);
                }
            }

            public override LineItem Convert(
                DBSession session,
                LineItemInfo info)
            {
                try
                {
                    return LineItemDAO.Instance().Convert(
                        session,
                        info);
                }
                catch (BaseException)
                {
                    throw;
                }
                catch (Exception x)
                {
                    throw new PurchasingException(x);
                }
            }

            public override LineItemCollection GetAllLineItems(
                DBSession session)
            {
                try
                {
                    return LineItemDAO.Instance().GetAll(
                        session);
                }
                catch (BaseException)
                {
                    throw;
                }
                catch (Exception x)
                {
                    throw new PurchasingException(x);
                }
            }

            public override LineItemInfoCollection GetAllLineItemInfos(
                DBSession session)
            {
                try
                {
                    return LineItemDAO.Instance().GetAllInfos(
                        session);
                }
                catch (BaseException)
                {
                    throw;
                }
                catch (Exception x)
                {
                    throw new PurchasingException(x);
                }
            }

            public override LineItemInfo GetLineItemInfo(
                DBSession session,
                object id)
            {
                try
                {
                    return LineItemDAO.Instance().RetrieveInfo(
                        session,
                        id);
                }
                catch (BaseException)
                {
                    throw;
                }
                catch (Exception x)
                {
                    throw new PurchasingException(x);
                }
            }

            /// <summary>
            /// Lists the line items of an order by its number, the PONUM key that POITEM rows share
            /// with PURCHASE in the search query.
            /// </summary>
            public override LineItemCollection GetLineItems(
                DBSession session,
                string purchaseOrderNumber)
            {
                try
                {
                    return LineItemDAO.Instance().GetAllByPurchaseOrderNumber(
                        session,
                        purchaseOrderNumber);
                }
                catch (BaseException)
                {
                    throw;
                }
                catch (Exception x)
                {
                    throw new PurchasingException(x);
                }
            }

            /// <summary>
            /// Returns a collection rather than a single order, since the lookup is by number.
            /// </summary>
            public override PurchaseOrderCollection GetPurchaseOrderByNumber(
                DBSession session,
                string purchaseOrderNumber)
            {
                try
                {
                    return PurchaseOrderDAO.Instance().GetPurchaseOrderByNumber(
                        session,
                        purchaseOrderNumber);
                }
                catch (BaseException)
                {
                    throw;
                }
                catch (Exception x)
                {
                    throw new PurchasingException(x);
                }
            }

            /// <summary>
            /// Same lookup that SetPurchaseOrderNumber uses to find the licenses on an old number.
            /// </summary>
            public override SoftwareLicenseCollection FindSoftwareLicenses(
                DBSession session,
                string purchaseOrderNumber)
            {
                try
                {
                    return SoftwareLicenseDAO.Instance().FindByPurchaseOrderNumber(
                        session,
                        purchaseOrderNumber);
                }
                catch (BaseException)
                {
                    throw;
                }
                catch (Exception x)
                {
                    throw new PurchasingException(x);
                }
            }

            #endregion

        }
    }
}

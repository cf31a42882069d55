/*
 * Tests receiving line items through the purchasing component: creating software licenses and
 * tracked items, receiving all outstanding items of an order, finding the titles linked to a
 * product, moving licenses to a new order number, and the refusals when setup is missing or bob
 * holds a lock. NewProduct and NewTitle give each test names made unique by a GUID. Relate stores
 * a product relationship, and LicenseLine adds one receive rule per title through raw SQL. Those
 * rules tie a line's product to the titles its licenses are created on. Licenses are read back by
 * order number and items by product name through ItemIds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

using TrackIt.Business.Purchasing;
using TrackIt.Core.BOM.Common;
using TrackIt.Core.BOM.Inventory;
using TrackIt.Core.BOM.Purchasing;
using TrackIt.Core.BOM.SoftwareLicensing;
using TrackIt.Core.DAO.Inventory;
using TrackIt.Core.DAO.Purchasing;
using TrackIt.Core.DAO.SoftwareLicensing;
using TrackIt.Core.DataAccess;
using TrackIt.Framework.ErrorHandling;

using Xunit;

namespace TrackIt.Business.Purchasing.Tests
{
    public class ReceivingTests : PurchasingTestBase
    {
        [Fact]
        public void ReceiveCreatesLicensesOnTheRuleTitle()
        {
            int titleId = NewTitle();
            LineItem line = LicenseLine(5, titleId);
            line.ItemsReceivedCount = 2;
            line.LicensesCreatedCount = 2;
            PurchaseOrder order = CreateOrder(line);
            order.VendorInformation.Vendor = new VendorInfo("Order Vendor");
            // Set on the order after it is created; the licenses take their purchase date and
            // vendor from it.
            order.ReceivedDate = new DateTime(2024, 3, 1);

            // Receiving 3 on a line that already had 2 received and 2 licenses created brings both
            // counts to 5.
            Component.Receive(Session, line, 3);

            Assert.Equal(5, line.LicensesCreatedCount);
            Assert.Equal(5, line.ItemsReceivedCount);
            SoftwareLicenseCollection licenses = Component.FindSoftwareLicenses(SaveAndReopen(), order.Number);
            // One license per item received in this call, 3, not one for each of the 5 received in
            // all.
            Assert.Equal(3, licenses.Count);
            foreach (SoftwareLicense license in licenses)
            {
                Assert.Equal(titleId, license.Title.Id);
                // Each license carries the line's license count of 5, set through LicenseLine.
                Assert.Equal(5, license.LicenseCount);
                Assert.Equal(new DateTime(2024, 3, 1), license.PurchaseInformation.PurchaseOrderDate);
                Assert.Equal("Order Vendor", license.Vendor.Name);
                // Status and origin take their default values.
                Assert.True(license.Status.IsDefault);
                Assert.True(license.Origin.IsDefault);
            }
        }

        [Fact]
        public void ReceiveCreatesUnassignedItemsFromTheRelationship()
        {
            string product = NewProduct();
            // The relationship supplies the manufacturer Maker and the vendor Seller checked on
            // each item.
            Relate(product);
            LineItem line = Line(product, 5, 12.5m);
            line.ProductInformation.PartNumber = "PN-7";
            // Asks for tracked items instead of licenses.
            line.ShouldCreateTrackedItems = true;
            // Starts at 1 created, so receiving 3 brings the count to 4.
            line.ItemsCreatedCount = 1;
            CreateOrder(line);

            Component.Receive(Session, line, 3);

            Assert.Equal(4, line.ItemsCreatedCount);
            SaveAndReopen();
            // Only 3 items exist, those from this receive; setting the count to 1 earlier created
            // none.
            List<int> ids = ItemIds(product);
            Assert.Equal(3, ids.Count);
            foreach (int id in ids)
            {
                Item item = ItemDAO.Instance().Retrieve(Session, id);
                Assert.Equal("Maker", item.ProductInfo.Manufacturer);
                Assert.Equal("Software", item.ProductInfo.ProductType);
                Assert.Equal("Seller", item.PurchaseVendor.Name);
                Assert.Equal("PN-7", item.ProductInfo.PartNumber);
                // Part number and price come from the line, manufacturer and vendor from the
                // relationship.
                Assert.Equal(12.5m, item.PurchaseInfo.Price);
                // New items are left unassigned.
                Assert.True(item.IsUnassigned);
            }
        }

        [Fact]
        public void ReceiveWithBothFlagsCreatesLicensesAndItems()
        {
            LineItem line = LicenseLine(1, NewTitle());
            // With both flags set, one receive creates licenses and items alike.
            line.ShouldCreateTrackedItems = true;
            PurchaseOrder order = CreateOrder(line);

            // Receiving 2 creates 2 licenses and 2 items.
            Component.Receive(Session, line, 2);

            Assert.Equal(2, line.LicensesCreatedCount);
            Assert.Equal(2, line.ItemsCreatedCount);
            Assert.Equal(2, Component.FindSoftwareLicenses(SaveAndReopen(), order.Number).Count);
            Assert.Equal(2, ItemIds(line.ProductInformation.Name).Count);
        }

        [Fact]
        public void ReceiveAllItemsReceivesWhatIsOutstandingAndReleasesTheOrder()
        {
            LineItem partly = Line(NewProduct(), 10, 1m);
            partly.ItemsReceivedCount = 3;
            PurchaseOrder order = CreateOrder(partly, Line(NewProduct(), 4, 1m));

            // Outstanding is 10 − 3 = 7 on the first line and 4 on the second.
            Component.ReceiveAllItems(Session, order.Id);

            SaveAndReopen();
            // The order gets a received date.
            Assert.True(Component.GetPurchaseOrder(Session, order.Id).ReceivedDate.HasValue);
            LineItemCollection lines = Component.GetLineItems(Session, order.Number);
            Assert.Equal(10, lines[0].ItemsReceivedCount);
            Assert.Equal(4, lines[1].ItemsReceivedCount);
            DBSession bobs = new DBSession(Bob);
            // Bob can lock the order afterwards, so receiving left no lock on it.
            Assert.True(PurchaseOrderDAO.Instance().Lock(bobs, order.Id));
            PurchaseOrderDAO.Instance().Unlock(bobs, order.Id);
        }

        [Fact]
        public void AssociatedTitlesAreFoundOnlyForARelatedProductWithRules()
        {
            int first = NewTitle();
            int second = NewTitle();
            // Two receive rules on one relationship; the ids come back in the order the rules were
            // inserted.
            LineItem related = LicenseLine(1, first, second);
            // A relationship with no receive rule.
            LineItem withoutRule = LicenseLine(1);
            // A product with no relationship at all.
            LineItem unknown = Licensed(NewProduct(), 1);

            IList ids = Component.FindAssociatedTitleIds(Session, related);

            Assert.True(Component.IsAssociatedWithTitle(Session, related));
            Assert.Equal(2, ids.Count);
            Assert.Equal(first, ids[0]);
            Assert.Equal(second, ids[1]);
            Assert.False(Component.IsAssociatedWithTitle(Session, withoutRule));
            Assert.False(Component.IsAssociatedWithTitle(Session, unknown));
            // Without a relationship the list is empty.
            Assert.Empty(Component.FindAssociatedTitleIds(Session, unknown));
        }

        [Fact]
        public void SetPurchaseOrderNumberMovesTheLicensesOnlyWhenItCanLockTheirTitles()
        {
            int titleId = NewTitle();
            LineItem line = LicenseLine(1, titleId);
            PurchaseOrder order = CreateOrder(line);
            Component.Receive(Session, line, 2);
            string oldNumber = order.Number;
            order.Number = "R-" + Guid.NewGuid().ToString("N");
            DBSession bobs = new DBSession(Bob);
            // Bob holds the title that the licenses are on.
            SoftwareTitleDAO.Instance().Lock(bobs, titleId);

            // Refused while bob holds the title, so the licenses stay under the old number.
            Assert.False(Component.SetPurchaseOrderNumber(Session, order, oldNumber));
            Session.SaveChanges();
            Assert.Equal(2, Component.FindSoftwareLicenses(Session, oldNumber).Count);
            // True means bob still held the lock up to here.
            Assert.True(SoftwareTitleDAO.Instance().Unlock(bobs, titleId));

            // After bob lets go, the move succeeds.
            Assert.True(Component.SetPurchaseOrderNumber(Session, order, oldNumber));
            SaveAndReopen();
            Assert.Equal(2, Component.FindSoftwareLicenses(Session, order.Number).Count);
            Assert.Empty(Component.FindSoftwareLicenses(Session, oldNumber));
            // Bob can lock the title again, so the title is left unlocked after the move.
            Assert.True(SoftwareTitleDAO.Instance().Lock(bobs, titleId));
            SoftwareTitleDAO.Instance().Unlock(bobs, titleId);
        }

        [Fact]
        public void FindSoftwareLicensesGivesTheLicensesOfThatOrder()
        {
            int titleId = NewTitle();
            LineItem first = LicenseLine(1, titleId);
            LineItem second = LicenseLine(1, titleId);
            PurchaseOrder firstOrder = CreateOrder(first);
            PurchaseOrder secondOrder = CreateOrder(second);
            // 2 licenses for the first order and 1 for the second, all on the same title.
            Component.Receive(Session, first, 2);
            Component.Receive(Session, second, 1);

            SoftwareLicenseCollection licenses = Component.FindSoftwareLicenses(SaveAndReopen(), firstOrder.Number);

            // Only the first order's licenses come back, although both orders share a title.
            Assert.Equal(2, licenses.Count);
            Assert.Single(Component.FindSoftwareLicenses(Session, secondOrder.Number));
        }

        [Fact]
        public void ReceivingLicensesIsRefusedWithoutARelationshipARuleOrALicenseCount()
        {
            LineItem noRelationship = Licensed(NewProduct(), 1);
            LineItem noRule = LicenseLine(1);
            // A null license count, with a title and its rule in place.
            LineItem noCount = LicenseLine(null, NewTitle());
            CreateOrder(noRelationship, noRule, noCount);

            // A missing relationship and a missing rule both count as an invalid title; the null
            // license count fails the line instead.
            Assert.Throws<InvalidSoftwareTitleException>(() => Component.Receive(Session, noRelationship, 1));
            Assert.Throws<InvalidSoftwareTitleException>(() => Component.Receive(Session, noRule, 1));
            Assert.Throws<LineItemReceiveException>(() => Component.Receive(Session, noCount, 1));
        }

        [Fact]
        public void ReceivingLicensesIsRefusedWhileBobHoldsTheTitle()
        {
            int titleId = NewTitle();
            LineItem line = LicenseLine(1, titleId);
            PurchaseOrder order = CreateOrder(line);
            DBSession bobs = new DBSession(Bob);
            // Reading with the lock flag gives bob the title's lock.
            SoftwareTitleDAO.Instance().Retrieve(bobs, titleId, true);

            // Receiving needs that title, so it fails with a message naming bob.
            PurchasingException refused = Assert.Throws<PurchasingException>(() => Component.Receive(Session, line, 2));

            Assert.Contains("bob", refused.Message);
            // Nothing was created by the failed receive.
            Assert.Empty(Component.FindSoftwareLicenses(SaveAndReopen(), order.Number));
            SoftwareTitleDAO.Instance().Unlock(bobs, titleId);
        }

        [Fact]
        public void ReceivingAllItemsIsRefusedWhileBobHoldsTheOrder()
        {
            PurchaseOrder order = CreateOrder(Line(NewProduct(), 2, 1m));
            DBSession bobs = new DBSession(Bob);
            // Bob locks the order directly through the data access layer.
            PurchaseOrderDAO.Instance().Lock(bobs, order.Id);

            PessimisticLockException refused = Assert.Throws<PessimisticLockException>(() => Component.ReceiveAllItems(Session, order.Id));

            Assert.Equal("bob", refused.LockedBy);
            // The line in memory stays at 0 received.
            Assert.Equal(0, order.LineItems[0].ItemsReceivedCount);
            PurchaseOrderDAO.Instance().Unlock(bobs, order.Id);
        }

        [Fact]
        public void ReceivingAllItemsOfAHeldOrderWrapsAFailure()
        {
            // Licenses are asked for on a product with no relationship, so receiving this line
            // fails.
            LineItem line = Licensed(NewProduct(), 1);
            // Alice reads the order with its lock and passes the held object to ReceiveAllItems.
            PurchaseOrder order = Component.GetPurchaseOrder(Session, CreateOrder(line).Id, true);

            // The line's failure comes out wrapped in a PurchaseOrderReceiveException.
            Assert.Throws<PurchaseOrderReceiveException>(() => Component.ReceiveAllItems(Session, order));

            // Frees alice's lock on the order.
            Component.UnlockPurchaseOrder(Session, order);
        }

        private static string NewProduct()
        {
            // A GUID in the name keeps rows from other tests out of lookups by product name.
            return "Product " + Guid.NewGuid().ToString("N");
        }

        private int NewTitle()
        {
            SoftwareTitle title = new SoftwareTitle();
            title.Name = "Title " + Guid.NewGuid().ToString("N");
            // Stored, returning the new title's id.
            return SoftwareTitleDAO.Instance().CreateAndLoad(Session, title).Id;
        }

        /// <summary>
        /// A relationship of the product (type Software) from Maker, sold by Seller.
        /// </summary>
        private int Relate(string product)
        {
            PurchasingProductRelationship relationship = new PurchasingProductRelationship();
            relationship.Name = product;
            relationship.Type = "Software";
            relationship.Manufacturer = "Maker";
            relationship.Vendor = "Seller";
            // Returns the stored relationship's id, which the receive rules refer to.
            return PurchasingProductRelationshipDAO.Instance().CreateAndLoad(Session, relationship).Id;
        }

        private static LineItem Licensed(string product, int? licenseCount)
        {
            LineItem line = Line(product, 10, 20m);
            line.ShouldCreateSoftwareLicenses = true;
            // Null leaves the license count unset.
            line.LicenseCount = licenseCount;
            return line;
        }

        /// <summary>
        /// A license line for a new product with a relationship and a receive rule per title.
        /// </summary>
        private LineItem LicenseLine(int? licenseCount, params int[] titleIds)
        {
            string product = NewProduct();
            int relationshipId = Relate(product);
            foreach (int titleId in titleIds)
            {
                // One rule per title links this relationship to that title.
                Execute("INSERT INTO PRODUCT_RECEIVE_RULE (RELATIONSHIP_ID, TITLE_ID) VALUES (@p0, @p1)", relationshipId, titleId);
            }
            return Licensed(product, licenseCount);
        }

        private static List<int> ItemIds(string product)
        {
            List<int> ids = new List<int>();
            using (DataAccess db = DataAccessFactory.GetInstance())
            {
                // Items are matched on their PRODUCT column, the product name, which NewProduct
                // makes unique per test.
                foreach (DataRow row in db.Query("SELECT ID FROM ITEM WHERE PRODUCT = @p0", product).Rows)
                {
                    ids.Add(Convert.ToInt32(row[0]));
                }
            }
            return ids;
        }
    }
}

/*
 * Tests the purchase order operations of the purchasing component: number generation, building a
 * new order from the settings, storing and reading it back, pessimistic locking between alice and
 * bob, lookups by list, info and number, line items, total calculation, bulk delete and not-found
 * handling. Each test runs as alice through the base class's Component and Session, and starts a
 * second component for bob where another user is needed. SaveAndReopen is used to read back what
 * was stored in a new session. Tests in which bob takes a lock release it before they end, so
 * later tests can lock the same rows.
 */
using System;
using System.Linq;

using TrackIt.Business.Purchasing;
using TrackIt.Business.Purchasing.PurchasingImpl;
using TrackIt.Core.BOM;
using TrackIt.Core.BOM.Administration;
using TrackIt.Core.BOM.Common;
using TrackIt.Core.BOM.Purchasing;
using TrackIt.Core.DataAccess;
using TrackIt.Framework.ErrorHandling;

using Xunit;

namespace TrackIt.Business.Purchasing.Tests
{
    public class PurchaseOrderTests : PurchasingTestBase
    {
        [Fact]
        public void NumbersComeFromTheGeneratorOneAfterAnother()
        {
            // Each call takes the next number from the generator, so two calls in a row differ by
            // one.
            int first = Component.GetNextPurchaseOrderNumber(Session);

            Assert.Equal(first + 1, Component.GetNextPurchaseOrderNumber(Session));
        }

        [Fact]
        public void BuiltOrderTakesNumberAddressesAndTaxRateFromTheSettings()
        {
            Purchasing.ConfigurationManager.PurchasingSalesTaxConfiguration.POTaxRate = 8.5;

            // Built with the numbering setting as shipped, which here hands out a number.
            PurchaseOrder numbered = Component.BuildPurchaseOrder(Session, false);
            Purchasing.ConfigurationManager.PurchaseOrderNumberingConfiguration.AutoIncrementPurchaseOrders = false;
            // With numbering off, the order is built without a number.
            PurchaseOrder unnumbered = Component.BuildPurchaseOrder(Session, false);

            // Only the numbered build took a number from the generator, so the next one is one
            // above it.
            Assert.Equal(Component.GetNextPurchaseOrderNumber(Session) - 1, int.Parse(numbered.Number));
            Assert.Null(unnumbered.Number);
            // Bill-to is the four configured address lines joined with new lines, the fourth one
            // empty.
            Assert.Equal(string.Join(Environment.NewLine, "Accounts Payable", "1 Main Street", "Springfield", ""), numbered.BillingInformation.BillTo);
            Assert.StartsWith("Receiving Dock" + Environment.NewLine, numbered.ShippingInformation.ShipTo);
            Assert.Equal(8.5, numbered.BillingInformation.TaxRate);
            // Building does not store the order, so it has no id yet.
            Assert.Equal(0, numbered.Id);
        }

        [Fact]
        public void OrderIsStoredWithEveryFieldAndChangesOnlyWhenPersistedAndSaved()
        {
            PurchaseOrder order = Component.BuildPurchaseOrder(Session, false);
            // A date with a time of day, to check that the time part survives storage.
            order.CreatedDate = new DateTime(2026, 1, 2, 3, 4, 5);
            order.RequiredByDate = new DateTime(2026, 2, 1);
            order.RequestedBy = new UserInfo("carol");
            order.Note = "note";
            order.Comment = "comment";
            order.BillingInformation.TaxRate = 7.5;
            order.BillingInformation.PaymentTerms = "30 days";
            order.ShippingInformation.Comment = "by road";
            order.ShippingInformation.ShippingCharge = 4.25m;
            order.VendorInformation.Vendor = new VendorInfo("Acme");
            order.VendorInformation.Contact = "Dan";
            order.VendorInformation.Address.Line3 = "Dock 3";
            order.VendorInformation.Phone.Number = "555-1";
            order.VendorInformation.Fax.Number = "555-2";
            // Text field 4 and date field 2 check that fields other than the first are stored too.
            order.UserDefinedFields[UserDefinedFieldType.TextField][3].Value = "text 4";
            order.UserDefinedFields[UserDefinedFieldType.DateField][1].Value = new DateTime(2026, 3, 4);
            order.UserDefinedFields[UserDefinedFieldType.MoneyField][0].Value = 12.5;
            order.UserDefinedFields[UserDefinedFieldType.NumberField][0].Value = 7;
            order.LineItems.Add(Line("Suite", 2, 10.25m));
            // Creating stores the order and returns it with its new id.
            int id = Component.CreatePurchaseOrder(Session, order).Id;

            // SaveAndReopen returns the new session, so the order is read fresh rather than from
            // alice's old session.
            PurchaseOrder stored = Component.GetPurchaseOrder(SaveAndReopen(), id);

            // The reloaded order is a different object, so the checks below compare stored values.
            Assert.NotSame(order, stored);
            Assert.Equal(order.Number, stored.Number);
            Assert.Equal(order.CreatedDate, stored.CreatedDate);
            Assert.Equal(order.RequiredByDate, stored.RequiredByDate);
            Assert.Null(stored.ReceivedDate);
            Assert.Equal("carol", stored.RequestedBy.Name);
            Assert.Equal(new[] { "note", "comment", order.BillingInformation.BillTo, "30 days", order.ShippingInformation.ShipTo, "by road", "Acme", "Dan", "Dock 3", "555-1", "555-2" },
                new[] { stored.Note, stored.Comment, stored.BillingInformation.BillTo, stored.BillingInformation.PaymentTerms, stored.ShippingInformation.ShipTo, stored.ShippingInformation.Comment, stored.VendorInformation.Vendor.Name, stored.VendorInformation.Contact, stored.VendorInformation.Address.Line3, stored.VendorInformation.Phone.Number, stored.VendorInformation.Fax.Number });
            Assert.Equal(7.5, stored.BillingInformation.TaxRate);
            Assert.Equal(4.25m, stored.ShippingInformation.ShippingCharge);
            Assert.Equal(new object[] { "text 4", new DateTime(2026, 3, 4), 12.5, 7 },
                new[] { stored.UserDefinedFields[UserDefinedFieldType.TextField][3].Value, stored.UserDefinedFields[UserDefinedFieldType.DateField][1].Value, stored.UserDefinedFields[UserDefinedFieldType.MoneyField][0].Value, stored.UserDefinedFields[UserDefinedFieldType.NumberField][0].Value });
            LineItem line = Assert.Single(stored.LineItems);
            // The line keeps its order's number, and its Parent is the reloaded order.
            Assert.Equal(new object[] { "Suite", 2, 10.25m, order.Number, stored }, new object[] { line.ProductInformation.Name, line.Quantity, line.Price, line.PurchaseOrderNumber, line.Parent });

            stored.Note = "not saved";
            // Closing without SaveChanges drops the change made to the note.
            Session.Close();
            // A new session still reads the saved note.
            Assert.Equal("note", Component.GetPurchaseOrder(new DBSession(Alice), id).Note);

            PurchaseOrder changed = Component.GetPurchaseOrder(Session, id);
            changed.Note = "changed";
            // Persisting and then saving makes the change stick.
            Component.PersistPurchaseOrder(Session, changed);
            Assert.Equal("changed", Component.GetPurchaseOrder(SaveAndReopen(), id).Note);
        }

        [Fact]
        public void LockIsHeldByOneUserUntilTheHolderUnlocksIt()
        {
            int id = CreateOrder().Id;
            DBSession bobs = new DBSession(Bob);
            using (PurchasingLocal bobsComponent = Start(Bob))
            {
                // Alice's read with the lock flag takes the lock.
                Assert.True(Component.GetPurchaseOrder(Session, id, true).WasLocked);

                PurchaseOrder refused = bobsComponent.GetPurchaseOrder(bobs, id, true);
                // Bob's read still returns the order, but without the lock and naming alice as the
                // holder.
                Assert.False(refused.WasLocked);
                Assert.Equal("alice", refused.LockedBy);
                // Bob cannot unlock what alice holds.
                Assert.False(bobsComponent.UnlockPurchaseOrder(bobs, refused));

                PurchaseOrder again = Component.GetPurchaseOrder(Session, id);
                // Locking again as the holder succeeds and marks the order as already locked by
                // self.
                Assert.True(Component.LockPurchaseOrder(Session, again));
                Assert.True(again.WasAlreadyLockedBySelf);

                Assert.True(Component.UnlockPurchaseOrder(Session, again));
                // Once alice unlocks, bob's lock succeeds, and as a fresh lock it is not marked as
                // already held.
                Assert.True(bobsComponent.LockPurchaseOrder(bobs, refused));
                Assert.False(refused.WasAlreadyLockedBySelf);
                Assert.True(bobsComponent.UnlockPurchaseOrder(bobs, refused));
            }
        }

        [Fact]
        public void OrderIsFoundByListsInfosAndNumber()
        {
            PurchaseOrder order = CreateOrder();
            DBSession session = SaveAndReopen();

            Assert.Contains(Component.GetAllPurchaseOrders(session), o => o.Id == order.Id);
            PurchaseOrderInfo info = Assert.Single(Component.GetAllPurchaseOrderInfos(session), i => i.Id == order.Id);
            Assert.Equal(order.Number, info.Number);
            Assert.Equal(order.Number, Component.GetPurchaseOrderInfo(session, order.Id).Number);
            // Converting an info gives the same instance the session returns for that id.
            Assert.Same(Component.GetPurchaseOrder(session, order.Id), Component.Convert(session, info));
            // Lookup by number yields a collection; this number is unique, so there is one match.
            Assert.Equal(order.Id, Assert.Single(Component.GetPurchaseOrderByNumber(session, order.Number)).Id);
        }

        [Fact]
        public void LineItemsAreStoredUnderTheirOrderAndFoundAgain()
        {
            PurchaseOrder order = CreateOrder(Line("Suite", 1, 3m));
            LineItem added = Line("Cable", 4, 2m);
            // The number ties the new line to the order.
            added.PurchaseOrderNumber = order.Number;
            added = Component.CreateLineItem(Session, added);
            // The new line is attached to the order object already held in the session.
            Assert.Same(order, added.Parent);
            added.Quantity = 6;
            // The changed quantity of 6 is what must be read back.
            Component.PersistLineItem(Session, added);

            DBSession session = SaveAndReopen();
            LineItem stored = Component.GetLineItem(session, added.Id);

            Assert.Equal(6, stored.Quantity);
            Assert.Equal(order.Id, stored.Parent.Id);
            // The reloaded order has the line from creation and the added one.
            Assert.Equal(2, stored.Parent.LineItems.Count);
            Assert.Contains(stored, Component.GetAllLineItems(session));
            Assert.Equal("Cable", Assert.Single(Component.GetAllLineItemInfos(session), i => i.Id == added.Id).ProductName);
            LineItemInfo info = Component.GetLineItemInfo(session, added.Id);
            // Converting a line info gives the same instance the session already holds.
            Assert.Same(stored, Component.Convert(session, info));
            // Lines come back for the order's number in the order they were added.
            Assert.Equal(new[] { "Suite", "Cable" }, Component.GetLineItems(session, order.Number).Select(l => l.ProductInformation.Name));
        }

        [Fact]
        public void TotalTaxesTheShippingOnlyWhenTheSettingsSaySo()
        {
            PurchaseOrder order = new PurchaseOrder();
            order.LineItems.Add(Line("Suite", 2, 10.00m));
            order.LineItems.Add(Line("Cable", 1, 5.50m));
            order.ShippingInformation.ShippingCharge = 4.00m;
            order.BillingInformation.TaxRate = 10;

            Purchasing.ConfigurationManager.PurchasingSalesTaxConfiguration.POTaxShipping = false;
            Component.CalculateTotal(order);
            Assert.Equal(32.05m, order.Total);

            Purchasing.ConfigurationManager.PurchasingSalesTaxConfiguration.POTaxShipping = true;
            Component.CalculateTotal(order);
            // With shipping taxed too: (25.50 + 4.00) × 1.10 = 32.45.
            Assert.Equal(32.45m, order.Total);
        }

        [Fact]
        public void DeletingOrdersReportsWhatBecameOfEachId()
        {
            PurchaseOrder free = CreateOrder(Line("Suite", 1, 1m));
            int lockedId = CreateOrder().Id;
            DBSession bobs = new DBSession(Bob);
            using (PurchasingLocal bobsComponent = Start(Bob))
            {
                // Bob holds the second order's lock, so alice may not delete it.
                Assert.True(bobsComponent.GetPurchaseOrder(bobs, lockedId, true).WasLocked);

                // One free id, one that no order has and one held by bob; each gets its own reason
                // in the outcome.
                DeletePurchaseOrdersOutcome outcome = Component.DeletePurchaseOrders(Session, new IdCollection { free.Id, int.MaxValue, lockedId });

                Assert.Equal(DeletePurchaseOrderFailureReason.None, outcome[free.Id]);
                Assert.Equal(DeletePurchaseOrderFailureReason.ObjectNotFound, outcome[int.MaxValue]);
                Assert.Equal(DeletePurchaseOrderFailureReason.ObjectLockedByOtherUser, outcome[lockedId]);
                DBSession session = SaveAndReopen();
                Assert.Throws<ObjectNotFoundException>(() => Component.GetPurchaseOrder(session, free.Id));
                // The deleted order's lines are gone with it.
                Assert.Empty(Component.GetLineItems(session, free.Number));
                // The order held by bob is still there.
                Assert.Equal(lockedId, Component.GetPurchaseOrder(session, lockedId).Id);
                // Frees bob's lock so later tests can lock the order.
                bobsComponent.UnlockPurchaseOrder(bobs, bobsComponent.GetPurchaseOrder(bobs, lockedId));
            }
        }

        [Fact]
        public void MissingOrderComesBackAsNotFound()
        {
            // Asking for an id no order has, even with the lock flag, throws
            // ObjectNotFoundException.
            Assert.Throws<ObjectNotFoundException>(() => Component.GetPurchaseOrder(Session, int.MaxValue, true));
        }
    }
}

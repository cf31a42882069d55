/*
 * Tests copying, deleting and searching purchase orders through the purchasing component, mostly
 * against one stored order with two lines, a shipping charge and an attached file.
 * StoredOrderWithAttachment builds that order and reads it back. Each test then copies or deletes
 * it, and after SaveAndReopen checks the result through AssertCopies, which expects exactly two
 * copies. BobCanLock probes whether alice's lock on the order is still held by trying to take it
 * as bob. The search test stores its own orders tagged with a fresh GUID and reads the matching
 * ids through FoundIds.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

using TrackIt.Business.Purchasing;
using TrackIt.Business.Purchasing.PurchasingImpl;
using TrackIt.Core.BOM;
using TrackIt.Core.BOM.Purchasing;
using TrackIt.Core.DataAccess;
using TrackIt.Framework.ErrorHandling;

using Xunit;

namespace TrackIt.Business.Purchasing.Tests
{
    public class CopySearchTests : PurchasingTestBase
    {
        /// <summary>
        /// Name of the file written into the original's folder and expected again in each copy's
        /// folder.
        /// </summary>
        private const string Attachment = "quote.txt";

        [Fact]
        public void CopyByIdMakesNumberedCopiesWithResetLinesAndAttachmentAndReleasesTheLock()
        {
            PurchaseOrder original = StoredOrderWithAttachment();

            IdCollection ids = Component.CopyPurchaseOrder(Session, original.Id, 2, true);
            // Bob's separate session already reads the copy before alice's session is saved, and
            // its first line shows 0 received although the original's shows 4.
            Assert.Equal(0, Component.GetPurchaseOrder(new DBSession(Bob), ids[0]).LineItems[0].ItemsReceivedCount);
            SaveAndReopen();

            AssertCopies(ids, original.Number, true);
            // The original is left as it was: its first line still has 4 of 10 received.
            Assert.Equal(4, Component.GetPurchaseOrder(Session, original.Id).LineItems[0].ItemsReceivedCount);
            // Copying by id while alice held no lock leaves the order unlocked afterwards, so bob
            // can take it.
            Assert.True(BobCanLock(original.Id));
        }

        [Fact]
        public void CopyByIdWithoutLinesRecalculatesTheTotalAndKeepsTheCallersLock()
        {
            PurchaseOrder original = StoredOrderWithAttachment();
            // Alice holds the lock before copying; the end of the test checks that the copy leaves
            // it in place.
            Assert.True(Component.GetPurchaseOrder(Session, original.Id, true).WasLocked);

            IdCollection ids = Component.CopyPurchaseOrder(Session, original.Id, 2, false);
            Assert.Empty(Component.GetPurchaseOrder(new DBSession(Bob), ids[0]).LineItems);
            SaveAndReopen();

            AssertCopies(ids, original.Number, false);
            // With no lines copied, the recalculated total is only the 5 shipping charge, down
            // from the original's 60.
            Assert.All(ids, id => Assert.Equal(5m, Component.GetPurchaseOrder(Session, id).Total));
            Assert.False(BobCanLock(original.Id));
        }

        [Fact]
        public void CopyOfAHeldOrderMakesNumberedCopiesWithResetLinesAndAttachment()
        {
            // Alice reads and locks the order, then copies the object she holds.
            PurchaseOrder held = Component.GetPurchaseOrder(Session, StoredOrderWithAttachment().Id, true);
            Assert.True(held.WasLocked);

            IdCollection ids = Component.CopyPurchaseOrder(Session, held, 2, true);
            SaveAndReopen();

            AssertCopies(ids, held.Number, true);
            // Copying the held order does not release alice's lock.
            Assert.False(BobCanLock(held.Id));
        }

        [Fact]
        public void CopyIsRefusedOutsideOneToTenCopiesOrWhenAnotherUserHoldsTheOrder()
        {
            PurchaseOrder original = StoredOrderWithAttachment();

            // 0 and 11 lie just outside the allowed 1 to 10; both the by-id and by-object
            // overloads wrap the ArgumentOutOfRangeException in a PurchasingException.
            foreach (int numCopies in new[] { 0, 11 })
            {
                PurchasingException byId = Assert.Throws<PurchasingException>(() => Component.CopyPurchaseOrder(Session, original.Id, numCopies, true));
                Assert.IsType<ArgumentOutOfRangeException>(byId.InnerException);
                PurchasingException byOrder = Assert.Throws<PurchasingException>(() => Component.CopyPurchaseOrder(Session, original, numCopies, true));
                Assert.IsType<ArgumentOutOfRangeException>(byOrder.InnerException);
            }

            using (PurchasingLocal bobs = Start(Bob))
            {
                DBSession bobSession = new DBSession(Bob);
                PurchaseOrder bobsOrder = bobs.GetPurchaseOrder(bobSession, original.Id, true);
                Assert.True(bobsOrder.WasLocked);
                try
                {
                    // With bob holding the order, copying by id fails with the lock exception that
                    // names him as the holder.
                    PessimisticLockException refused = Assert.Throws<PessimisticLockException>(() => Component.CopyPurchaseOrder(Session, original.Id, 1, true));
                    Assert.Equal("bob", refused.LockedBy);
                }
                finally
                {
                    // Released in finally so that a failed assertion does not leave bob's lock on
                    // the order for later tests.
                    bobs.UnlockPurchaseOrder(bobSession, bobsOrder);
                }
            }
        }

        [Fact]
        public void DeletingAnOrderRemovesItsAttachmentFolder()
        {
            PurchaseOrder order = StoredOrderWithAttachment();

            Component.DeletePurchaseOrder(Session, order);
            SaveAndReopen();

            // Deleting the order also removes its attachment folder from storage, and the order is
            // no longer found.
            Assert.False(Directory.Exists(StorageFolder(order.Id)));
            Assert.Throws<ObjectNotFoundException>(() => Component.GetPurchaseOrder(Session, order.Id));
        }

        [Fact]
        public void SearchFindsEachOrderWithTheTermsInItsOwnOrItsLinesTextOnce()
        {
            // A fresh GUID as search text keeps orders stored by other tests from matching.
            string terms = Guid.NewGuid().ToString("N");
            PurchaseOrder byComment = CreateOrder(Line("Paper", 1, 1m));
            // Upper-cased in the comment, so the match must ignore case.
            byComment.Comment = "see " + terms.ToUpperInvariant() + " here";
            PurchaseOrder byLine = CreateOrder(Line("Toner " + terms, 1, 1m));
            // Matches in two lines and in the note must still yield this order only once.
            PurchaseOrder byBoth = CreateOrder(Line(terms + " A", 1, 1m), Line(terms + " B", 1, 1m));
            byBoth.Note = terms;
            // This order does not contain the terms and must not be found.
            CreateOrder(Line("Stapler", 1, 1m));
            SaveAndReopen();

            Assert.Equal(
                new[] { byComment.Id, byLine.Id, byBoth.Id }.OrderBy(id => id),
                FoundIds(terms).OrderBy(id => id));
            // An unused GUID finds nothing.
            Assert.Empty(FoundIds(Guid.NewGuid().ToString("N")));
        }

        /// <summary>
        /// An order created long ago and received, with two lines, one 4 of 10 received, a total
        /// of 60 with 5 shipping, and an attached file; read back in a new session.
        /// </summary>
        private PurchaseOrder StoredOrderWithAttachment()
        {
            // Worked total: 10 × 2.5 = 25 plus 3 × 10 = 30 plus the 5 shipping charge gives the 60
            // checked below.
            LineItem received = Line("Widget", 10, 2.5m);
            received.ItemsReceivedCount = 4;
            PurchaseOrder order = CreateOrder(received, Line("Gadget", 3, 10m));
            // Old dates, so AssertCopies can tell that a copy gets a new created date and no
            // received date.
            order.CreatedDate = new DateTime(2020, 1, 1);
            order.ReceivedDate = new DateTime(2020, 2, 1);
            order.ShippingInformation.ShippingCharge = 5m;
            Component.CalculateTotal(order);
            Assert.Equal(60m, order.Total);
            SaveAndReopen();

            // The folder is created after the save, once the order's id is known, and holds the
            // file each copy must carry.
            Directory.CreateDirectory(StorageFolder(order.Id));
            File.WriteAllText(Path.Combine(StorageFolder(order.Id), Attachment), "quote");
            // Read back in the new session from SaveAndReopen rather than returning the object
            // that was built.
            return Component.GetPurchaseOrder(Session, order.Id);
        }

        private void AssertCopies(IdCollection ids, string originalNumber, bool withLines)
        {
            Assert.Equal(2, ids.Count);
            // Seeded with the original's number, so Add fails for a copy that reuses it or another
            // copy's number.
            HashSet<string> numbers = new HashSet<string> { originalNumber };
            foreach (int id in ids)
            {
                PurchaseOrder copy = Component.GetPurchaseOrder(Session, id);
                Assert.True(numbers.Add(copy.Number));
                // A copy's created date is set to the time of copying, within the last minute.
                Assert.InRange(copy.CreatedDate.Value, DateTime.Now.AddMinutes(-1), DateTime.Now);
                Assert.Null(copy.ReceivedDate);
                Assert.Equal(withLines ? new[] { "Widget", "Gadget" } : new string[0],
                    copy.LineItems.Select(line => line.ProductInformation.Name));
                Assert.All(copy.LineItems, line => Assert.Equal(0, line.ItemsReceivedCount));
                // Lines read back by the copy's number must also show no received items, not only
                // those on the order object.
                Assert.All(Component.GetLineItems(Session, copy.Number), line => Assert.Equal(0, line.ItemsReceivedCount));
                // Each copy gets the original's attachment in its own folder.
                Assert.True(File.Exists(Path.Combine(StorageFolder(id), Attachment)));
            }
        }

        /// <summary>
        /// Whether bob gets the order's lock; he lets it go again.
        /// </summary>
        private static bool BobCanLock(int id)
        {
            using (PurchasingLocal bobs = Start(Bob))
            {
                DBSession bobSession = new DBSession(Bob);
                PurchaseOrder order = bobs.GetPurchaseOrder(bobSession, id, true);
                // Unlocks only when the lock was his, so a lock held by alice stays in place.
                if (order.WasLocked)
                {
                    bobs.UnlockPurchaseOrder(bobSession, order);
                }
                return order.WasLocked;
            }
        }

        private IEnumerable<int> FoundIds(string terms)
        {
            // Runs the search, then turns its result into a data set whose PURCHASE table has a
            // row per matching order.
            DataTable table = Component.GetPurchasingSearchResults(Session, Component.SearchPurchasing(Session, terms)).Tables["PURCHASE"];
            return table.Rows.Cast<DataRow>().Select(row => Convert.ToInt32(row["Id"])).ToList();
        }
    }
}

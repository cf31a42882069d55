/*
 * Tests how a new purchase order is filled from stored defaults and settings, how the order email
 * and the notification message are built, and how StringUtility.Shorten cuts text. The defaults
 * test writes rows into the LOCALIZATION table through StoreDefault and changes the address,
 * numbering and tax settings in memory. Its finally block puts the addresses back and deletes the
 * rows; the base class restores numbering and tax after each test.
 */
using System;
using System.Collections.Generic;

using TrackIt.Business.Purchasing;
using TrackIt.Core.BOM.Common;
using TrackIt.Core.BOM.Notification;
using TrackIt.Core.BOM.Purchasing;
using TrackIt.Core.Localization;
using TrackIt.Utility.Common;

using Xunit;

namespace TrackIt.Business.Purchasing.Tests
{
    public class DefaultsAndMessagesTests : PurchasingTestBase
    {
        /// <summary>
        /// Ids written by StoreDefault in this test, deleted again in the finally block; an id
        /// stored twice is listed twice, and the second delete simply finds nothing.
        /// </summary>
        private readonly List<int> _stored = new List<int>();

        private void StoreDefault(IdLabelEnum id, string value)
        {
            _stored.Add((int)id);
            // INSERT OR REPLACE lets a later call for the same id overwrite the earlier default,
            // as the second NUMBERFIELD1 value does.
            Execute("INSERT OR REPLACE INTO LOCALIZATION (ID, DEFAULT_VALUE) VALUES (@p0, @p1)", (int)id, value);
        }

        /// <summary>
        /// Takes eight values: the first four are the bill-to lines, the last four the ship-to
        /// lines.
        /// </summary>
        private static void SetAddresses(PurchasingBillToShipToAddressesConfiguration a, string[] v)
        {
            a.BillToAddress1 = v[0];
            a.BillToAddress2 = v[1];
            a.BillToAddress3 = v[2];
            a.BillToAddress4 = v[3];
            a.ShipToAddress1 = v[4];
            a.ShipToAddress2 = v[5];
            a.ShipToAddress3 = v[6];
            a.ShipToAddress4 = v[7];
        }

        [Fact]
        public void BuildingWithDefaultsFillsTheOrderAndLeavesConfiguredValuesAlone()
        {
            PurchasingBillToShipToAddressesConfiguration addresses = Purchasing.ConfigurationManager.PurchasingBillToShipToAddressesConfiguration;
            // The shipped addresses, kept in the order SetAddresses uses, so they can be put back
            // afterwards.
            string[] shipped =
            {
                addresses.BillToAddress1, addresses.BillToAddress2, addresses.BillToAddress3, addresses.BillToAddress4,
                addresses.ShipToAddress1, addresses.ShipToAddress2, addresses.ShipToAddress3, addresses.ShipToAddress4
            };
            try
            {
                StoreDefault(IdLabelEnum.PURCHASING_VENDORINFO_VENDOR, "Acme");
                StoreDefault(IdLabelEnum.PURCHASING_VENDORINFO_CONTACT, "Jo Smith");
                StoreDefault(IdLabelEnum.PURCHASING_VENDORINFO_PHONENUMBER, "555-0100");
                StoreDefault(IdLabelEnum.PURCHASING_ORDERINFO_NOTE, "Fragile");
                StoreDefault(IdLabelEnum.PURCHASING_ORDERBILLINGINFO_PAYMENTTERMS, "Net 30");
                StoreDefault(IdLabelEnum.PURCHASING_USERINFO_TEXTFIELD1, "Project X");
                StoreDefault(IdLabelEnum.PURCHASING_USERINFO_NUMBERFIELD1, "7");
                StoreDefault(IdLabelEnum.PURCHASING_USERINFO_MONEYFIELD1, "12.5");
                StoreDefault(IdLabelEnum.PURCHASING_CREATEDDATE, "today");
                StoreDefault(IdLabelEnum.PURCHASING_ORDERBILLINGINFO_TAXRATE, "6.5");
                StoreDefault(IdLabelEnum.PURCHASING_ORDERBILLINGINFO_BILLTO, "Default bill-to");
                StoreDefault(IdLabelEnum.PURCHASING_SHIPORDERINFO_SHIPTO, "Default ship-to");
                StoreDefault(IdLabelEnum.PURCHASING_PONUM, "PO-DEFAULT");

                // Settings left empty: bill-to, ship-to, number and tax rate take their defaults.
                SetAddresses(addresses, new string[8]);
                // With numbering turned off, the stored number default applies.
                Purchasing.ConfigurationManager.PurchaseOrderNumberingConfiguration.AutoIncrementPurchaseOrders = false;
                // A null tax rate setting lets the 6.5 default apply.
                Purchasing.ConfigurationManager.PurchasingSalesTaxConfiguration.POTaxRate = null;
                DateTime before = DateTime.Now;
                PurchaseOrder order = Component.BuildPurchaseOrder(Session, true);
                DateTime after = DateTime.Now;

                Assert.Equal("Acme", order.VendorInformation.Vendor.Name);
                Assert.Equal("Jo Smith", order.VendorInformation.Contact);
                Assert.Equal("555-0100", order.VendorInformation.Phone.Number);
                Assert.Equal("Fragile", order.Note);
                Assert.Equal("Net 30", order.BillingInformation.PaymentTerms);
                Assert.Equal("Project X", order.UserDefinedFields[UserDefinedFieldType.TextField][0].Value);
                // The stored text "7" comes back as an int, hence the cast to object for a typed
                // comparison.
                Assert.Equal((object)7, order.UserDefinedFields[UserDefinedFieldType.NumberField][0].Value);
                // "12.5" comes back as a double.
                Assert.Equal((object)12.5, order.UserDefinedFields[UserDefinedFieldType.MoneyField][0].Value);
                // The default "today" gives the build time, between the two readings taken around
                // the call.
                Assert.InRange(order.CreatedDate.Value, before, after);
                Assert.Equal(6.5, order.BillingInformation.TaxRate);
                Assert.Equal("Default bill-to", order.BillingInformation.BillTo);
                Assert.Equal("Default ship-to", order.ShippingInformation.ShipTo);
                Assert.Equal("PO-DEFAULT", order.Number);

                // Settings filled in: they stay; a number default that does not parse is dropped.
                SetAddresses(addresses, shipped);
                Purchasing.ConfigurationManager.PurchaseOrderNumberingConfiguration.AutoIncrementPurchaseOrders = true;
                Purchasing.ConfigurationManager.PurchasingSalesTaxConfiguration.POTaxRate = 8.25;
                // Replaces the "7" stored earlier.
                StoreDefault(IdLabelEnum.PURCHASING_USERINFO_NUMBERFIELD1, "seven");
                order = Component.BuildPurchaseOrder(Session, true);

                // "seven" does not parse, so the number field stays null instead of failing the
                // build.
                Assert.Null(order.UserDefinedFields[UserDefinedFieldType.NumberField][0].Value);
                Assert.Equal(8.25, order.BillingInformation.TaxRate);
                // Configured address lines are joined with new lines, the first one leading.
                Assert.StartsWith(shipped[0] + Environment.NewLine, order.BillingInformation.BillTo);
                Assert.StartsWith(shipped[4] + Environment.NewLine, order.ShippingInformation.ShipTo);
                // With numbering on, the generated number wins over the stored default.
                Assert.NotEqual("PO-DEFAULT", order.Number);
            }
            finally
            {
                // Runs even when an assertion fails, so later tests see the shipped addresses and
                // none of these defaults.
                SetAddresses(addresses, shipped);
                foreach (int id in _stored)
                {
                    Execute("DELETE FROM LOCALIZATION WHERE ID = @p0", id);
                }
            }
        }

        [Fact]
        public void OrderEmailGoesToTheAddressWithTheNumberAndTheShortenedComment()
        {
            PurchaseOrder order = new PurchaseOrder { Number = "4711", Comment = "Rush order for the new laptops in the east wing" };

            Message message = Component.BuildPurchaseOrderEmail(order, "buyer@example.com");

            Assert.Equal("buyer@example.com", Assert.Single(message.ToAddresses).Key);
            // The 47-character comment is cut to its first 30 characters and the ellipsis is
            // added.
            Assert.Equal("Purchase Order 4711: Rush order for the new laptops...", message.Subject);

            order.Comment = "Toner";
            // A comment that fits is kept whole, with no ellipsis.
            Assert.Equal("Purchase Order 4711: Toner", Component.BuildPurchaseOrderEmail(order, "buyer@example.com").Subject);
        }

        [Fact]
        public void NotificationMessageIsTheEllipsisAndANullOrderIsRefused()
        {
            PurchaseOrder order = new PurchaseOrder { Number = "4712", Comment = "Cables" };

            Message message = Component.CreateNotificationMessageContent(Session, order);

            // Subject and body are both only the ellipsis, whatever the order's number and
            // comment.
            Assert.Equal("...", message.Subject);
            Assert.Equal("...", message.Body);
            // A null order is refused with a PurchasingException.
            Assert.Throws<PurchasingException>(() => Component.CreateNotificationMessageContent(Session, null));
        }

        [Fact]
        public void ShortenCutsAtTheLengthOrLineLimitAndKeepsTextWithinThem()
        {
            // Null gives an empty string.
            Assert.Equal("", StringUtility.Shorten(null, 6, 1, "..."));
            // Exactly at the 6-character limit, nothing is cut.
            Assert.Equal("abcdef", StringUtility.Shorten("abcdef", 6, 1, "..."));
            // One over the limit: 7 characters are cut to 6 and the ellipsis is added.
            Assert.Equal("abcdef...", StringUtility.Shorten("abcdefg", 6, 1, "..."));
            // Two lines within the two-line limit are kept and come back joined by
            // Environment.NewLine.
            Assert.Equal("one" + Environment.NewLine + "two", StringUtility.Shorten("one\r\ntwo", 20, 2, "..."));
            // Three lines against a limit of two keep the first two and get the ellipsis; the "\n"
            // separators come back as Environment.NewLine.
            Assert.Equal("one" + Environment.NewLine + "two...", StringUtility.Shorten("one\ntwo\nthree", 20, 2, "..."));
        }
    }
}

/*
 * Models a purchase order, its billing, shipping and vendor parts, a fixed set of user-defined
 * fields, its line items and attachments, plus read-only summaries and a product relationship.
 * CalculateTotal derives Total from the line items, the shipping charge and the billing tax rate.
 * Clone builds an unsaved, unlocked order that has its own part objects, so that editing the copy
 * leaves the source unchanged. A LineItemCollection made by an order sets that order as the Parent
 * of each line added to it. The Info classes copy an id and a few names at construction.
 */
using System;
using System.Collections.Generic;

using TrackIt.Core.BOM.Administration;
using TrackIt.Core.BOM.Common;
using TrackIt.Core.BOM.Location;

namespace TrackIt.Core.BOM.Purchasing
{
    public class PurchaseOrder : LockableObject
    {
        /// <summary>
        /// Every part and collection is created here, and their setters are private, so none of
        /// them is null afterwards.
        /// </summary>
        public PurchaseOrder()
        {
            BillingInformation = new PurchaseOrderBillingInfo();
            ShippingInformation = new PurchaseOrderShippingInfo();
            VendorInformation = new PurchaseOrderVendorInfo();
            UserDefinedFields = new Dictionary<UserDefinedFieldType, BOMCollection<MappedFieldHelper>>();
            UserDefinedFields[UserDefinedFieldType.TextField] = NewFields(4);
            UserDefinedFields[UserDefinedFieldType.DateField] = NewFields(2);
            UserDefinedFields[UserDefinedFieldType.MoneyField] = NewFields(1);
            UserDefinedFields[UserDefinedFieldType.NumberField] = NewFields(1);
            // Passing this makes the collection set this order as Parent on each line added.
            LineItems = new LineItemCollection(this);
            Attachments = new BOMCollection<BaseAttachment>();
        }

        public string Number { get; set; }
        public DateTime? CreatedDate { get; set; }
        public DateTime? ReceivedDate { get; set; }
        public DateTime? RequiredByDate { get; set; }
        public UserInfo RequestedBy { get; set; }
        public string Note { get; set; }
        public string Comment { get; set; }
        public decimal Total { get; set; }
        public PurchaseOrderBillingInfo BillingInformation { get; private set; }
        public PurchaseOrderShippingInfo ShippingInformation { get; private set; }
        public PurchaseOrderVendorInfo VendorInformation { get; private set; }

        /// <summary>
        /// Text fields 1-4, date fields 1-2, money field 1 and number field 1.
        /// </summary>
        public IDictionary<UserDefinedFieldType, BOMCollection<MappedFieldHelper>> UserDefinedFields { get; private set; }

        public LineItemCollection LineItems { get; private set; }

        /// <summary>
        /// The files stored for the order; filled when it is loaded.
        /// </summary>
        public BOMCollection<BaseAttachment> Attachments { get; private set; }

        /// <summary>
        /// Total = the lines' price x quantity + shipping + tax. The tax is TaxRate percent of the
        /// lines' sum, and of the shipping too when taxShipping is set.
        /// </summary>
        public void CalculateTotal(bool taxShipping)
        {
            decimal lines = 0;
            foreach (LineItem line in LineItems)
            {
                // A null Quantity counts as 0, so that line adds nothing to the sum.
                lines += line.Price * line.Quantity.GetValueOrDefault();
            }

            decimal shipping = ShippingInformation.ShippingCharge;
            // The base the tax is computed on: the lines alone, or the lines plus the shipping
            // charge.
            decimal taxed = taxShipping ? lines + shipping : lines;
            // Example: lines of 10 x 3 and 5 x null give 30, shipping 10, TaxRate 8; taxShipping
            // true taxes 40, giving 30 + 10 + 3.2 = 43.2, while false taxes 30, giving 42.4. A
            // null TaxRate means no tax.
            Total = lines + shipping + taxed * (decimal)BillingInformation.TaxRate.GetValueOrDefault() / 100;
        }

        /// <summary>
        /// A copy that is not stored and holds no lock, with copies of the line items and of the
        /// attachment list when asked.
        /// </summary>
        public PurchaseOrder Clone(bool copyLineItems, bool copyAttachments)
        {
            // MemberwiseClone copies each field as it is, so reference members still point at the
            // source's objects until the steps below replace them; RequestedBy stays the same
            // UserInfo object.
            PurchaseOrder copy = (PurchaseOrder)MemberwiseClone();
            // Id 0 marks the copy as not stored, and the lock fields are cleared because the copy
            // holds no lock.
            copy.Id = 0;
            copy.WasLocked = false;
            copy.WasAlreadyLockedBySelf = false;
            copy.LockedBy = null;
            // Copy returns the base type, but MemberwiseClone keeps the runtime type, so this cast
            // succeeds.
            copy.BillingInformation = (PurchaseOrderBillingInfo)BillingInformation.Copy();
            copy.ShippingInformation = (PurchaseOrderShippingInfo)ShippingInformation.Copy();
            // The vendor part's own Copy also gives the copy separate Address, Phone and Fax
            // objects; Vendor itself is shared.
            copy.VendorInformation = VendorInformation.Copy();

            // A new dictionary and new field objects, so setting Value on the copy's fields does
            // not change the source's; the Value objects themselves are shared.
            copy.UserDefinedFields = new Dictionary<UserDefinedFieldType, BOMCollection<MappedFieldHelper>>();
            foreach (KeyValuePair<UserDefinedFieldType, BOMCollection<MappedFieldHelper>> fields in UserDefinedFields)
            {
                copy.UserDefinedFields[fields.Key] = new BOMCollection<MappedFieldHelper>();
                foreach (MappedFieldHelper field in fields.Value)
                {
                    copy.UserDefinedFields[fields.Key].Add(new MappedFieldHelper { Value = field.Value });
                }
            }

            // The copy gets its own collection owned by it, so each cloned line (whose Parent
            // LineItem.Clone cleared) gets the copy as Parent when added.
            copy.LineItems = new LineItemCollection(copy);
            if (copyLineItems)
            {
                foreach (LineItem line in LineItems)
                {
                    copy.LineItems.Add(line.Clone());
                }
            }

            // The list is new, but it holds the same attachment objects as the source.
            copy.Attachments = new BOMCollection<BaseAttachment>();
            if (copyAttachments)
            {
                foreach (BaseAttachment attachment in Attachments)
                {
                    copy.Attachments.Add(attachment);
                }
            }
            return copy;
        }

        /// <summary>
        /// Each field starts with a null Value.
        /// </summary>
        private static BOMCollection<MappedFieldHelper> NewFields(int count)
        {
            BOMCollection<MappedFieldHelper> fields = new BOMCollection<MappedFieldHelper>();
            for (int i = 0; i < count; i++)
            {
                fields.Add(new MappedFieldHelper());
            }
            return fields;
        }
    }

    /// <summary>
    /// The parts of an order that are plain values, copied whole by Clone.
    /// </summary>
    public abstract class PurchaseOrderPart
    {
        /// <summary>
        /// Shallow copy of every field; the subclasses hold only strings and value types, so it is
        /// enough.
        /// </summary>
        internal PurchaseOrderPart Copy()
        {
            return (PurchaseOrderPart)MemberwiseClone();
        }
    }

    public class PurchaseOrderBillingInfo : PurchaseOrderPart
    {
        public string BillTo { get; set; }

        /// <summary>
        /// A percentage.
        /// </summary>
        public double? TaxRate { get; set; }

        public string PaymentTerms { get; set; }
    }

    public class PurchaseOrderShippingInfo : PurchaseOrderPart
    {
        public string ShipTo { get; set; }

        public string Comment { get; set; }

        public decimal ShippingCharge { get; set; }
    }

    /// <summary>
    /// Not a PurchaseOrderPart because it holds Address and PhoneNumber objects, which its Copy
    /// must duplicate as well.
    /// </summary>
    public class PurchaseOrderVendorInfo
    {
        public PurchaseOrderVendorInfo()
        {
            Address = new Address();
            Phone = new PhoneNumber();
            Fax = new PhoneNumber();
        }

        public VendorInfo Vendor { get; set; }
        public string Contact { get; set; }
        public Address Address { get; private set; }
        public PhoneNumber Phone { get; private set; }
        public PhoneNumber Fax { get; private set; }

        internal PurchaseOrderVendorInfo Copy()
        {
            PurchaseOrderVendorInfo copy = (PurchaseOrderVendorInfo)MemberwiseClone();
            copy.Address = Address.Copy();
            copy.Phone = Phone.Copy();
            copy.Fax = Fax.Copy();
            return copy;
        }
    }

    public class LineItem : BusinessObject
    {
        public LineItem()
        {
            ProductInformation = new LineItemProductInfo();
            // A new line starts with 0 items received rather than null.
            ItemsReceivedCount = 0;
        }

        public string PurchaseOrderNumber { get; set; }

        /// <summary>
        /// The order the line belongs to; set when the line is loaded or added to the order.
        /// </summary>
        public PurchaseOrder Parent { get; set; }

        public LineItemProductInfo ProductInformation { get; private set; }
        public int? Quantity { get; set; }
        public decimal Price { get; set; }

        /// <summary>
        /// The seats of each software license received for the line.
        /// </summary>
        public int? LicenseCount { get; set; }

        public int? ItemsReceivedCount { get; set; }
        public int ItemsCreatedCount { get; set; }
        public int LicensesCreatedCount { get; set; }
        public bool ShouldCreateSoftwareLicenses { get; set; }
        public bool ShouldCreateTrackedItems { get; set; }

        /// <summary>
        /// The copy is not stored and belongs to no order until a LineItemCollection with an owner
        /// adds it.
        /// </summary>
        internal LineItem Clone()
        {
            LineItem copy = (LineItem)MemberwiseClone();
            copy.Id = 0;
            copy.Parent = null;
            copy.ProductInformation = (LineItemProductInfo)ProductInformation.Copy();
            return copy;
        }
    }

    public class LineItemProductInfo : PurchaseOrderPart
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public string PartNumber { get; set; }
    }

    /// <summary>
    /// The line items of one order when made with it, which then becomes the Parent of each line
    /// added; a plain list of lines otherwise.
    /// </summary>
    public class LineItemCollection : BOMCollection<LineItem>
    {
        /// <summary>
        /// Null when the parameterless constructor was used, and then lines keep whatever Parent
        /// they have.
        /// </summary>
        private readonly PurchaseOrder _owner;

        public LineItemCollection()
        {
        }

        internal LineItemCollection(PurchaseOrder owner)
        {
            _owner = owner;
        }

        /// <summary>
        /// Collection&lt;T&gt;.Add and Insert both go through InsertItem, so lines added either way
        /// get the owner as Parent, replacing any earlier one.
        /// </summary>
        protected override void InsertItem(int index, LineItem item)
        {
            if (_owner != null)
            {
                item.Parent = _owner;
            }
            base.InsertItem(index, item);
        }
    }

    public class PurchaseOrderCollection : BOMCollection<PurchaseOrder>
    {
    }

    public class PurchaseOrderInfo
    {
        /// <summary>
        /// Values are copied once here, so later changes to the order do not show in this summary.
        /// </summary>
        public PurchaseOrderInfo(PurchaseOrder order)
        {
            Id = order.Id;
            Number = order.Number;
        }

        public int Id { get; private set; }
        public string Number { get; private set; }
    }

    public class PurchaseOrderInfoCollection : BOMCollection<PurchaseOrderInfo>
    {
    }

    public class LineItemInfo
    {
        public LineItemInfo(LineItem line)
        {
            Id = line.Id;
            PurchaseOrderNumber = line.PurchaseOrderNumber;
            // ProductInformation is created in the LineItem constructor, so it is never null here.
            ProductName = line.ProductInformation.Name;
        }

        public int Id { get; private set; }
        public string PurchaseOrderNumber { get; private set; }
        public string ProductName { get; private set; }
    }

    public class LineItemInfoCollection : BOMCollection<LineItemInfo>
    {
    }

    /// <summary>
    /// Ties a product (name and type) that orders buy to its manufacturer and vendor, and through
    /// its receive rules to software titles.
    /// </summary>
    public class PurchasingProductRelationship : BusinessObject
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public string Manufacturer { get; set; }
        public string Vendor { get; set; }
    }
}

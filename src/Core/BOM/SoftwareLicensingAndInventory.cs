/*
 * Holds the data of software titles and their licenses, and of tracked inventory items. A title
 * keeps the licenses added to it in Licenses, and each license points back at its title through
 * Title. Constructors create the nested info objects, whose setters are private, so they are never
 * null. Statuses and origins are choice rows that differ only by type.
 */
using System;
using System.Collections.Generic;

using TrackIt.Core.BOM.Common;

namespace TrackIt.Core.BOM.SoftwareLicensing
{
    public class SoftwareTitle : LockableObject
    {
        public SoftwareTitle()
        {
            // SoftwareLicensing.AddSoftwareLicense appends here, and PersistSoftwareTitle inserts
            // each license in it whose Id is still 0.
            Licenses = new SoftwareLicenseCollection();
        }

        public string Name { get; set; }

        /// <summary>
        /// The licenses added to the title since it was loaded; storing the title stores them.
        /// </summary>
        public SoftwareLicenseCollection Licenses { get; private set; }
    }

    public class SoftwareTitleCollection : List<SoftwareTitle>
    {
    }

    public class SoftwareLicense : BusinessObject
    {
        public SoftwareLicense()
        {
            PurchaseInformation = new LicensePurchaseInfo();
        }

        /// <summary>
        /// Set by SoftwareLicensing.AddSoftwareLicense when the license is added to a title.
        /// </summary>
        public SoftwareTitle Title { get; set; }
        public string Description { get; set; }
        public LicensePurchaseInfo PurchaseInformation { get; private set; }
        public VendorInfo Vendor { get; set; }
        public SoftwareLicenseStatus Status { get; set; }
        public SoftwareLicenseOrigin Origin { get; set; }

        /// <summary>
        /// The seats the license grants.
        /// </summary>
        public int LicenseCount { get; set; }
    }

    public class LicensePurchaseInfo
    {
        public string PurchaseOrderNumber { get; set; }
        public DateTime? PurchaseOrderDate { get; set; }
    }

    public class SoftwareLicenseCollection : BOMCollection<SoftwareLicense>
    {
    }

    /// <summary>
    /// A choice from a list of which one row is the default.
    /// </summary>
    public abstract class LicenseChoice : BusinessObject
    {
        public string Name { get; set; }
        public bool IsDefault { get; set; }
    }

    /// <summary>
    /// Empty subclass; the type alone keeps statuses apart from origins.
    /// </summary>
    public class SoftwareLicenseStatus : LicenseChoice
    {
    }

    public class SoftwareLicenseOrigin : LicenseChoice
    {
    }
}

namespace TrackIt.Core.BOM.Inventory
{
    /// <summary>
    /// A tracked inventory item.
    /// </summary>
    public class Item : BusinessObject
    {
        public Item()
        {
            // Created here so callers can set product and purchase fields at once without null
            // checks.
            ProductInfo = new ItemProductInfo();
            PurchaseInfo = new ItemPurchaseInfo();
        }

        public ItemProductInfo ProductInfo { get; private set; }
        public ItemPurchaseInfo PurchaseInfo { get; private set; }
        public VendorInfo PurchaseVendor { get; set; }
        public bool IsUnassigned { get; set; }
    }

    public class ItemProductInfo
    {
        public string Product { get; set; }
        public string Manufacturer { get; set; }
        public string ProductType { get; set; }
        public string PartNumber { get; set; }
    }

    public class ItemPurchaseInfo
    {
        public string PurchaseOrderNumber { get; set; }
        public DateTime? Date { get; set; }
        public decimal Price { get; set; }
    }
}

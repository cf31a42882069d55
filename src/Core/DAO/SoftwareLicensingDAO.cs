/*
 * Maps software titles, software licenses, the license status and origin lists, and inventory
 * items to their tables. Each DAO turns a row into an object in Read and an object into named
 * column values in Columns, with the same column names both ways. Reading a license also pulls in
 * its title, status and origin through the other DAOs' Retrieve, so one license load reads up to
 * three more rows. Status and origin share LicenseChoiceDAO, which adds the lookup of the default
 * choice.
 */
using System;
using System.Collections.Generic;
using System.Data;

using TrackIt.Core.BOM.Common;
using TrackIt.Core.BOM.Inventory;
using TrackIt.Core.BOM.SoftwareLicensing;
using TrackIt.Core.DAO.Common;
using TrackIt.Core.DataAccess;

namespace TrackIt.Core.DAO.SoftwareLicensing
{
    public class SoftwareTitleDAO : LockableDAO<SoftwareTitle>
    {
        /// <summary>
        /// Created once with the class; every Instance call returns this same object.
        /// </summary>
        private static readonly SoftwareTitleDAO _instance = new SoftwareTitleDAO();

        public static SoftwareTitleDAO Instance()
        {
            return _instance;
        }

        protected override string Table
        {
            get { return "SOFTWARE_TITLE"; }
        }

        protected override SoftwareTitle Read(DBSession session, DataRow row)
        {
            SoftwareTitle title = new SoftwareTitle();
            title.Name = Text(row, "NAME");
            return title;
        }

        protected override IDictionary<string, object> Columns(SoftwareTitle title)
        {
            Dictionary<string, object> columns = new Dictionary<string, object>();
            columns["NAME"] = title.Name;
            return columns;
        }
    }

    public class SoftwareLicenseDAO : BaseDAO<SoftwareLicense>
    {
        private static readonly SoftwareLicenseDAO _instance = new SoftwareLicenseDAO();

        public static SoftwareLicenseDAO Instance()
        {
            return _instance;
        }

        protected override string Table
        {
            get { return "SOFTWARE_LICENSE"; }
        }

        public SoftwareLicenseCollection FindByPurchaseOrderNumber(DBSession session, string purchaseOrderNumber)
        {
            // Every license recorded against that order number; the collection is empty when there
            // are none.
            return Collect<SoftwareLicenseCollection>(Select(session, "PONUM = @p0", purchaseOrderNumber));
        }

        protected override SoftwareLicense Read(DBSession session, DataRow row)
        {
            SoftwareLicense license = new SoftwareLicense();
            // Each license read also retrieves its title row through SoftwareTitleDAO, with the
            // same session.
            license.Title = SoftwareTitleDAO.Instance().Retrieve(session, Number(row, "TITLE_ID"));
            license.Description = Text(row, "DESCRIPTION");
            license.PurchaseInformation.PurchaseOrderNumber = Text(row, "PONUM");
            license.PurchaseInformation.PurchaseOrderDate = Date(row, "PODATE");
            license.Vendor = Text(row, "VENDOR") == null ? null : new VendorInfo(Text(row, "VENDOR"));
            // A null STATUS_ID or ORIGIN_ID leaves the reference null; otherwise the choice is
            // loaded by its id.
            license.Status = Number(row, "STATUS_ID") == null ? null : SoftwareLicenseStatusDAO.Instance().Retrieve(session, Number(row, "STATUS_ID"));
            license.Origin = Number(row, "ORIGIN_ID") == null ? null : SoftwareLicenseOriginDAO.Instance().Retrieve(session, Number(row, "ORIGIN_ID"));
            // A null LICENSE_COUNT reads as 0.
            license.LicenseCount = Number(row, "LICENSE_COUNT").GetValueOrDefault();
            return license;
        }

        protected override IDictionary<string, object> Columns(SoftwareLicense license)
        {
            Dictionary<string, object> columns = new Dictionary<string, object>();
            // The title is written by its Id, so a license must have a Title before it is stored.
            columns["TITLE_ID"] = license.Title.Id;
            columns["DESCRIPTION"] = license.Description;
            columns["PONUM"] = license.PurchaseInformation.PurchaseOrderNumber;
            columns["PODATE"] = license.PurchaseInformation.PurchaseOrderDate;
            columns["VENDOR"] = license.Vendor == null ? null : license.Vendor.Name;
            // The (int?) cast gives both branches of the conditional one type, so a missing status
            // or origin stores NULL and a present one stores its Id.
            columns["STATUS_ID"] = license.Status == null ? (int?)null : license.Status.Id;
            columns["ORIGIN_ID"] = license.Origin == null ? (int?)null : license.Origin.Id;
            columns["LICENSE_COUNT"] = license.LicenseCount;
            return columns;
        }
    }

    /// <summary>
    /// A list of license choices of which the row marked default is the default.
    /// </summary>
    public abstract class LicenseChoiceDAO<T> : BaseDAO<T> where T : LicenseChoice, new()
    {
        public T GetDefault(DBSession session)
        {
            // Returns the first row Select gives for IS_DEFAULT = 1, or null when no choice is
            // marked; several marked rows are not refused.
            List<T> found = Select(session, "IS_DEFAULT = 1");
            return found.Count == 0 ? null : found[0];
        }

        protected override T Read(DBSession session, DataRow row)
        {
            // The new() constraint lets Read build the concrete choice type for whichever table
            // the subclass names.
            T choice = new T();
            choice.Name = Text(row, "NAME");
            choice.IsDefault = Flag(row, "IS_DEFAULT");
            return choice;
        }

        protected override IDictionary<string, object> Columns(T choice)
        {
            Dictionary<string, object> columns = new Dictionary<string, object>();
            columns["NAME"] = choice.Name;
            columns["IS_DEFAULT"] = choice.IsDefault;
            return columns;
        }
    }

    /// <summary>
    /// Status and origin differ only in the table they name; reading, writing and the default
    /// lookup come from LicenseChoiceDAO.
    /// </summary>
    public class SoftwareLicenseStatusDAO : LicenseChoiceDAO<SoftwareLicenseStatus>
    {
        private static readonly SoftwareLicenseStatusDAO _instance = new SoftwareLicenseStatusDAO();

        public static SoftwareLicenseStatusDAO Instance()
        {
            return _instance;
        }

        protected override string Table
        {
            get { return "SOFTWARE_LICENSE_STATUS"; }
        }
    }

    public class SoftwareLicenseOriginDAO : LicenseChoiceDAO<SoftwareLicenseOrigin>
    {
        private static readonly SoftwareLicenseOriginDAO _instance = new SoftwareLicenseOriginDAO();

        public static SoftwareLicenseOriginDAO Instance()
        {
            return _instance;
        }

        protected override string Table
        {
            get { return "SOFTWARE_LICENSE_ORIGIN"; }
        }
    }
}

namespace TrackIt.Core.DAO.Inventory
{
    public class ItemDAO : BaseDAO<Item>
    {
        private static readonly ItemDAO _instance = new ItemDAO();

        public static ItemDAO Instance()
        {
            return _instance;
        }

        protected override string Table
        {
            get { return "ITEM"; }
        }

        protected override Item Read(DBSession session, DataRow row)
        {
            Item item = new Item();
            // The product and purchase columns match the ones Columns writes, so an item reads
            // back as it was stored.
            item.ProductInfo.Product = Text(row, "PRODUCT");
            item.ProductInfo.Manufacturer = Text(row, "MANUFACTURER");
            item.ProductInfo.ProductType = Text(row, "PRODUCT_TYPE");
            item.ProductInfo.PartNumber = Text(row, "PART_NUMBER");
            // PONUM and PODATE tie the item to a purchase order by number and date, in the same
            // way SOFTWARE_LICENSE does for licenses.
            item.PurchaseInfo.PurchaseOrderNumber = Text(row, "PONUM");
            item.PurchaseInfo.Date = Date(row, "PODATE");
            item.PurchaseInfo.Price = Money(row, "PRICE");
            // A null VENDOR leaves PurchaseVendor null; Columns writes a vendor back by its name.
            item.PurchaseVendor = Text(row, "VENDOR") == null ? null : new VendorInfo(Text(row, "VENDOR"));
            item.IsUnassigned = Flag(row, "UNASSIGNED");
            return item;
        }

        protected override IDictionary<string, object> Columns(Item item)
        {
            Dictionary<string, object> columns = new Dictionary<string, object>();
            columns["PRODUCT"] = item.ProductInfo.Product;
            columns["MANUFACTURER"] = item.ProductInfo.Manufacturer;
            columns["PRODUCT_TYPE"] = item.ProductInfo.ProductType;
            columns["PART_NUMBER"] = item.ProductInfo.PartNumber;
            columns["PONUM"] = item.PurchaseInfo.PurchaseOrderNumber;
            columns["PODATE"] = item.PurchaseInfo.Date;
            columns["PRICE"] = item.PurchaseInfo.Price;
            columns["VENDOR"] = item.PurchaseVendor == null ? null : item.PurchaseVendor.Name;
            columns["UNASSIGNED"] = item.IsUnassigned;
            return columns;
        }
    }
}

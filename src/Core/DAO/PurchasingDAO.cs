/*
 * Loads and stores purchase orders with their line items, and product relationships with their
 * receive rules. PurchaseOrderDAO builds each order from a PURCHASE row, then fills its lines from
 * POITEM by the order's number and its attachments from file storage. Writing an order first
 * writes the order row, then hands the lines to LineItemDAO.WriteLines on the same connection. A
 * line fetched through LineItemDAO on its own is hooked into the lists of the orders that share
 * its number. Each DAO is reached through one static instance, and receive rules are read by
 * relationship id straight from PRODUCT_RECEIVE_RULE.
 */
using System;
using System.Collections.Generic;
using System.Data;

using TrackIt.Core.BOM.Administration;
using TrackIt.Core.BOM.Common;
using TrackIt.Core.BOM.Purchasing;
using TrackIt.Core.DAO.Common;
using TrackIt.Core.DataAccess;
using TrackIt.Core.FileStorage;
using TrackIt.Framework.ErrorHandling;

namespace TrackIt.Core.DAO.Purchasing
{
    /// <summary>
    /// Orders in PURCHASE. An order comes back with its lines and attachments, and storing it
    /// stores its lines under its number: afterwards the lines stored under that number are
    /// exactly its LineItems.
    /// </summary>
    public class PurchaseOrderDAO : LockableDAO<PurchaseOrder>
    {
        /// <summary>
        /// Created once with the class; every Instance call returns this same object.
        /// </summary>
        private static readonly PurchaseOrderDAO _instance = new PurchaseOrderDAO();

        public static PurchaseOrderDAO Instance()
        {
            return _instance;
        }

        protected override string Table
        {
            get { return "PURCHASE"; }
        }

        protected override string KeyColumn
        {
            get { return "Id"; }
        }

        /// <summary>
        /// Builds the full order, with its lines and attachments, before wrapping it, so an info
        /// costs as much as a complete load.
        /// </summary>
        public PurchaseOrderInfo RetrieveInfo(DBSession session, object id)
        {
            return new PurchaseOrderInfo(Retrieve(session, id));
        }

        public PurchaseOrderCollection GetAll(DBSession session)
        {
            return Collect<PurchaseOrderCollection>(Select(session, null));
        }

        /// <summary>
        /// Loads every order in full, lines and attachments included, and wraps each one.
        /// </summary>
        public PurchaseOrderInfoCollection GetAllInfos(DBSession session)
        {
            PurchaseOrderInfoCollection infos = new PurchaseOrderInfoCollection();
            foreach (PurchaseOrder order in GetAll(session))
            {
                infos.Add(new PurchaseOrderInfo(order));
            }
            return infos;
        }

        /// <summary>
        /// The info is resolved by its Id alone; none of its other values are used.
        /// </summary>
        public PurchaseOrder Convert(DBSession session, PurchaseOrderInfo info)
        {
            return Retrieve(session, info.Id);
        }

        /// <summary>
        /// The lookup filters on PONUM, not on the key, so it can return none, one or several
        /// orders.
        /// </summary>
        public PurchaseOrderCollection GetPurchaseOrderByNumber(DBSession session, string purchaseOrderNumber)
        {
            return Collect<PurchaseOrderCollection>(Select(session, "PONUM = @p0", purchaseOrderNumber));
        }

        /// <summary>
        /// Deletes the order and the lines stored under its number.
        /// </summary>
        public override void Delete(DBSession session, PurchaseOrder order)
        {
            // Lines are matched by PONUM, so every POITEM row under this number is removed,
            // including rows that are not in order.LineItems. They are deleted on a connection
            // opened and closed here, before the base class deletes the order row.
            using (DataAccess.DataAccess db = DataAccessFactory.GetInstance())
            {
                db.Execute("DELETE FROM POITEM WHERE PONUM = @p0", order.Number);
            }
            base.Delete(session, order);
        }

        protected override void Insert(DataAccess.DataAccess db, PurchaseOrder order)
        {
            // The order row goes in first and its lines follow on the same connection, so both run
            // in whatever transaction that connection has open.
            base.Insert(db, order);
            LineItemDAO.Instance().WriteLines(db, order);
        }

        protected override void Write(DataAccess.DataAccess db, PurchaseOrder order)
        {
            // Same order as Insert: the order's columns are updated before WriteLines brings
            // POITEM in line with LineItems.
            base.Write(db, order);
            LineItemDAO.Instance().WriteLines(db, order);
        }

        protected override PurchaseOrder Read(DBSession session, DataRow row)
        {
            PurchaseOrder order = new PurchaseOrder();
            // The number is read first because the line lookup at the end of this method keys on
            // it.
            order.Number = Text(row, "PONUM");
            order.CreatedDate = Date(row, "CREATED_DATE");
            order.ReceivedDate = Date(row, "RECEIVED_DATE");
            order.RequiredByDate = Date(row, "REQUIRED_BY_DATE");
            // A null REQUESTED_BY leaves RequestedBy null; otherwise a UserInfo is built from the
            // stored name, the same name Columns writes back.
            order.RequestedBy = Text(row, "REQUESTED_BY") == null ? null : new UserInfo(Text(row, "REQUESTED_BY"));
            order.Note = Text(row, "NOTE");
            order.Comment = Text(row, "COMMENT");
            order.Total = Money(row, "TOTAL");
            order.BillingInformation.BillTo = Text(row, "BILL_TO");
            order.BillingInformation.TaxRate = Real(row, "TAX_RATE");
            order.BillingInformation.PaymentTerms = Text(row, "PAYMENT_TERMS");
            order.ShippingInformation.ShipTo = Text(row, "SHIP_TO");
            order.ShippingInformation.Comment = Text(row, "SHIPPING_COMMENT");
            order.ShippingInformation.ShippingCharge = Money(row, "SHIPPING_CHARGE");
            order.VendorInformation.Vendor = Text(row, "VENDOR") == null ? null : new VendorInfo(Text(row, "VENDOR"));
            order.VendorInformation.Contact = Text(row, "CONTACT");
            order.VendorInformation.Address.Line1 = Text(row, "VENDOR_ADDRESS1");
            order.VendorInformation.Address.Line2 = Text(row, "VENDOR_ADDRESS2");
            order.VendorInformation.Address.Line3 = Text(row, "VENDOR_ADDRESS3");
            order.VendorInformation.Phone.Number = Text(row, "VENDOR_PHONE");
            order.VendorInformation.Fax.Number = Text(row, "VENDOR_FAX");

            // User-defined fields are read by position: the i-th field of each kind comes from the
            // column FieldColumn names for it. The kind picks the reader, and any kind not listed
            // is read as text. For example, the second date field reads DATEFIELD2. The loop only
            // fills slots the new order already holds and never adds fields.
            foreach (KeyValuePair<UserDefinedFieldType, BOMCollection<MappedFieldHelper>> fields in order.UserDefinedFields)
            {
                for (int i = 0; i < fields.Value.Count; i++)
                {
                    string column = FieldColumn(fields.Key, i);
                    switch (fields.Key)
                    {
                        case UserDefinedFieldType.DateField: fields.Value[i].Value = Date(row, column); break;
                        case UserDefinedFieldType.MoneyField: fields.Value[i].Value = Real(row, column); break;
                        case UserDefinedFieldType.NumberField: fields.Value[i].Value = Number(row, column); break;
                        default: fields.Value[i].Value = Text(row, column); break;
                    }
                }
            }

            // Lines are fetched with SelectByNumber rather than LineItemDAO.Retrieve, so loading
            // an order here does not go back into AttachToOrder and its order lookup.
            foreach (LineItem line in LineItemDAO.Instance().SelectByNumber(session, order.Number))
            {
                order.LineItems.Add(line);
            }

            // Attachments are only listed by name from the PurchaseOrderRepository store, under
            // the text of this row's Id. The storage handle is opened with the session's
            // credentials and disposed once the names are read.
            using (TrackIt.Core.FileStorage.FileStorage storage = FileStorageFactory.GetInstance(session.Credentials))
            {
                foreach (string name in storage.GetFileNames("PurchaseOrderRepository", Text(row, KeyColumn)))
                {
                    order.Attachments.Add(new BaseAttachment(name));
                }
            }
            return order;
        }

        protected override IDictionary<string, object> Columns(PurchaseOrder order)
        {
            Dictionary<string, object> columns = new Dictionary<string, object>();
            // These are the same names Read reads, so a stored order reads back with these values.
            columns["PONUM"] = order.Number;
            columns["CREATED_DATE"] = order.CreatedDate;
            columns["RECEIVED_DATE"] = order.ReceivedDate;
            columns["REQUIRED_BY_DATE"] = order.RequiredByDate;
            // Users and vendors are stored by name only; a null reference stores NULL.
            columns["REQUESTED_BY"] = order.RequestedBy == null ? null : order.RequestedBy.Name;
            columns["NOTE"] = order.Note;
            columns["COMMENT"] = order.Comment;
            columns["TOTAL"] = order.Total;
            columns["BILL_TO"] = order.BillingInformation.BillTo;
            columns["TAX_RATE"] = order.BillingInformation.TaxRate;
            columns["PAYMENT_TERMS"] = order.BillingInformation.PaymentTerms;
            columns["SHIP_TO"] = order.ShippingInformation.ShipTo;
            columns["SHIPPING_COMMENT"] = order.ShippingInformation.Comment;
            columns["SHIPPING_CHARGE"] = order.ShippingInformation.ShippingCharge;
            columns["VENDOR"] = order.VendorInformation.Vendor == null ? null : order.VendorInformation.Vendor.Name;
            columns["CONTACT"] = order.VendorInformation.Contact;
            columns["VENDOR_ADDRESS1"] = order.VendorInformation.Address.Line1;
            columns["VENDOR_ADDRESS2"] = order.VendorInformation.Address.Line2;
            columns["VENDOR_ADDRESS3"] = order.VendorInformation.Address.Line3;
            columns["VENDOR_PHONE"] = order.VendorInformation.Phone.Number;
            columns["VENDOR_FAX"] = order.VendorInformation.Fax.Number;

            // User-defined fields go to the same positional columns Read takes them from; the
            // first money field, for example, goes to MONEYFIELD1.
            foreach (KeyValuePair<UserDefinedFieldType, BOMCollection<MappedFieldHelper>> fields in order.UserDefinedFields)
            {
                for (int i = 0; i < fields.Value.Count; i++)
                {
                    columns[FieldColumn(fields.Key, i)] = fields.Value[i].Value;
                }
            }
            return columns;
        }

        protected override void Track(DBSession session, PurchaseOrder order)
        {
            // After the order itself, each line already stored (Id not 0) is passed to
            // LineItemDAO.Persist. Lines with Id 0 are not passed on; they reach the database only
            // through WriteLines when the order is written.
            base.Track(session, order);
            foreach (LineItem line in order.LineItems)
            {
                if (line.Id != 0)
                {
                    LineItemDAO.Instance().Persist(session, line);
                }
            }
        }

        /// <summary>
        /// TEXTFIELD1-4, DATEFIELD1-2, MONEYFIELD1, NUMBERFIELD1.
        /// </summary>
        private static string FieldColumn(UserDefinedFieldType type, int index)
        {
            // The enum name in capitals followed by the 1-based position: DateField with index 1
            // gives DATEFIELD2, and MoneyField with index 0 gives MONEYFIELD1.
            return type.ToString().ToUpperInvariant() + (index + 1);
        }
    }

    /// <summary>
    /// Lines in POITEM, joined to their order by its number in PONUM.
    /// </summary>
    public class LineItemDAO : BaseDAO<LineItem>
    {
        private static readonly LineItemDAO _instance = new LineItemDAO();

        public static LineItemDAO Instance()
        {
            return _instance;
        }

        protected override string Table
        {
            get { return "POITEM"; }
        }

        protected override string KeyColumn
        {
            get { return "POITEM_ID"; }
        }

        /// <summary>
        /// The new line joins the order stored under its number.
        /// </summary>
        public override LineItem CreateAndLoad(DBSession session, LineItem line)
        {
            // AttachToOrder runs after the base class has created and loaded the line. It does
            // nothing when the line already has a Parent or has no order number.
            base.CreateAndLoad(session, line);
            AttachToOrder(session, line);
            return line;
        }

        public override LineItem Retrieve(DBSession session, object id)
        {
            // A line fetched by its key is added to the lists of the orders under its number,
            // which loads those orders in full.
            LineItem line = base.Retrieve(session, id);
            AttachToOrder(session, line);
            return line;
        }

        public LineItemInfo RetrieveInfo(DBSession session, object id)
        {
            return new LineItemInfo(Retrieve(session, id));
        }

        public LineItemCollection GetAll(DBSession session)
        {
            // Each line without a Parent triggers its own order lookup by number, so this loads
            // every order that any such line names.
            return Attached(session, Select(session, null));
        }

        public LineItemInfoCollection GetAllInfos(DBSession session)
        {
            LineItemInfoCollection infos = new LineItemInfoCollection();
            foreach (LineItem line in GetAll(session))
            {
                infos.Add(new LineItemInfo(line));
            }
            return infos;
        }

        public LineItem Convert(DBSession session, LineItemInfo info)
        {
            return Retrieve(session, info.Id);
        }

        public LineItemCollection GetAllByPurchaseOrderNumber(DBSession session, string purchaseOrderNumber)
        {
            // Unlike SelectByNumber, this attaches the lines to their orders.
            return Attached(session, SelectByNumber(session, purchaseOrderNumber));
        }

        internal List<LineItem> SelectByNumber(DBSession session, string purchaseOrderNumber)
        {
            // Returns the rows without attaching them; PurchaseOrderDAO.Read uses this to fill an
            // order it is still building.
            return Select(session, "PONUM = @p0", purchaseOrderNumber);
        }

        /// <summary>
        /// Stores the order's lines under its number and deletes the other lines stored there.
        /// </summary>
        internal void WriteLines(DataAccess.DataAccess db, PurchaseOrder order)
        {
            // Ids of the lines this order keeps; every other POITEM row under the number is
            // deleted below.
            List<int> kept = new List<int>();
            foreach (LineItem line in order.LineItems)
            {
                // Stamping the order's number first writes each line under this order, whatever
                // number it carried before.
                line.PurchaseOrderNumber = order.Number;
                // Id 0 marks a line that was never stored, which is inserted; any other Id is
                // updated in place.
                if (line.Id == 0)
                {
                    Insert(db, line);
                }
                else
                {
                    Write(db, line);
                }
                kept.Add(line.Id);
            }

            foreach (DataRow row in db.Query("SELECT POITEM_ID FROM POITEM WHERE PONUM = @p0", order.Number).Rows)
            {
                // row[0] comes back as an object holding SQLite's integer, so it is converted
                // before being compared with the int ids.
                if (!kept.Contains(System.Convert.ToInt32(row[0])))
                {
                    db.Execute("DELETE FROM POITEM WHERE POITEM_ID = @p0", row[0]);
                }
            }
        }

        protected override LineItem Read(DBSession session, DataRow row)
        {
            LineItem line = new LineItem();
            line.PurchaseOrderNumber = Text(row, "PONUM");
            line.ProductInformation.Name = Text(row, "PRODUCT_NAME");
            line.ProductInformation.Type = Text(row, "PRODUCT_TYPE");
            line.ProductInformation.PartNumber = Text(row, "PART_NUMBER");
            // Quantity, LicenseCount and ItemsReceivedCount keep a null column as null, while the
            // two created counts turn null into 0.
            line.Quantity = Number(row, "QUANTITY");
            line.Price = Money(row, "PRICE");
            line.LicenseCount = Number(row, "LICENSE_COUNT");
            line.ItemsReceivedCount = Number(row, "ITEMS_RECEIVED");
            line.ItemsCreatedCount = Number(row, "ITEMS_CREATED").GetValueOrDefault();
            line.LicensesCreatedCount = Number(row, "LICENSES_CREATED").GetValueOrDefault();
            line.ShouldCreateSoftwareLicenses = Flag(row, "CREATE_LICENSES");
            line.ShouldCreateTrackedItems = Flag(row, "CREATE_ITEMS");
            return line;
        }

        protected override IDictionary<string, object> Columns(LineItem line)
        {
            Dictionary<string, object> columns = new Dictionary<string, object>();
            // These are the same column names Read uses; PONUM holds the order's number and is
            // what joins the line to its order.
            columns["PONUM"] = line.PurchaseOrderNumber;
            columns["PRODUCT_NAME"] = line.ProductInformation.Name;
            columns["PRODUCT_TYPE"] = line.ProductInformation.Type;
            columns["PART_NUMBER"] = line.ProductInformation.PartNumber;
            columns["QUANTITY"] = line.Quantity;
            columns["PRICE"] = line.Price;
            columns["LICENSE_COUNT"] = line.LicenseCount;
            columns["ITEMS_RECEIVED"] = line.ItemsReceivedCount;
            columns["ITEMS_CREATED"] = line.ItemsCreatedCount;
            columns["LICENSES_CREATED"] = line.LicensesCreatedCount;
            columns["CREATE_LICENSES"] = line.ShouldCreateSoftwareLicenses;
            columns["CREATE_ITEMS"] = line.ShouldCreateTrackedItems;
            return columns;
        }

        private LineItemCollection Attached(DBSession session, List<LineItem> lines)
        {
            // Attaching changes each line in the list, and the orders it joins, before the list is
            // collected.
            lines.ForEach(line => AttachToOrder(session, line));
            return Collect<LineItemCollection>(lines);
        }

        /// <summary>
        /// A line without a parent joins the orders stored under its number, which become its
        /// Parent.
        /// </summary>
        private void AttachToOrder(DBSession session, LineItem line)
        {
            // A line that already has a Parent, or has no number, is left as it is.
            if (line.Parent != null || line.PurchaseOrderNumber == null)
            {
                return;
            }

            foreach (PurchaseOrder order in PurchaseOrderDAO.Instance().GetPurchaseOrderByNumber(session, line.PurchaseOrderNumber))
            {
                // Every order under the number gets the line, so two orders sharing a number both
                // list it; Contains keeps it from going into a list that already holds it.
                if (!order.LineItems.Contains(line))
                {
                    order.LineItems.Add(line);
                }
            }
        }
    }

    public class PurchasingProductRelationshipDAO : BaseDAO<PurchasingProductRelationship>
    {
        private static readonly PurchasingProductRelationshipDAO _instance = new PurchasingProductRelationshipDAO();

        public static PurchasingProductRelationshipDAO Instance()
        {
            return _instance;
        }

        protected override string Table
        {
            get { return "PRODUCT_RELATIONSHIP"; }
        }

        /// <summary>
        /// The relationship of the product with that name and type; ObjectNotFoundException when
        /// there is none.
        /// </summary>
        public PurchasingProductRelationship Get(DBSession session, string name, string type)
        {
            // When several rows match, the first one Select returns is used.
            List<PurchasingProductRelationship> found = Select(session, "NAME = @p0 AND TYPE = @p1", name, type);
            if (found.Count == 0)
            {
                // The exception carries the table and the name and type joined by a slash, for
                // example Laptop/Hardware.
                throw new ObjectNotFoundException(Table, name + "/" + type);
            }
            return found[0];
        }

        protected override PurchasingProductRelationship Read(DBSession session, DataRow row)
        {
            PurchasingProductRelationship relationship = new PurchasingProductRelationship();
            relationship.Name = Text(row, "NAME");
            relationship.Type = Text(row, "TYPE");
            relationship.Manufacturer = Text(row, "MANUFACTURER");
            relationship.Vendor = Text(row, "VENDOR");
            return relationship;
        }

        protected override IDictionary<string, object> Columns(PurchasingProductRelationship relationship)
        {
            Dictionary<string, object> columns = new Dictionary<string, object>();
            columns["NAME"] = relationship.Name;
            columns["TYPE"] = relationship.Type;
            columns["MANUFACTURER"] = relationship.Manufacturer;
            columns["VENDOR"] = relationship.Vendor;
            return columns;
        }
    }

    /// <summary>
    /// The receive rules of a product relationship, each naming a software title.
    /// </summary>
    public class ProductReceiveRuleDAO
    {
        private static readonly ProductReceiveRuleDAO _instance = new ProductReceiveRuleDAO();

        public static ProductReceiveRuleDAO Instance()
        {
            return _instance;
        }

        /// <summary>
        /// The title ids of the relationship's rules, in rule order.
        /// </summary>
        public List<int> FindTitles(DBSession session, int relationshipId)
        {
            // Reads on a connection of its own, closed before returning; a relationship with no
            // rules gives an empty list.
            List<int> titleIds = new List<int>();
            using (DataAccess.DataAccess db = DataAccessFactory.GetInstance())
            {
                // ORDER BY ID is what gives rule order: rules come back in the order of their ids.
                foreach (DataRow row in db.Query("SELECT TITLE_ID FROM PRODUCT_RECEIVE_RULE WHERE RELATIONSHIP_ID = @p0 ORDER BY ID", relationshipId).Rows)
                {
                    // Title ids come back as SQLite integers and are converted to int here.
                    titleIds.Add(System.Convert.ToInt32(row[0]));
                }
            }
            return titleIds;
        }
    }
}

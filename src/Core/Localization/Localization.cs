/*
 * Reads every row of the LOCALIZATION table once, when a DatabaseLocalizer is made, and keeps them
 * in memory by integer id. Labels and default values are then looked up by number in that
 * dictionary, with no further queries. HasDefaultValue and GetLabelLocalized both go through the
 * same private lookup, so an unknown id behaves alike in both. GetDefaultLocalizer hands out a new
 * localizer on each call.
 */
using System;
using System.Collections.Generic;
using System.Data;

using TrackIt.Core.DataAccess;

namespace TrackIt.Core.Localization
{
    /// <summary>
    /// The fields that have a label and may have a default value, by their LOCALIZATION row id.
    /// </summary>
    public enum IdLabelEnum
    {
        /// <summary>
        /// Numbering starts at 1 and each later member takes the next integer, so the last one is
        /// 28. Lookups go by number only, so these values must match the ID column of the table
        /// rows.
        /// </summary>
        PURCHASING_PONUM = 1,
        PURCHASING_CREATEDDATE,
        PURCHASING_RECEIVEDDATE,
        PURCHASING_REQUIREDBYDATE,
        PURCHASING_REQUESTEDBY,
        PURCHASING_ORDERINFO_NOTE,
        PURCHASING_ORDERINFO_COMMENT,
        PURCHASING_ORDERINFO_SHIPPINGCOMMENT,
        PURCHASING_ORDERBILLINGINFO_BILLTO,
        PURCHASING_ORDERBILLINGINFO_PAYMENTTERMS,
        PURCHASING_ORDERBILLINGINFO_TAXRATE,
        PURCHASING_SHIPORDERINFO_SHIPTO,
        PURCHASING_VENDORINFO_VENDOR,
        PURCHASING_VENDORINFO_CONTACT,
        PURCHASING_VENDORINFO_ADDRESS_ADDRESSLINE1,
        PURCHASING_VENDORINFO_ADDRESS_ADDRESSLINE2,
        PURCHASING_VENDORINFO_ADDRESS_ADDRESSLINE3,
        PURCHASING_VENDORINFO_PHONENUMBER,
        PURCHASING_VENDORINFO_FAXNUMBER,
        PURCHASING_USERINFO_TEXTFIELD1,
        PURCHASING_USERINFO_TEXTFIELD2,
        PURCHASING_USERINFO_TEXTFIELD3,
        PURCHASING_USERINFO_TEXTFIELD4,
        PURCHASING_USERINFO_DATEFIELD1,
        PURCHASING_USERINFO_DATEFIELD2,
        PURCHASING_USERINFO_MONEYFIELD1,
        PURCHASING_USERINFO_NUMBERFIELD1,
        PURCHASING_ORDER_EMAIL_TITLE
    }

    public class FieldMetadata
    {
        public string DefaultValue { get; set; }
    }

    /// <summary>
    /// This is a struct, so HasDefaultValue takes it by ref; that way the Metadata it sets reaches
    /// the caller's variable and not a copy.
    /// </summary>
    public struct LocalizedMetadata
    {
        public FieldMetadata Metadata { get; set; }
    }

    public interface ILocalizer
    {
        /// <summary>
        /// True, with the default in metadata, when the field has a non-empty default value.
        /// </summary>
        bool HasDefaultValue(short id, ref LocalizedMetadata metadata);

        string GetLabelLocalized(int id);
    }

    public static class Localization
    {
        public static ILocalizer GetDefaultLocalizer()
        {
            // Each call builds a new localizer, which runs the query again; a caller that keeps
            // the instance reads the table only once.
            return new DatabaseLocalizer();
        }
    }

    /// <summary>
    /// Labels and defaults from the LOCALIZATION table, a row per id, read when it is made.
    /// </summary>
    internal class DatabaseLocalizer : ILocalizer
    {
        private readonly Dictionary<int, DataRow> _rows = new Dictionary<int, DataRow>();

        internal DatabaseLocalizer()
        {
            using (DataAccess.DataAccess db = DataAccessFactory.GetInstance())
            {
                foreach (DataRow row in db.Query("SELECT ID, LABEL, DEFAULT_VALUE FROM LOCALIZATION").Rows)
                {
                    // ID is converted to int before it is used as the key. A duplicate ID
                    // overwrites the earlier entry, so the last row read wins.
                    _rows[Convert.ToInt32(row["ID"])] = row;
                }
            }
        }

        public bool HasDefaultValue(short id, ref LocalizedMetadata metadata)
        {
            string value = Value(id, "DEFAULT_VALUE");
            // Null, DBNull (which the lookup turns into null) and "" all count as having no
            // default, and metadata is then left as the caller passed it.
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }
            metadata.Metadata = new FieldMetadata { DefaultValue = value };
            return true;
        }

        public string GetLabelLocalized(int id)
        {
            return Value(id, "LABEL");
        }

        private string Value(int id, string column)
        {
            DataRow row;
            // An unknown id gives null. A non-string value in the column, DBNull included, also
            // gives null because of the as cast.
            return _rows.TryGetValue(id, out row) ? row[column] as string : null;
        }
    }
}

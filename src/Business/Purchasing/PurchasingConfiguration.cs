/*
 * Reads the component's settings once, when ConfigurationManager is first used, and exposes them
 * as four objects that can be changed in memory. Each value goes through Setting, which finds a
 * parameter in the "Purchasing" section and reads one of its attributes. The static constructor
 * then converts the text: an enum name for the creation strategy, booleans for numbering and
 * shipping tax, and an optional invariant-culture number for the tax rate. The properties hand
 * back the same instances each time, so a change made to one is seen by every later reader in the
 * process.
 */
using System;
using System.Globalization;

using TrackIt.Core.Configuration;
using TrackIt.Framework.Component;

namespace TrackIt.Business.Purchasing
{
    public abstract partial class Purchasing
    {
        /// <summary>
        /// The component's settings, read once from the "Purchasing" section of the settings file.
        /// The objects it gives can be changed in memory, and the component reads them at each
        /// call.
        /// </summary>
        public static class ConfigurationManager
        {
            /// <summary>
            /// As a static field initializer this runs before the static constructor body, so
            /// Section is already set when the constructor calls Setting.
            /// </summary>
            private static readonly ConfigurationSection Section = SettingsFile.GetSection("Purchasing");

            static ConfigurationManager()
            {
                DeploymentSpec = new DeploymentSpec();
                DeploymentSpec.ImplementationClass = Setting("DeploymentSpec", "ImplementationClass");
                // Enum.Parse needs the text to name a member of InstanceCreationStrategyType,
                // matched case-sensitively. Other text, or a missing attribute that gives null,
                // throws here. A throw in a static constructor leaves ConfigurationManager
                // unusable for the rest of the process.
                DeploymentSpec.InstanceCreationStrategy = (InstanceCreationStrategyType)Enum.Parse(
                    typeof(InstanceCreationStrategyType), Setting("DeploymentSpec", "InstanceCreationStrategy"));
                DeploymentSpec.InterceptorClass = Setting("DeploymentSpec", "InterceptorClass");

                PurchaseOrderNumberingConfiguration = new PurchaseOrderNumberingConfiguration();
                // bool.Parse accepts "true" or "false" in any letter case, with surrounding
                // whitespace. A missing attribute gives null, which throws here and, like the enum
                // above, fails the type's initialization.
                PurchaseOrderNumberingConfiguration.AutoIncrementPurchaseOrders =
                    bool.Parse(Setting("PurchaseOrderNumbering", "AutoIncrementPurchaseOrders"));

                PurchasingBillToShipToAddressesConfiguration = new PurchasingBillToShipToAddressesConfiguration();
                PurchasingBillToShipToAddressesConfiguration.BillToAddress1 = Setting("BillToShipToAddresses", "BillToAddress1");
                PurchasingBillToShipToAddressesConfiguration.BillToAddress2 = Setting("BillToShipToAddresses", "BillToAddress2");
                PurchasingBillToShipToAddressesConfiguration.BillToAddress3 = Setting("BillToShipToAddresses", "BillToAddress3");
                PurchasingBillToShipToAddressesConfiguration.BillToAddress4 = Setting("BillToShipToAddresses", "BillToAddress4");
                PurchasingBillToShipToAddressesConfiguration.ShipToAddress1 = Setting("BillToShipToAddresses", "ShipToAddress1");
                PurchasingBillToShipToAddressesConfiguration.ShipToAddress2 = Setting("BillToShipToAddresses", "ShipToAddress2");
                PurchasingBillToShipToAddressesConfiguration.ShipToAddress3 = Setting("BillToShipToAddresses", "ShipToAddress3");
                PurchasingBillToShipToAddressesConfiguration.ShipToAddress4 = Setting("BillToShipToAddresses", "ShipToAddress4");

                PurchasingSalesTaxConfiguration = new PurchasingSalesTaxConfiguration();
                // A missing or empty attribute leaves POTaxRate null rather than 0. With the
                // invariant culture, "7.5" reads as seven and a half on any machine, whatever its
                // locale.
                string taxRate = Setting("SalesTax", "POTaxRate");
                PurchasingSalesTaxConfiguration.POTaxRate = string.IsNullOrEmpty(taxRate)
                    ? (double?)null : double.Parse(taxRate, CultureInfo.InvariantCulture);
                PurchasingSalesTaxConfiguration.POTaxShipping = bool.Parse(Setting("SalesTax", "POTaxShipping"));
            }

            /// <summary>
            /// The private setter keeps this instance fixed, but its properties stay writable, so a
            /// caller changes a setting by editing the object.
            /// </summary>
            public static DeploymentSpec DeploymentSpec { get; private set; }

            public static PurchaseOrderNumberingConfiguration PurchaseOrderNumberingConfiguration { get; private set; }

            public static PurchasingBillToShipToAddressesConfiguration PurchasingBillToShipToAddressesConfiguration { get; private set; }

            public static PurchasingSalesTaxConfiguration PurchasingSalesTaxConfiguration { get; private set; }

            /// <summary>
            /// Null when the parameter has no such attribute.
            /// </summary>
            private static string Setting(string parameter, string attribute)
            {
                // Every call searches the section's parameters by name and takes the first match.
                // An absent attribute comes back as a null setting.
                ConfigurationAttribute value = Section.GetParameter(parameter).GetAttribute(attribute);
                return value == null ? null : value.Value;
            }
        }
    }

    /// <summary>
    /// How the component is put together: the implementation class, the strategy that creates it,
    /// and the interceptor class (assembly-qualified; empty for PurchasingInterceptor itself).
    /// </summary>
    public class DeploymentSpec
    {
        public string ImplementationClass { get; set; }
        public InstanceCreationStrategyType InstanceCreationStrategy { get; set; }
        public string InterceptorClass { get; set; }
    }

    public class PurchaseOrderNumberingConfiguration
    {
        /// <summary>
        /// New orders take their number from the generator.
        /// </summary>
        public bool AutoIncrementPurchaseOrders { get; set; }
    }

    public class PurchasingBillToShipToAddressesConfiguration
    {
        public string BillToAddress1 { get; set; }
        public string BillToAddress2 { get; set; }
        public string BillToAddress3 { get; set; }
        public string BillToAddress4 { get; set; }
        public string ShipToAddress1 { get; set; }
        public string ShipToAddress2 { get; set; }
        public string ShipToAddress3 { get; set; }
        public string ShipToAddress4 { get; set; }
    }

    public class PurchasingSalesTaxConfiguration
    {
        /// <summary>
        /// The percentage new orders take; null when none is set.
        /// </summary>
        public double? POTaxRate { get; set; }

        /// <summary>
        /// Whether the shipping charge is taxed too.
        /// </summary>
        public bool POTaxShipping { get; set; }
    }
}

using System;
using System.IO;
using System.Runtime.CompilerServices;

using TrackIt.Business.Purchasing;
using TrackIt.Business.Purchasing.PurchasingImpl;
using TrackIt.Core.BOM.Purchasing;
using TrackIt.Core.Credential;
using TrackIt.Core.DataAccess;

using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TrackIt.Business.Purchasing.Tests
{
    /// <summary>
    /// Each test runs as the host does: alice's component and session, bob's when a second user is
    /// needed. The settings changed in memory are put back after each test.
    /// </summary>
    public abstract class PurchasingTestBase : IDisposable
    {
        protected static readonly SecurityCredentials Alice = new SecurityCredentials("alice", PurchasingSecurableOperations.DeletePurchaseOrder);
        protected static readonly SecurityCredentials Bob = new SecurityCredentials("bob");

        protected readonly PurchasingLocal Component;
        protected DBSession Session;

        private readonly bool _autoIncrement = Purchasing.ConfigurationManager.PurchaseOrderNumberingConfiguration.AutoIncrementPurchaseOrders;
        private readonly double? _taxRate = Purchasing.ConfigurationManager.PurchasingSalesTaxConfiguration.POTaxRate;
        private readonly bool _taxShipping = Purchasing.ConfigurationManager.PurchasingSalesTaxConfiguration.POTaxShipping;

        /// <summary>
        /// A new database and file storage for the test run.
        /// </summary>
        [ModuleInitializer]
        internal static void StartFresh()
        {
            File.Delete(Path.Combine(AppContext.BaseDirectory, "purchasing.db"));
            if (Directory.Exists(Path.Combine(AppContext.BaseDirectory, "storage")))
            {
                Directory.Delete(Path.Combine(AppContext.BaseDirectory, "storage"), true);
            }
        }

        protected PurchasingTestBase()
        {
            Component = Start(Alice);
            Session = new DBSession(Alice);
        }

        public void Dispose()
        {
            Component.Dispose();
            Purchasing.ConfigurationManager.PurchaseOrderNumberingConfiguration.AutoIncrementPurchaseOrders = _autoIncrement;
            Purchasing.ConfigurationManager.PurchasingSalesTaxConfiguration.POTaxRate = _taxRate;
            Purchasing.ConfigurationManager.PurchasingSalesTaxConfiguration.POTaxShipping = _taxShipping;
        }

        protected static PurchasingLocal Start(SecurityCredentials credentials)
        {
            PurchasingLocal component = new PurchasingLocal();
            component.OnInit(credentials);
            return component;
        }

        /// <summary>
        /// Saves alice's session and gives her a new one, to read back what was stored.
        /// </summary>
        protected DBSession SaveAndReopen()
        {
            Session.SaveChanges();
            Session.Close();
            Session = new DBSession(Alice);
            return Session;
        }

        /// <summary>
        /// A new order with a generated number and the given lines, stored.
        /// </summary>
        protected PurchaseOrder CreateOrder(params LineItem[] lines)
        {
            PurchaseOrder order = Component.BuildPurchaseOrder(Session, false);
            foreach (LineItem line in lines)
            {
                order.LineItems.Add(line);
            }
            return Component.CreatePurchaseOrder(Session, order);
        }

        protected static LineItem Line(string product, int quantity, decimal price)
        {
            LineItem line = new LineItem();
            line.ProductInformation.Name = product;
            line.ProductInformation.Type = "Software";
            line.Quantity = quantity;
            line.Price = price;
            return line;
        }

        /// <summary>
        /// Runs SQL on the component's database, to put in what a test needs first.
        /// </summary>
        protected static int Execute(string sql, params object[] values)
        {
            using (DataAccess db = DataAccessFactory.GetInstance())
            {
                return db.Execute(sql, values);
            }
        }

        /// <summary>
        /// The attachment folder of an order, under the storage root of the shipped settings.
        /// </summary>
        protected static string StorageFolder(int purchaseOrderId)
        {
            return Path.Combine(AppContext.BaseDirectory, "storage", "PurchaseOrderRepository", purchaseOrderId.ToString());
        }
    }
}

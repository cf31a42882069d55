using System;

using TrackIt.Business.Purchasing.PurchasingImpl;
using TrackIt.Core.BOM.Purchasing;
using TrackIt.Core.Credential;
using TrackIt.Core.DataAccess;

namespace Example
{
    /// <summary>
    /// The host's part, in its shortest form: sign the user in, open a session, start the
    /// component, make an order with two lines, then save and close.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            // The sign-in stand-in: the host has signed its user in.
            SecurityCredentials credentials = new SecurityCredentials("buyer");
            DBSession session = new DBSession(credentials);

            using (PurchasingLocal purchasing = new PurchasingLocal())
            {
                purchasing.OnInit(credentials);

                PurchaseOrder order = purchasing.BuildPurchaseOrder(session, false);
                order.LineItems.Add(NewLine("Office Suite", 2, 10.00m));
                order.LineItems.Add(NewLine("Docking Station", 1, 5.50m));
                order.ShippingInformation.ShippingCharge = 4.00m;

                order = purchasing.CreatePurchaseOrder(session, order);
                purchasing.CalculateTotal(order);

                PurchaseOrder stored = purchasing.GetPurchaseOrder(session, order.Id);
                Console.WriteLine("Purchase order " + stored.Number);
                foreach (LineItem line in stored.LineItems)
                {
                    Console.WriteLine("  " + line.Quantity + " x " + line.ProductInformation.Name + " at " + line.Price);
                }
                Console.WriteLine("Total " + stored.Total);

                session.SaveChanges();
                session.Close();
            }
        }

        private static LineItem NewLine(string product, int quantity, decimal price)
        {
            LineItem line = new LineItem();
            line.ProductInformation.Name = product;
            line.Quantity = quantity;
            line.Price = price;
            return line;
        }
    }
}

using System;

using TrackIt.Core.BOM;
using TrackIt.Core.Credential;
using TrackIt.Core.DAO.Inventory;
using TrackIt.Core.DataAccess;

namespace TrackIt.Business.Inventory
{
    public static class InventoryFactory
    {
        public static Inventory GetInstance(SecurityCredentials credentials)
        {
            return new Inventory();
        }
    }

    /// <summary>
    /// The inventory component.
    /// </summary>
    public class Inventory : IDisposable
    {
        /// <summary>
        /// Marks the items unassigned; the session stores them when it saves its changes.
        /// </summary>
        public void TransferItemsToUnassigned(DBSession session, ItemIdCollection itemIds)
        {
            foreach (int id in itemIds)
            {
                ItemDAO.Instance().Retrieve(session, id).IsUnassigned = true;
            }
        }

        public void Dispose()
        {
        }
    }
}

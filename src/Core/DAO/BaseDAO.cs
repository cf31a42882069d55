using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

using TrackIt.Core.BOM;
using TrackIt.Core.DataAccess;
using TrackIt.Framework.ErrorHandling;

namespace TrackIt.Core.DAO
{
    /// <summary>
    /// The pessimistic locks of the process, shared by every session, keyed by table and id and
    /// held by a user name.
    /// </summary>
    internal static class PessimisticLocks
    {
        private static readonly Dictionary<string, string> Holders = new Dictionary<string, string>();

        /// <summary>
        /// Granted when the lock is free or already held by the user; holder names who holds it
        /// afterwards.
        /// </summary>
        internal static bool Lock(string rowKey, string user, out bool alreadyHeld, out string holder)
        {
            lock (Holders)
            {
                alreadyHeld = Holders.TryGetValue(rowKey, out holder) && holder == user;
                if (holder == null)
                {
                    holder = user;
                    Holders[rowKey] = user;
                }
                return holder == user;
            }
        }

        /// <summary>
        /// Frees the lock only when the user holds it, and says whether it did.
        /// </summary>
        internal static bool Unlock(string rowKey, string user)
        {
            lock (Holders)
            {
                string holder;
                return Holders.TryGetValue(rowKey, out holder) && holder == user && Holders.Remove(rowKey);
            }
        }

        internal static void Release(string rowKey)
        {
            lock (Holders)
            {
                Holders.Remove(rowKey);
            }
        }
    }
}

namespace TrackIt.Core.DAO.Common
{
    /// <summary>
    /// Stores one kind of business object as rows of one table. Objects created or loaded through
    /// a session are tracked by it, once per row, and written again when it saves its changes.
    /// </summary>
    public abstract class BaseDAO<T> where T : BusinessObject
    {
        protected abstract string Table { get; }

        protected virtual string KeyColumn
        {
            get { return "ID"; }
        }

        /// <summary>
        /// A new object from a row; the key is set by the caller.
        /// </summary>
        protected abstract T Read(DBSession session, DataRow row);

        /// <summary>
        /// Column name to value, the key left out.
        /// </summary>
        protected abstract IDictionary<string, object> Columns(T businessObject);

        /// <summary>
        /// Inserts the object at once; it has its Id on return.
        /// </summary>
        public virtual T CreateAndLoad(DBSession session, T businessObject)
        {
            using (DataAccess.DataAccess db = DataAccessFactory.GetInstance())
            {
                Insert(db, businessObject);
            }
            Track(session, businessObject);
            return businessObject;
        }

        /// <summary>
        /// The object is written when the session saves its changes.
        /// </summary>
        public void Persist(DBSession session, T businessObject)
        {
            Track(session, businessObject);
        }

        public virtual T Retrieve(DBSession session, object id)
        {
            int key = Convert.ToInt32(id, CultureInfo.InvariantCulture);
            T tracked = session.Find(RowKey(key)) as T;
            if (tracked != null)
            {
                return tracked;
            }

            List<T> found = Select(session, KeyColumn + " = @p0", key);
            if (found.Count == 0)
            {
                throw new ObjectNotFoundException(Table, id);
            }
            return found[0];
        }

        /// <summary>
        /// Deletes the row at once and frees its lock.
        /// </summary>
        public virtual void Delete(DBSession session, T businessObject)
        {
            using (DataAccess.DataAccess db = DataAccessFactory.GetInstance())
            {
                db.Execute("DELETE FROM " + Table + " WHERE " + KeyColumn + " = @p0", businessObject.Id);
            }
            session.Forget(RowKey(businessObject.Id));
            PessimisticLocks.Release(RowKey(businessObject.Id));
        }

        /// <summary>
        /// The rows that meet the condition (all when it is null), in key order, as the session's
        /// objects.
        /// </summary>
        protected List<T> Select(DBSession session, string condition, params object[] values)
        {
            DataTable rows;
            using (DataAccess.DataAccess db = DataAccessFactory.GetInstance())
            {
                rows = db.Query("SELECT * FROM " + Table + (condition == null ? "" : " WHERE " + condition) +
                    " ORDER BY " + KeyColumn, values);
            }

            List<T> found = new List<T>();
            foreach (DataRow row in rows.Rows)
            {
                int key = Convert.ToInt32(row[KeyColumn]);
                T businessObject = session.Find(RowKey(key)) as T;
                if (businessObject == null)
                {
                    businessObject = Read(session, row);
                    businessObject.Id = key;
                    Track(session, businessObject);
                }
                found.Add(businessObject);
            }
            return found;
        }

        protected static TCollection Collect<TCollection>(IEnumerable<T> found) where TCollection : ICollection<T>, new()
        {
            TCollection collection = new TCollection();
            foreach (T businessObject in found)
            {
                collection.Add(businessObject);
            }
            return collection;
        }

        protected virtual void Track(DBSession session, T businessObject)
        {
            session.Track(RowKey(businessObject.Id), businessObject, db => Write(db, businessObject));
        }

        protected virtual void Insert(DataAccess.DataAccess db, T businessObject)
        {
            businessObject.Id = db.Insert(Table, Columns(businessObject));
        }

        protected virtual void Write(DataAccess.DataAccess db, T businessObject)
        {
            db.Update(Table, KeyColumn, businessObject.Id, Columns(businessObject));
        }

        protected string RowKey(int id)
        {
            return Table + "#" + id;
        }

        #region Row Values

        protected static string Text(DataRow row, string column)
        {
            return row[column] is DBNull ? null : Convert.ToString(row[column], CultureInfo.InvariantCulture);
        }

        protected static int? Number(DataRow row, string column)
        {
            return row[column] is DBNull ? (int?)null : Convert.ToInt32(row[column], CultureInfo.InvariantCulture);
        }

        protected static double? Real(DataRow row, string column)
        {
            return row[column] is DBNull ? (double?)null : Convert.ToDouble(row[column], CultureInfo.InvariantCulture);
        }

        protected static decimal Money(DataRow row, string column)
        {
            return row[column] is DBNull ? 0 : Convert.ToDecimal(row[column], CultureInfo.InvariantCulture);
        }

        protected static DateTime? Date(DataRow row, string column)
        {
            return row[column] is DBNull ? (DateTime?)null : DateTime.Parse(Text(row, column), CultureInfo.InvariantCulture);
        }

        protected static bool Flag(DataRow row, string column)
        {
            return Number(row, column).GetValueOrDefault() != 0;
        }

        #endregion
    }

    /// <summary>
    /// A DAO whose objects can be locked for the session's user.
    /// </summary>
    public abstract class LockableDAO<T> : BaseDAO<T> where T : LockableObject
    {
        public T Retrieve(DBSession session, object id, bool obtainLock)
        {
            T businessObject = Retrieve(session, id);
            if (obtainLock)
            {
                Lock(session, businessObject);
            }
            return businessObject;
        }

        /// <summary>
        /// Sets the object's lock state and says whether the lock is held.
        /// </summary>
        public bool Lock(DBSession session, T businessObject)
        {
            bool alreadyHeld;
            string holder;
            businessObject.WasLocked = PessimisticLocks.Lock(RowKey(businessObject.Id), session.Credentials.UserName, out alreadyHeld, out holder);
            businessObject.WasAlreadyLockedBySelf = alreadyHeld;
            businessObject.LockedBy = holder;
            return businessObject.WasLocked;
        }

        public bool Lock(DBSession session, int id)
        {
            bool alreadyHeld;
            string holder;
            return PessimisticLocks.Lock(RowKey(id), session.Credentials.UserName, out alreadyHeld, out holder);
        }

        public bool Unlock(DBSession session, T businessObject)
        {
            return Unlock(session, businessObject.Id);
        }

        /// <summary>
        /// Frees the lock only when the session's user holds it, and says whether it did.
        /// </summary>
        public bool Unlock(DBSession session, int id)
        {
            return PessimisticLocks.Unlock(RowKey(id), session.Credentials.UserName);
        }
    }
}

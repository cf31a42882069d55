using System;
using System.Collections.Generic;

using TrackIt.Core.Credential;

namespace TrackIt.Core.DataAccess
{
    /// <summary>
    /// A unit of work for one user. Every object a DAO creates or loads through the session is
    /// tracked by it, once per row: loading a row again gives the same object. Inserts and deletes
    /// are written at once; SaveChanges writes the current state of every tracked object in one
    /// transaction, and Close drops the tracking. A child session tracks its own objects.
    /// </summary>
    public class DBSession
    {
        private readonly Dictionary<string, KeyValuePair<object, Action<DataAccess>>> _tracked =
            new Dictionary<string, KeyValuePair<object, Action<DataAccess>>>();

        public DBSession(SecurityCredentials credentials)
        {
            Credentials = credentials;
        }

        public SecurityCredentials Credentials { get; private set; }

        public DBSession OpenChild()
        {
            return new DBSession(Credentials);
        }

        public void SaveChanges()
        {
            using (DataAccess db = DataAccessFactory.GetInstance())
            {
                db.BeginTransaction();
                foreach (KeyValuePair<object, Action<DataAccess>> tracked in _tracked.Values)
                {
                    tracked.Value(db);
                }
                db.Commit();
            }
        }

        public void Close()
        {
            _tracked.Clear();
        }

        /// <summary>
        /// The tracked object of that row, or null.
        /// </summary>
        internal object Find(string rowKey)
        {
            KeyValuePair<object, Action<DataAccess>> tracked;
            return _tracked.TryGetValue(rowKey, out tracked) ? tracked.Key : null;
        }

        internal void Track(string rowKey, object businessObject, Action<DataAccess> write)
        {
            _tracked[rowKey] = new KeyValuePair<object, Action<DataAccess>>(businessObject, write);
        }

        internal void Forget(string rowKey)
        {
            _tracked.Remove(rowKey);
        }
    }
}

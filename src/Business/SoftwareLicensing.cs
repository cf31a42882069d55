using System;

using TrackIt.Core.BOM;
using TrackIt.Core.BOM.SoftwareLicensing;
using TrackIt.Core.Credential;
using TrackIt.Core.DAO.SoftwareLicensing;
using TrackIt.Core.DataAccess;

namespace TrackIt.Business.SoftwareLicensing
{
    public static class SoftwareLicensingFactory
    {
        public static SoftwareLicensing GetInstance(SecurityCredentials credentials)
        {
            return new SoftwareLicensing();
        }
    }

    /// <summary>
    /// The software licensing component: titles, their locks and the licenses added to them.
    /// </summary>
    public class SoftwareLicensing : IDisposable
    {
        public SoftwareTitle GetSoftwareTitle(DBSession session, int titleId, bool obtainLock)
        {
            return SoftwareTitleDAO.Instance().Retrieve(session, titleId, obtainLock);
        }

        public void AddSoftwareLicense(DBSession session, SoftwareTitle title, SoftwareLicense license)
        {
            license.Title = title;
            title.Licenses.Add(license);
        }

        /// <summary>
        /// Stores the title and inserts the licenses added to it that are not stored yet.
        /// </summary>
        public void PersistSoftwareTitle(DBSession session, SoftwareTitle title)
        {
            SoftwareTitleDAO.Instance().Persist(session, title);
            foreach (SoftwareLicense license in title.Licenses)
            {
                if (license.Id == 0)
                {
                    SoftwareLicenseDAO.Instance().CreateAndLoad(session, license);
                }
            }
        }

        /// <summary>
        /// Does nothing for a null title.
        /// </summary>
        public void UnlockSoftwareTitle(DBSession session, SoftwareTitle title)
        {
            if (title != null)
            {
                SoftwareTitleDAO.Instance().Unlock(session, title);
            }
        }

        /// <summary>
        /// Locks each title; the ids that could not be locked go into failedIds.
        /// </summary>
        public void BatchLockSoftwareTitles(DBSession session, IdCollection titleIds, ref IdCollection failedIds)
        {
            foreach (int id in titleIds)
            {
                if (!SoftwareTitleDAO.Instance().Lock(session, id))
                {
                    failedIds.Add(id);
                }
            }
        }

        /// <summary>
        /// Unlocks each title; the ids that were not unlocked go into failedIds.
        /// </summary>
        public void BatchUnLockSoftwareTitles(DBSession session, IdCollection titleIds, ref IdCollection failedIds)
        {
            foreach (int id in titleIds)
            {
                if (!SoftwareTitleDAO.Instance().Unlock(session, id))
                {
                    failedIds.Add(id);
                }
            }
        }

        public void Dispose()
        {
        }
    }
}

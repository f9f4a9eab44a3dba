/*
 * Gives derived stores one Realm instance each and wraps queries, lookups, writes and deletes so
 * that an exception is logged under the tag RealmRepository and turned into a false result instead
 * of propagating. Callers test the returned bool and then read the out value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Common.CoreStandard.Helpers;
using Realms;

namespace Common.CoreStandard.Repository
{
    /// <summary>
    /// Base of the local Realm stores: an operation that throws is logged and reported as false.
    /// </summary>
    public abstract class RealmRepositoryBase
    {
        protected Realm Realm { get; } = Realm.GetInstance(new RealmConfiguration());

        /// <summary>
        /// On failure the result is an empty list.
        /// </summary>
        protected bool TryRetrieve<T>(Expression<Func<T, bool>> predicate, out List<T> result) where T : RealmObject
        {
            try
            {
                // ToList runs the query at once, so any error it raises is caught here rather than
                // later, when the caller enumerates.
                result = Realm.All<T>().Where(predicate).ToList();
                return true;
            }
            catch (Exception e)
            {
                LogHelper.WriteToLog("RealmRepository", e.Message, e.StackTrace);
                result = new List<T>();
                return false;
            }
        }

        protected bool Write(Action action)
        {
            try
            {
                Realm.Write(action);
                return true;
            }
            catch (Exception e)
            {
                LogHelper.WriteToLog("RealmRepository", e.Message, e.StackTrace);
                return false;
            }
        }

        protected bool Find<T>(string primaryKey, out T obj) where T : RealmObject
        {
            try
            {
                obj = Realm.Find<T>(primaryKey);
                // A missing key also gives false with a null obj, the same result as a failed
                // lookup; only the log tells them apart.
                return obj != null;
            }
            catch (Exception e)
            {
                LogHelper.WriteToLog("RealmRepository", e.Message, e.StackTrace);
                obj = null;
                return false;
            }
        }

        protected bool Delete(RealmObject obj)
        {
            // Removal goes through Write, so it runs in a write transaction and a failure is
            // logged and reported as false.
            return Write(() => Realm.Remove(obj));
        }
    }
}

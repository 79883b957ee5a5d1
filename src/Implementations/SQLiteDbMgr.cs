using Torritix.Remediation.SQLite;
using Torritix.Remediation.SQLiteWrapper.Interfaces;
using SQLite;
using System;
using System.Linq;

namespace Torritix.Remediation.SQLiteWrapper.Implementations
{
    public class SQLiteDbMgr : ISQLiteDbMgr
    {
        readonly SQLiteConnection DbCxn;
        readonly AccessSQLiteDBSettings DBSettings;

        public SQLiteDbMgr(string dbPath, string dbName)
        {
            DBSettings = new AccessSQLiteDBSettings(dbPath, dbName);
            DbCxn = new SQLiteConnection(DBSettings.GetConnectionString());
        }
        
        public void CreateTable<T>()
        {
            DbCxn.CreateTable<T>();

        }
        public System.Collections.Generic.List<SQLiteConnection.ColumnInfo> GetTableInfo(string tableName)
        {
            return DbCxn.GetTableInfo(tableName);
        }

        /// <summary>
        /// Returns false for null or for any exception the insert throws, such as a primary key
        /// clash; true means the row was written.
        /// </summary>
        public bool Insert<T>(T obj)
        {
            if (obj == null)
            {
                return false;
            }
            else
            {
                try
                {
                    DbCxn.Insert(obj);
                    return true;
                }
                catch (Exception)
                {

                }
                return false;
            }

        }

        /// <summary>
        /// True only when exactly one row changed; an object whose key matches no row gives 0 and
        /// so false. Exceptions are not caught here.
        /// </summary>
        public bool Update<T>(T obj)
        {
            if (obj == null)
            {
                return false;
            }
            int noOfRowsAffected = DbCxn.Update(obj);
            if (noOfRowsAffected == 1)
            {
                return true;
            }
            else
            {
                return false;
            }

        }


        /// <summary>
        /// Update first, insert only if the update changed no row; an exception from Update reaches
        /// the caller without Insert being tried.
        /// </summary>
        public bool UpdateOrInsert<T>(T obj)
        {
            if (obj == null)
            {
                return false;
            }
            bool res = this.Update(obj);
            if (!res)
            {
                res = this.Insert(obj);
            }
            return res;
        }

        public ITableQueryWrapper<T> Table<T>() where T : new()

        {
            return new TableQueryWrapper<T>(DbCxn.Table<T>());
        }

        public void CloseDb()
        {
            DbCxn.Close();
        }

        public int DeleteAll<T>()
        {
            return DbCxn.DeleteAll<T>();
        }

        public T RetrieveFirstMatchingRecord<T>(System.Linq.Expressions.Expression<Func<T, bool>> predicateExpression) where T : new()
        {
            T orginalObject = default;
            try
            {
                // All matching rows are loaded by ToList before the first is taken; with no match,
                // or on any exception, the result is default, which is null for reference types.
                orginalObject = DbCxn.Table<T>().Where(predicateExpression).ToList().FirstOrDefault();
            }
            catch (Exception)
            {
            }

            return orginalObject;
        }

        public bool IntegrityCheck()
        {
            try
            {
                string result = DbCxn.ExecuteScalar<string>("select integrity_check from pragma_integrity_check;");
                if (result == "ok")
                {
                    return true;
                }

                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool GetExclusiveLockOnDB()
        {
            try
            {
                string result = DbCxn.ExecuteScalar<string>("PRAGMA main.locking_mode=EXCLUSIVE;");
                // The mode takes no lock by itself; this read takes a shared lock, held until
                // CloseDb, so no other connection can write meanwhile.
                DbCxn.ExecuteScalar<int>("select count(*) from sqlite_master;");
                if(result == "exclusive")
                {
                    return true;
                }
                return false;
            }
            catch(Exception)
            {
                return false;
            }
        }
    }
}

/*
 * Contract for one open SQLite connection: table setup, row writes, filtered reads, an integrity
 * check and exclusive locking. CloseDb ends it, and BackupAndRecovery obtains instances through
 * ISQLiteDbMgrFactory.
 */
using SQLite;
using System;
using System.Linq.Expressions;

namespace Torritix.Remediation.SQLiteWrapper.Interfaces
{
    public interface ISQLiteDbMgr
    {

        void CreateTable<T>();
        bool Insert<T>(T obj);
        bool Update<T>(T obj);

        bool UpdateOrInsert<T>(T obj);
        ITableQueryWrapper<T> Table<T>() where T : new();

        void CloseDb();
        int DeleteAll<T>();
        System.Collections.Generic.List<SQLiteConnection.ColumnInfo> GetTableInfo(string tableName);

        T RetrieveFirstMatchingRecord<T>(Expression<Func<T, bool>> predicateExpression) where T : new();

        bool IntegrityCheck();
        bool GetExclusiveLockOnDB();
    }
}

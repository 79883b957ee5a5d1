/*
 * Builds a new SQLiteDbMgr, with its own connection, on each call; the caller owns it and closes
 * it with CloseDb.
 */
using Torritix.Remediation.SQLiteWrapper.Interfaces;
using System.Diagnostics.CodeAnalysis;

namespace Torritix.Remediation.SQLiteWrapper.Implementations
{
    [ExcludeFromCodeCoverage]
    public class SQLiteDbMgrFactory : ISQLiteDbMgrFactory
    {
        public ISQLiteDbMgr CreateInstance(string dbPath, string dbName)
        {
            return new SQLiteDbMgr(dbPath, dbName);
        }
    }
}

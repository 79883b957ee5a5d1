/*
 * Creates a database manager for a given folder and database name.
 */
namespace Torritix.Remediation.SQLiteWrapper.Interfaces
{
    public interface ISQLiteDbMgrFactory
    {
        ISQLiteDbMgr CreateInstance(string dbPath, string dbName);
    }
}

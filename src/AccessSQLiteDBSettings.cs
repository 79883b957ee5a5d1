using SQLite;
using System.IO;

namespace Torritix.Remediation.SQLite
{
    /// <summary>
    /// Names the database file that SQLiteDbMgr opens: the folder and name joined as
    /// "name.sqlite", the same file BackupAndRecovery copies.
    /// </summary>
    public class AccessSQLiteDBSettings
    {
        readonly string DBPath;
        readonly string DBName;

        public AccessSQLiteDBSettings(string dbPath, string dbName)
        {
            DBPath = dbPath;
            DBName = dbName;
        }

        public SQLiteConnectionString GetConnectionString()
        {
            return new SQLiteConnectionString(Path.Combine(DBPath, DBName + ".sqlite"));
        }
    }
}

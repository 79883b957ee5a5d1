/*
 * Contract for starting scheduled backups of a database and restoring it from them.
 */
namespace Torritix.Remediation.SQLiteWrapper.Interfaces
{
    public interface IBackupAndRecovery
    {
        void InitBackup();
        bool RecoverDatabase();
    }
}

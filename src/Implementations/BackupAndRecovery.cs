/*
 * Keeps rolling copies of one SQLite database file in a Backup folder beside it and restores the
 * live file from them. The constructor wires a timer to Backup but leaves it stopped; InitBackup
 * starts it so a copy is taken at once and then once a day. Each Backup trims the folder to the
 * four newest files, opens its own connection to put the database in exclusive locking mode, and
 * copies the file under _dbLock. RecoverDatabase walks the backups newest first, copying each over
 * the live file and running an integrity check, and deletes any backup that fails.
 */
using Torritix.Client.Framework.Common;
using Torritix.Remediation.Agent.Common.MicrosoftWrappers;
using Torritix.Remediation.SQLiteWrapper.Interfaces;
using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace Torritix.Remediation.SQLiteWrapper.Implementations
{
    public class BackupAndRecovery : IBackupAndRecovery
    {
        private readonly string DBPath;
        private readonly string DBName;

        /// <summary>
        /// Live database file, dbPath joined with dbName plus the .sqlite extension; backup copies
        /// from this path and recovery copies onto it, while _backupPath is the Backup subfolder of
        /// dbPath.
        /// </summary>
        private readonly string FullDbPath;
        private string _backupPath;

        /// <summary>
        /// Backup period in minutes, as InitBackup passes it to TimeSpan.FromMinutes: 1440 minutes
        /// is 24 hours.
        /// </summary>
        private const int BackupInterval = 1440;
        /// <summary>
        /// Serializes file copies and the integrity check within this instance; Monitor locks are
        /// reentrant, so RecoveryFileIntegrityCheck can take it again while RecoverDatabase already
        /// holds it.
        /// </summary>
        private readonly object _dbLock = new object();

        private readonly ISystemThreadingTimer PeriodicBackupGenerator;
        private readonly ISystemThreadingTimerFactory TimerFactory;

        private ISQLiteDbMgrFactory SqliteDbMgrFactory;

        protected readonly ILog Log;
        protected readonly string InstanceName;

        public BackupAndRecovery(string dbPath, string dbName, string instanceName, ILog log, ISQLiteDbMgrFactory sqliteDbMgrFactory, ISystemThreadingTimerFactory timerFactory)
        {
            DBPath = dbPath;
            DBName = dbName;
            _backupPath = Path.Combine(DBPath, "Backup");
            InstanceName = instanceName;
            FullDbPath = Path.Combine(dbPath, dbName + ".sqlite");
            Log = log;
            SqliteDbMgrFactory = sqliteDbMgrFactory;
            TimerFactory = timerFactory;

            PeriodicBackupGenerator = TimerFactory.Create();
            PeriodicBackupGenerator.FireHandler += Backup;
            // Infinite due time and period keep the timer from firing until InitBackup changes
            // them.
            PeriodicBackupGenerator.Change(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
        }

        public void InitBackup()
        {
            // A due time of zero fires Backup right away, and the period then repeats it every
            // BackupInterval minutes.
            if (!PeriodicBackupGenerator.Change(TimeSpan.Zero, TimeSpan.FromMinutes(BackupInterval)))
            {
                Log.Trace($"[{InstanceName}]: {nameof(InitBackup)} - Failed to change backup timer!");
                return;
            }

            Log.Info($"[{InstanceName}]: {nameof(InitBackup)} - Backup will initiate immediately and then after {BackupInterval} minutes.");

        }

        public bool RecoverDatabase()
        {
            if (!Directory.Exists(_backupPath))
            {
                Log.Trace($"[{InstanceName}]: {nameof(RecoverDatabase)} - database backup directory is not available.");
                return false;
            }

            DirectoryInfo directory = new DirectoryInfo(_backupPath);
            // Newest first by last write time, so the most recent backup is tried before older
            // ones; every file in the folder counts, whatever its name.
            var databaseBackupFiles = directory.GetFiles().OrderByDescending(f => f.LastWriteTime).ToArray();

            if (databaseBackupFiles.Length == 0)
            {
                Log.Trace($"[{InstanceName}]: {nameof(RecoverDatabase)} - database backup file is not available for recovery.");
                return false;
            }

            bool isIntegratyCheckPass = false;

            // Each pass overwrites the live file with one backup, and the loop ends at the first
            // copy that passes the check.
            for (int i = 0; i < databaseBackupFiles.Length; i++)
            {
                var databaseBackupFile = Path.Combine(_backupPath, databaseBackupFiles[i].Name);

                try
                {
                    // using lock to prevent any write db operation while recovering database file
                    lock (_dbLock)
                    {
                        File.Copy(databaseBackupFile, FullDbPath, true);
                        isIntegratyCheckPass = RecoveryFileIntegrityCheck(DBPath, DBName);
                    }

                    if (isIntegratyCheckPass == false)
                    {
                        Log.Info($"[{InstanceName}]: {nameof(RecoverDatabase)} - Latest recoverd database integrity check failed deleting backup file. We will use other present backup file for recovery");
                        // A backup that fails the check is removed so later recoveries skip it,
                        // and continue moves on to the next older file.
                        File.Delete(databaseBackupFile);
                        continue;
                    }

                    Log.Info($"[{InstanceName}]: {nameof(RecoverDatabase)} - database recovery process completed.");
                    return true;
                }
                catch (Exception ex)
                {
                    // Any exception, from the copy, the check or the delete, ends recovery at once
                    // with false, without trying the remaining backups.
                    Log.Error($"[{InstanceName}]: {nameof(RecoverDatabase)} - Exception occure while doing database recovery {ex.Message}.");
                    return false;
                }
            }

            Log.Info($"[{InstanceName}]: {nameof(RecoverDatabase)} - Recovery process failed. Backup file is not correct or may be corrupted.");
            return false;
        }

        private void Backup(object state, SystemThreadingTimerEventArgs eventArgs)
        {
            if (!Directory.Exists(_backupPath))
            {
                Directory.CreateDirectory(_backupPath);
            }

            DirectoryInfo directory = new DirectoryInfo(_backupPath);
            // Oldest first, so index 0 is the file to delete when trimming.
            var backupfiles = directory.GetFiles().OrderBy(f => f.LastWriteTime).ToArray();

            // Retention example: with 6 files the loop deletes the two oldest, leaving 4, and the
            // copy below makes 5 again; the folder is re-read after every delete.
            if (backupfiles.Length >= 5)
            {
                while (backupfiles.Length != 4)
                {
                    File.Delete(backupfiles[0].FullName);
                    backupfiles = directory.GetFiles().OrderBy(f => f.LastWriteTime).ToArray();
                }
            }

            // The name is DBName followed by the local date and time to the second, so two backups
            // within the same second share a name and the second overwrites the first.
            var backupFileName = DBName + string.Format("{0:yyyy-MM-dd_HH-mm-ss}", DateTime.Now) + ".sqlite";
            var backupFilePath = Path.Combine(_backupPath, backupFileName);

            ISQLiteDbMgr dbMgr = SqliteDbMgrFactory.CreateInstance(DBPath, DBName);
            try
            {
                // Opens a separate connection and switches it to exclusive locking mode before the
                // copy; the copy proceeds whatever this returns.
                dbMgr.GetExclusiveLockOnDB();
                lock (_dbLock)
                {
                    if (File.Exists(FullDbPath))
                    {
                        File.Copy(FullDbPath, backupFilePath, true);
                        Log.Info($"[{InstanceName}]: {nameof(Backup)} - Database file backup completed.");
                    }
                    else
                    {
                        Log.Info($"[{InstanceName}]: {nameof(Backup)} - Database file not present to take backup");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error($"[{InstanceName}]: {nameof(Backup)} - Exception occure while doing database backup {ex.Message}.");
            }
            finally
            {
                // Closing the connection releases the lock it took, whether or not the copy
                // succeeded.
                dbMgr.CloseDb();
            }
        }

        /// <summary>
        /// Opens a new connection on dbPath and dbName, which RecoverDatabase points at the live
        /// file it has just overwritten, and returns true only when SQLite reports the file as ok;
        /// the connection is closed before returning either way.
        /// </summary>
        private bool RecoveryFileIntegrityCheck(string dbPath, string dbName)
        {
            ISQLiteDbMgr dbMgr = SqliteDbMgrFactory.CreateInstance(dbPath, dbName);

            lock (_dbLock)
            {
                bool isIntegratyCheckPassed = dbMgr.IntegrityCheck();
                dbMgr.CloseDb();
                if (isIntegratyCheckPassed)
                {
                    return true;
                }
            }

            return false;
        }
    }
}

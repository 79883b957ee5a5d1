/*
 * Tests BackupAndRecovery on real files in a fresh temporary folder. ManualTimer acts as both the
 * timer factory and the timer, so a test triggers a backup by calling Fire. One test uses the real
 * threading timer instead and polls for the copy. The Write and ReadIds helpers each open a new
 * manager on "inv", do their work and close it again, so no connection stays open between steps.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Torritix.Client.Framework.Common;
using Torritix.Remediation.Agent.Common.MicrosoftWrappers;
using Torritix.Remediation.SQLiteWrapper.Implementations;
using Torritix.Remediation.SQLiteWrapper.Interfaces;
using Xunit;

namespace Torritix.Remediation.SQLiteWrapper.Tests
{
    public class BackupAndRecoveryTests : TempFolder
    {
        /// <summary>
        /// A timer that fires only when the test calls Fire, so a backup runs on demand.
        /// </summary>
        private class ManualTimer : ISystemThreadingTimer, ISystemThreadingTimerFactory
        {
            public event EventHandler<SystemThreadingTimerEventArgs> FireHandler;
            /// <summary>
            /// Ignores the due time and period and returns true, so no backup happens unless Fire
            /// is called.
            /// </summary>
            public bool Change(TimeSpan dueTime, TimeSpan period) => true;
            /// <summary>
            /// Returns itself, so the test holds the same object whose FireHandler
            /// BackupAndRecovery subscribes to.
            /// </summary>
            public ISystemThreadingTimer Create() => this;
            /// <summary>
            /// Runs the subscribed handlers synchronously on the test's thread, and throws if none
            /// are subscribed.
            /// </summary>
            public void Fire() => FireHandler(null, new SystemThreadingTimerEventArgs());
        }

        private readonly ManualTimer Timer = new ManualTimer();

        private string BackupFolder => Path.Combine(Folder, "Backup");
        /// <summary>
        /// This is the file the manager opens for the name "inv": the folder joined with
        /// "inv.sqlite".
        /// </summary>
        private string LiveFile => Path.Combine(Folder, "inv.sqlite");

        private BackupAndRecovery Create(ISystemThreadingTimerFactory timerFactory)
        {
            return new BackupAndRecovery(Folder, "inv", "test", new ConsoleLog(), new SQLiteDbMgrFactory(), timerFactory);
        }

        private void Write(params int[] ids)
        {
            ISQLiteDbMgr db = new SQLiteDbMgrFactory().CreateInstance(Folder, "inv");
            db.CreateTable<Item>();
            foreach (int id in ids)
            {
                db.Insert(new Item { Id = id, Name = "item" + id });
            }
            db.CloseDb();
        }

        private int[] ReadIds()
        {
            ISQLiteDbMgr db = new SQLiteDbMgrFactory().CreateInstance(Folder, "inv");
            // Sorting makes the comparison independent of the order in which rows come back.
            int[] ids = db.Table<Item>().ToList().Select(i => i.Id).OrderBy(i => i).ToArray();
            db.CloseDb();
            return ids;
        }

        [Fact]
        public void InitBackup_CopiesAtOnceIntoBackupFolder()
        {
            Write(1, 2);
            BackupAndRecovery backup = Create(new SystemThreadingTimerFactory());

            backup.InitBackup();

            // Looks for a backup with the same length as the live file, so a copy that is only
            // partly written is not matched. It polls for up to 10 seconds because the real timer
            // fires on another thread.
            long size = new FileInfo(LiveFile).Length;
            Func<FileInfo> copy = () => Directory.Exists(BackupFolder)
                ? new DirectoryInfo(BackupFolder).GetFiles().FirstOrDefault(f => f.Length == size) : null;
            var watch = Stopwatch.StartNew();
            while (copy() == null && watch.Elapsed < TimeSpan.FromSeconds(10))
            {
                Thread.Sleep(50);
            }
            FileInfo file = copy();
            Assert.NotNull(file);
            // The copy's name is "inv", a timestamp in yyyy-MM-dd_HH-mm-ss form, then ".sqlite".
            Assert.Matches(@"^inv\d{4}-\d{2}-\d{2}_\d{2}-\d{2}-\d{2}\.sqlite$", file.Name);
            Assert.Equal(File.ReadAllBytes(LiveFile), File.ReadAllBytes(file.FullName));
        }

        [Fact]
        public void Backup_WithFiveCopies_DeletesOldestAndLeavesFive()
        {
            Write(1);
            Directory.CreateDirectory(BackupFolder);
            for (int i = 0; i < 5; i++)
            {
                string old = Path.Combine(BackupFolder, "old" + i + ".sqlite");
                File.WriteAllText(old, "old");
                // The five files are dated 10, 9, 8, 7 and 6 days ago, so old0 is the oldest.
                // After Fire adds a sixth file, old0 must be gone, five files must remain, and
                // exactly one of them must start with "inv".
                File.SetLastWriteTime(old, DateTime.Now.AddDays(i - 10));
            }
            Create(Timer);

            Timer.Fire();

            string[] names = Directory.GetFiles(BackupFolder).Select(Path.GetFileName).ToArray();
            Assert.Equal(5, names.Length);
            Assert.DoesNotContain("old0.sqlite", names);
            Assert.Single(names, n => n.StartsWith("inv"));
        }

        [Fact]
        public void Backup_FailedCopy_IsCaughtAndReleasesDatabase()
        {
            Write(1);
            Create(Timer);
            // Folders under the next backup names make the copy throw.
            for (int s = 0; s < 5; s++)
            {
                // Directories now hold the timestamped names for this second and the next four, so
                // the copy fails whichever second it uses. A later Write and ReadIds that succeed
                // show that the error did not escape Fire and that the database was not left
                // locked.
                Directory.CreateDirectory(Path.Combine(BackupFolder, string.Format("inv{0:yyyy-MM-dd_HH-mm-ss}.sqlite", DateTime.Now.AddSeconds(s))));
            }

            Timer.Fire();

            Write(2);
            Assert.Equal(new[] { 1, 2 }, ReadIds());
        }

        [Fact]
        public void RecoverDatabase_FalseWithoutBackups()
        {
            Write(1);
            BackupAndRecovery backup = Create(Timer);

            // Returns false both when the Backup folder is missing and when it is empty.
            Assert.False(backup.RecoverDatabase());
            Directory.CreateDirectory(BackupFolder);
            Assert.False(backup.RecoverDatabase());
        }

        [Fact]
        public void RecoverDatabase_RestoresNewestBackupThatPassesIntegrityCheck()
        {
            BackupAndRecovery backup = Create(Timer);
            Write(1);
            Timer.Fire();
            string older = Path.Combine(BackupFolder, "older.sqlite");
            // Renaming frees the timestamped name, so a second backup in the same second does not
            // find an existing file.
            File.Move(Directory.GetFiles(BackupFolder).Single(), older);
            File.SetLastWriteTime(older, DateTime.Now.AddHours(-2));
            Write(2, 3);
            Timer.Fire();
            string bad = Path.Combine(BackupFolder, "bad.sqlite");
            File.WriteAllText(bad, "this is plain text and not a database file at all");
            // The text file is dated two hours ahead, so it is the newest candidate. It fails the
            // integrity check and must be deleted, and the {1,2,3} copy is restored in its place.
            File.SetLastWriteTime(bad, DateTime.Now.AddHours(2));
            File.WriteAllText(LiveFile, "this is plain text and not a database file at all");

            Assert.True(backup.RecoverDatabase());

            Assert.False(File.Exists(bad));
            Assert.True(File.Exists(older));
            Assert.Equal(new[] { 1, 2, 3 }, ReadIds());
        }
    }
}

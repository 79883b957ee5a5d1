/*
 * Runs a demo against a database named "parts" in the folder given as the first argument. It
 * creates a Part table, then inserts, updates and upserts rows, and prints two queries and an
 * integrity check. It closes the connection, starts a backup and waits for a file to appear in the
 * Backup subfolder. Then it recovers the database and reopens it with a new manager to list the
 * rows.
 */
using SQLite;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Torritix.Client.Framework.Common;
using Torritix.Remediation.Agent.Common.MicrosoftWrappers;
using Torritix.Remediation.SQLiteWrapper.Implementations;
using Torritix.Remediation.SQLiteWrapper.Interfaces;

namespace Torritix.Remediation.SQLiteWrapper.Example
{
    public class Part
    {
        /// <summary>
        /// Id is the primary key, so rows are matched by Id when they are updated or upserted.
        /// </summary>
        [PrimaryKey]
        public int Id { get; set; }
        public string Name { get; set; }
        public int Qty { get; set; }

        public override string ToString() => $"{Id} {Name} {Qty}";
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            // With no argument this throws before any file is touched.
            string folder = args[0];
            ISQLiteDbMgrFactory factory = new SQLiteDbMgrFactory();

            ISQLiteDbMgr db = factory.CreateInstance(folder, "parts");
            db.CreateTable<Part>();
            db.Insert(new Part { Id = 1, Name = "bolt", Qty = 10 });
            db.Insert(new Part { Id = 2, Name = "nut", Qty = 5 });
            // Row 1 already exists, so its Qty changes from 10 to 15.
            db.Update(new Part { Id = 1, Name = "bolt", Qty = 15 });
            // No row has Id 3, so this call inserts it.
            db.UpdateOrInsert(new Part { Id = 3, Name = "washer", Qty = 30 });

            Console.WriteLine("Rows with Qty >= 15:");
            // The filter keeps 1 bolt 15 and 3 washer 30, and drops 2 nut 5.
            foreach (Part part in db.Table<Part>().Where(p => p.Qty >= 15).ToList())
            {
                Console.WriteLine("  " + part);
            }
            // Row 2 is the only match, so this prints "2 nut 5" through Part.ToString.
            Console.WriteLine("First named nut: " + db.RetrieveFirstMatchingRecord<Part>(p => p.Name == "nut"));
            Console.WriteLine("Integrity check: " + db.IntegrityCheck());
            db.CloseDb();

            var backup = new BackupAndRecovery(folder, "parts", "example", new ConsoleLog(), factory, new SystemThreadingTimerFactory());
            backup.InitBackup();
            string backupFolder = Path.Combine(folder, "Backup");
            // Checks every 100 ms until the Backup subfolder exists and holds at least one file.
            while (!Directory.Exists(backupFolder) || Directory.GetFiles(backupFolder).Length == 0)
            {
                Thread.Sleep(100);
            }
            // Prints the greatest path in string order among the files in the Backup folder.
            Console.WriteLine("Backup: " + Directory.GetFiles(backupFolder).Max());
            Console.WriteLine("Recovered: " + backup.RecoverDatabase());

            // The earlier manager was closed, so the recovered file is read through a new
            // instance.
            db = factory.CreateInstance(folder, "parts");
            foreach (Part part in db.Table<Part>().ToList())
            {
                Console.WriteLine("  " + part);
            }
            db.CloseDb();
        }
    }
}

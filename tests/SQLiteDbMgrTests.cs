/*
 * Tests SQLiteDbMgr against a real "inv.sqlite" file in a fresh temporary folder. Each test opens
 * a manager through Open, which also creates the Item table, then works with it and closes it
 * before the folder is removed.
 */
using System.IO;
using System.Linq;
using Torritix.Remediation.SQLiteWrapper.Implementations;
using Torritix.Remediation.SQLiteWrapper.Interfaces;
using Xunit;

namespace Torritix.Remediation.SQLiteWrapper.Tests
{
    public class SQLiteDbMgrTests : TempFolder
    {
        private ISQLiteDbMgr Open()
        {
            ISQLiteDbMgr db = new SQLiteDbMgrFactory().CreateInstance(Folder, "inv");
            db.CreateTable<Item>();
            return db;
        }

        [Fact]
        public void CreateTable_MakesFileAndColumns()
        {
            ISQLiteDbMgr db = Open();

            // Columns come back in the order of Item's properties.
            Assert.Equal(new[] { "Id", "Name", "Qty" }, db.GetTableInfo("Item").Select(c => c.Name));
            Assert.True(File.Exists(Path.Combine(Folder, "inv.sqlite")));
            db.CloseDb();
        }

        [Fact]
        public void Insert_Update_UpdateOrInsert()
        {
            ISQLiteDbMgr db = Open();

            Assert.True(db.Insert(new Item { Id = 1, Name = "bolt", Qty = 5 }));
            // A null row returns false instead of throwing.
            Assert.False(db.Insert<Item>(null));
            // Id 1 already exists, so the primary key refuses this insert.
            Assert.False(db.Insert(new Item { Id = 1, Name = "again" }));

            Assert.True(db.Update(new Item { Id = 1, Name = "bolt", Qty = 7 }));
            // No row has Id 9, so nothing is updated and the result is false.
            Assert.False(db.Update(new Item { Id = 9, Name = "none" }));

            Assert.True(db.UpdateOrInsert(new Item { Id = 2, Name = "nut", Qty = 3 }));
            // Id 1 exists, so the upsert replaces bolt 7 with screw 8.
            Assert.True(db.UpdateOrInsert(new Item { Id = 1, Name = "screw", Qty = 8 }));

            var rows = db.Table<Item>().ToList().OrderBy(i => i.Id).Select(i => (i.Id, i.Name, i.Qty));
            Assert.Equal(new[] { (1, "screw", 8), (2, "nut", 3) }, rows);
            db.CloseDb();
        }

        [Fact]
        public void Query_WhereAndFirstMatch()
        {
            ISQLiteDbMgr db = Open();
            db.Insert(new Item { Id = 1, Name = "bolt", Qty = 5 });
            db.Insert(new Item { Id = 2, Name = "nut", Qty = 5 });
            db.Insert(new Item { Id = 3, Name = "bolt", Qty = 9 });

            // Chained Where calls combine as AND: only row 3 is a bolt with Qty above 6.
            var rows = db.Table<Item>().Where(i => i.Name == "bolt").Where(i => i.Qty > 6).ToList();
            Assert.Equal(3, Assert.Single(rows).Id);

            Assert.Equal(2, db.RetrieveFirstMatchingRecord<Item>(i => i.Name == "nut").Id);
            // Returns null when no row matches.
            Assert.Null(db.RetrieveFirstMatchingRecord<Item>(i => i.Name == "washer"));
            db.CloseDb();
        }

        [Fact]
        public void DeleteAll_ReturnsRowsRemoved()
        {
            ISQLiteDbMgr db = Open();
            db.Insert(new Item { Id = 1, Name = "bolt" });
            db.Insert(new Item { Id = 2, Name = "nut" });

            // Returns the number of rows it removed, here 2.
            Assert.Equal(2, db.DeleteAll<Item>());
            Assert.Empty(db.Table<Item>().ToList());
            db.CloseDb();
        }

        [Fact]
        public void IntegrityCheck_GoodAndNotADatabase()
        {
            ISQLiteDbMgr db = Open();
            Assert.True(db.IntegrityCheck());
            db.CloseDb();

            // A plain-text file under a .sqlite name can still be opened by the manager, but its
            // integrity check fails.
            File.WriteAllText(Path.Combine(Folder, "junk.sqlite"), "this is plain text and not a database file at all");
            ISQLiteDbMgr junk = new SQLiteDbMgrFactory().CreateInstance(Folder, "junk");
            Assert.False(junk.IntegrityCheck());
            junk.CloseDb();
        }

        [Fact]
        public void GetExclusiveLockOnDB_BlocksOtherWritersUntilClosed()
        {
            ISQLiteDbMgr db = Open();
            ISQLiteDbMgr other = new SQLiteDbMgrFactory().CreateInstance(Folder, "inv");

            Assert.True(db.GetExclusiveLockOnDB());
            // While db holds the exclusive lock, the other manager's insert returns false instead
            // of throwing. After CloseDb releases the lock, the same insert succeeds.
            Assert.False(other.Insert(new Item { Id = 1, Name = "bolt" }));
            db.CloseDb();
            Assert.True(other.Insert(new Item { Id = 1, Name = "bolt" }));
            other.CloseDb();
        }
    }
}

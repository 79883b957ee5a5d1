/*
 * Provides the Item row type used by both test classes, and a base class that gives each test
 * instance its own new folder and deletes it with everything inside on Dispose.
 */
using SQLite;
using System;
using System.IO;

namespace Torritix.Remediation.SQLiteWrapper.Tests
{
    public class Item
    {
        [PrimaryKey]
        public int Id { get; set; }
        public string Name { get; set; }
        public int Qty { get; set; }
    }

    /// <summary>
    /// Gives each test a new temporary folder and removes it afterwards.
    /// </summary>
    public abstract class TempFolder : IDisposable
    {
        /// <summary>
        /// A GUID in "N" form is 32 hex digits without hyphens, so concurrent tests do not share a
        /// folder.
        /// </summary>
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        protected TempFolder()
        {
            Directory.CreateDirectory(Folder);
        }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }
    }
}

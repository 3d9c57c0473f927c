/*
 * Wraps a synchronous SQLite connection and creates the TagHistory table on construction; callers
 * read all history rows, save one or delete one.
 */
using System.Collections.Generic;
using SQLite;

namespace NdefTagEmulator.Data
{
    public class TagDatabase
    {
        readonly SQLiteConnection database;

        public TagDatabase(string dbPath)
        {
            database = new SQLiteConnection(dbPath);
            database.CreateTable<TagHistory>();
        }

        public List<TagHistory> GetHistory()
        {
            return database.Table<TagHistory>().ToList();
        }

        public int Save(TagHistory item)
        {
            // Id 0 marks a row never stored; sqlite-net's Insert fills the auto-increment Id, so a
            // later Save of the same object updates it.
            return item.Id != 0 ? database.Update(item) : database.Insert(item);
        }

        public int Delete(TagHistory item)
        {
            return database.Delete(item);
        }
    }
}

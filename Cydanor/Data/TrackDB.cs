using System.Collections.Generic;
using Cydanor.Model;
using SQLite;
using SQLiteNetExtensions.Extensions;

namespace Cydanor.Data
{
    /// <summary>
    /// The downloaded tracks, with their highlights and infos, in a SQLite file on the phone.
    /// </summary>
    public class TrackDB
    {
        readonly SQLiteConnection database;

        public TrackDB(string dbPath)
        {
            database = new SQLiteConnection(dbPath);
            database.CreateTable<Track>();
            database.CreateTable<Highlight>();
            database.CreateTable<Info>();
        }

        /// <summary>
        /// Every downloaded track, with its Highlights and Infos filled.
        /// </summary>
        public List<Track> GetItems()
        {
            return database.GetAllWithChildren<Track>();
        }

        public bool TrackExists(string referencia)
        {
            return database.Find<Track>(referencia) != null;
        }

        public void SaveItem(Track track)
        {
            // Children from the server carry no local Id, so the rows of an earlier save are
            // removed first and the track keeps one copy of each.
            database.Table<Highlight>().Delete(h => h.TrackId == track.Referencia);
            database.Table<Info>().Delete(i => i.TrackId == track.Referencia);
            database.InsertOrReplaceWithChildren(track);
        }
    }
}

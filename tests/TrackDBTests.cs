/*
 * Checks TrackDB storage against a new database file and the Haversine helper against known
 * kilometre distances.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Cydanor.Data;
using Cydanor.Helpers;
using Cydanor.Model;
using Xunit;

namespace Cydanor.Tests
{
    public class TrackDBTests
    {
        static Track Douro() => new Track
        {
            Referencia = "T1",
            Nome = "Douro",
            Highlights = new List<Highlight> { new Highlight { Titulo = "Ponte", Imagem = "ponte" } },
            Infos = new List<Info> { new Info { Titulo = "Água", Imagem = "agua" } }
        };

        [Fact]
        public void SavedTrackExistsAndReadsBackWithOneCopyOfEachChild()
        {
            // A new GUID file name gives each run an empty database, so TrackExists starts out
            // false.
            var db = new TrackDB(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db3"));
            Assert.False(db.TrackExists("T1"));

            // The same track is saved twice, yet one track with one highlight and one info must
            // read back, so saving a track whose Referencia is already stored adds no duplicate
            // rows.
            db.SaveItem(Douro());
            db.SaveItem(Douro());

            Assert.True(db.TrackExists("T1"));
            var track = Assert.Single(db.GetItems());
            Assert.Equal("Douro", track.Nome);
            Assert.Equal("Ponte", Assert.Single(track.Highlights).Titulo);
            Assert.Equal("Água", Assert.Single(track.Infos).Titulo);
        }

        [Fact]
        public void HaversineGivesTheKnownDistance()
        {
            // One degree along the equator, and Porto to Lisbon.
            Assert.Equal(111.19, Haversine.calculate(0, 0, 0, 1), 2);
            // With a precision argument, Assert.Equal rounds both values to that many decimals;
            // one degree on the equator is about 111.19 km, and Porto to Lisbon rounds to 274 km.
            Assert.Equal(274, Haversine.calculate(41.1579, -8.6291, 38.7223, -9.1393), 0);
        }
    }
}

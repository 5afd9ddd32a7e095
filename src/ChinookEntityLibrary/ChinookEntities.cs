/*
 * Maps the Track table of an existing database for Entity Framework 6 and exposes its rows through
 * one DbContext.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;

namespace ChinookEntityLibrary
{
    // The existing Chinook database; its connection string is named ChinookEntities.
    public class ChinookEntities : DbContext
    {
        static ChinookEntities()
        {
            // A null initializer keeps Entity Framework from creating the database or checking its
            // schema.
            Database.SetInitializer<ChinookEntities>(null);
        }

        public ChinookEntities() : base("name=ChinookEntities")
        {
        }

        public DbSet<Track> Tracks { get; set; }
    }

    [Table("Track")]
    public class Track
    {
        public int TrackId { get; set; }
        public string Name { get; set; }
        public int? AlbumId { get; set; }
    }
}

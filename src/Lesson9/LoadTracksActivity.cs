/*
 * Workflow activity that fetches the tracks of one album from the Chinook entity model, returning
 * them as its result and their count through an output argument.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace Lesson9
{
    using System.Activities;
    using ChinookEntityLibrary;

    public class LoadTracksActivity : CodeActivity<List<Track>>
    {
        public InArgument<int> AlbumId { get; set; }
        public OutArgument<int> TrackCount { get; set; }

        protected override List<Track> Execute(CodeActivityContext context)
        {
            List<Track> TrackList;

            int albumId = AlbumId.Get(context);
            using (ChinookEntities chinookEntities = new ChinookEntities())
            {
                // ToList runs the query before the context is disposed, so the returned list needs
                // no open connection.
                TrackList = chinookEntities.Tracks.Where(t => t.AlbumId == albumId).ToList();
            }

            TrackCount.Set(context, TrackList.Count);
            return TrackList;
        }
    }
}

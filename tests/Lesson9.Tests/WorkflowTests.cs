using System;
using System.Activities;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using ChinookEntityLibrary;
using Lesson9;
using Xunit;

// Invokes Workflow1 as Program does, against the SQL Server stand-in serving Chinook.sql at the
// port that the program's App.config names.
public class WorkflowTests
{
    static WorkflowTests()
    {
        string dataSource = new SqlConnectionStringBuilder(ConfigurationManager.ConnectionStrings["ChinookEntities"].ConnectionString).DataSource;
        // The data source must read host,port: without a comma, index 1 throws, and a port that is
        // not a number makes int.Parse throw.
        SqlServer.Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Chinook.sql"), int.Parse(dataSource.Split(',')[1]));
    }

    static IDictionary<string, object> Invoke(string key, int albumId)
    {
        return WorkflowInvoker.Invoke(new Workflow1(), new Dictionary<string, object> { { key, albumId } });
    }

    [Fact]
    public void AnAlbumGivesItsTracksAndTheirCount()
    {
        IDictionary<string, object> outputs = Invoke("aAlbumId", 5);
        var names = new[] { "Walk On Water", "Love In An Elevator", "Rag Doll", "What It Takes", "Dude (Looks Like A Lady)" };
        // The names are compared as an ordered sequence, so the tracks must come back in the order
        // the query returns them.
        Assert.Equal(names, ((List<Track>)outputs["aTrackList"]).Select(t => t.Name));
        Assert.Equal(5, outputs["aTrackCount"]);
    }

    [Fact]
    public void AnAlbumWithNoTracksGivesAnEmptyListAndACountOfZero()
    {
        IDictionary<string, object> outputs = Invoke("aAlbumId", 2);
        Assert.Empty((List<Track>)outputs["aTrackList"]);
        Assert.Equal(0, outputs["aTrackCount"]);
    }

    [Fact]
    public void AKeyThatNamesNoArgumentFailsTheInvoke()
    {
        // "albumId" is not the in-argument aAlbumId, so WorkflowInvoker throws before the workflow
        // runs.
        Assert.Throws<ArgumentException>(() => Invoke("albumId", 5));
    }
}

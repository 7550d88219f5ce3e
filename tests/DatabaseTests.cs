/*
 * Checks DatabaseManager's insert, select, update and delete requests against GameBase: a player
 * row with a fresh hardware id is first absent, then inserted, read back, given a new Facebook_Id
 * and deleted, each step confirmed by a select on that row.
 */
using System.Collections.Generic;
using Xunit;

// Needs the databases of db/ (bash db/setup.sh) and CAMPING_DB_USER / CAMPING_DB_PASSWORD.
public class DatabaseTests
{
    [Fact]
    public void RowsAreWrittenUpdatedAndDeletedAsTheServerIssuesThem()
    {
        const DatabaseManager.DataBase db = DatabaseManager.DataBase.GameBase;
        // A quoted SQL literal, with its inner quote doubled, for the conditions built by
        // concatenation; the Guid keeps this run's row apart from earlier ones.
        string hardware = "'test-o''neil-" + System.Guid.NewGuid() + "'";
        Assert.Empty(DatabaseManager.SelectRequest(db, "Id", "Player", false, "Hardware_Id = " + hardware));

        DatabaseManager.InsertRequest(db, "Player", hardware, "''", null);
        List<string> player = DatabaseManager.SelectRequest(db, "Id, GameCenter_Id, Facebook_Id", "Player", false, "Hardware_Id = " + hardware);
        // One row's three columns come back as one flat list.
        Assert.Equal(3, player.Count);
        Assert.Equal(new[] { "", "" }, player.GetRange(1, 2));

        DatabaseManager.UpdateRequest(db, "Player", new[] { new DatabaseManager.UpdateCol("Facebook_Id", "'fb\\1'") }, "Id = " + player[0]);
        // The backslash written in the literal must read back unchanged.
        Assert.Equal(new List<string> { "fb\\1" }, DatabaseManager.SelectRequest(db, "Facebook_Id", "Player", false, "Id = " + player[0]));

        DatabaseManager.DeleteRequest(db, "Player", "Id = " + player[0]);
        Assert.Empty(DatabaseManager.SelectRequest(db, "Id", "Player", false, "Id = " + player[0]));
    }
}

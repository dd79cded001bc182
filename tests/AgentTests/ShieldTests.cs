using bridaRex.AntiRansomware.Agent.Protos;
using Xunit;
using static AgentTests.AgentStack;

namespace AgentTests;

[Collection(nameof(AgentStack))]
public class ShieldTests(AgentStack stack)
{
    private string NewFile(string name = "report.txt", string folder = null)
    {
        // Each file gets its own temporary folder, so its path is never one another test has
        // already shielded.
        folder ??= Directory.CreateTempSubdirectory("shield-").FullName;
        var path = Path.Combine(folder, name);
        // The Guid gives every file distinct content.
        File.WriteAllText(path, "quarterly figures " + Guid.NewGuid());
        return path;
    }

    private int Shield(string action, string path) => ShieldToolTests.RunShieldTool(stack, action, path);

    [Fact]
    public void ShieldFileUploadsRecordsAndMarksIt()
    {
        var path = NewFile();
        Assert.Equal(0, Shield("Shield", path));
        var row = ShieldRow(path);
        Assert.NotEmpty((string)row["Cid"]);
        Assert.True(File.Exists(Path.Combine(stack.StoredFile(row["FileGuid"]), "v1")));
        Assert.Equal("Protected", State(path));
        var states = stack.Client.Progress.Where(p => p.FilePath == path).Select(p => p.SyncState).ToList();
        Assert.Contains(SyncStateType.Syncing, states);
        Assert.Contains(SyncStateType.Synced, states);

        // Shielding it again keeps the database usable for the next item.
        Assert.Equal(0, Shield("Shield", path));
        var other = NewFile();
        Assert.Equal(0, Shield("Shield", other));
        Assert.NotNull(ShieldRow(other));
    }

    [Fact]
    public void ShieldFolderRecordsEveryItemBelowIt()
    {
        var folder = Directory.CreateTempSubdirectory("shield-").FullName;
        var sub = Directory.CreateDirectory(Path.Combine(folder, "sub")).FullName;
        var top = NewFile("a.txt", folder);
        var nested = NewFile("b.txt", sub);
        Assert.Equal(0, Shield("Shield", folder));
        // Every item below the folder gets a row: the folder itself, the subfolder and both files.
        Assert.All(new[] { folder, sub, top, nested }, path => Assert.NotNull(ShieldRow(path)));
        Assert.NotNull(ShieldRow(nested)["FileGuid"]);
        var ini = File.ReadAllLines(Path.Combine(folder, "desktop.ini"));
        Assert.Equal("[.ShellClassInfo]", ini[0]);
        Assert.Equal("State=Protected", ini[^1]);
    }

    [Fact]
    public void UnshieldAsksTheClientAndOnlyYesRemovesIt()
    {
        var path = NewFile();
        Assert.Equal(0, Shield("Shield", path));
        var stored = stack.StoredFile(ShieldRow(path)["FileGuid"]);

        stack.Client.Confirm = false;
        // A refusal exits with -1 and keeps both the row and the stored copy.
        Assert.Equal(-1, Shield("Unshield", path));
        Assert.NotNull(ShieldRow(path));
        Assert.True(Directory.Exists(stored));

        stack.Client.Confirm = true;
        Assert.Equal(0, Shield("Unshield", path));
        Assert.Null(ShieldRow(path));
        Assert.False(Directory.Exists(stored));
    }

    [Fact]
    public void UnshieldRefusedByTheServerIsNotReportedDeshielded()
    {
        var folder = Directory.CreateTempSubdirectory("shield-").FullName;
        var inFolder = NewFile("a.txt", folder);
        var single = NewFile();
        Assert.Equal(0, Shield("Shield", folder));
        Assert.Equal(0, Shield("Shield", single));
        stack.Client.Confirm = true;
        WithForgedToken(() =>
        {
            // The queues hold updates from earlier tests, so only entries after these counts
            // belong to this test.
            var seen = stack.Client.Progress.Count;
            var notified = stack.Client.Notifications.Count;
            // The exit codes are not checked here. Only the progress states, rows and notices are.
            Shield("Unshield", single);
            Shield("Unshield", folder);
            var states = stack.Client.Progress.Skip(seen).Where(p => p.FilePath == single || p.FilePath == inFolder).Select(p => p.SyncState).ToList();
            Assert.Contains(SyncStateType.SendFailed, states);
            Assert.DoesNotContain(SyncStateType.Deshielded, states);
            Assert.All(new[] { single, inFolder }, path => Assert.NotNull(ShieldRow(path)));
            // The refused unshield's notice carries no message from the server.
            Assert.Contains(stack.Client.Notifications.Skip(notified), n => n.AlertType == AlertType.Failed && n.Message == "");
        });
    }

    [Fact]
    public void ToggleShieldsAnUnknownPathAndUnshieldsAShieldedOne()
    {
        var folder = Directory.CreateTempSubdirectory("shield-").FullName;
        NewFile("a.txt", folder);
        stack.Client.Confirm = true;
        Assert.Equal(0, Shield("Toggle", folder));
        Assert.NotNull(ShieldRow(folder));
        // A second Toggle on a shielded folder unshields it, and that removes the row of the file
        // inside as well.
        Assert.Equal(0, Shield("Toggle", folder));
        Assert.Null(ShieldRow(folder));
        Assert.Null(ShieldRow(Path.Combine(folder, "a.txt")));
    }

    [Fact]
    public void TokenNeverIssuedIsRefusedAndReported()
    {
        WithForgedToken(() =>
        {
            var path = NewFile();
            // A refused shield still exits 0. It shows up instead as State Error, no row and a
            // Failed notice.
            Assert.Equal(0, Shield("Shield", path));
            Assert.Equal("Error", State(path));
            Assert.Null(ShieldRow(path));
            Assert.Contains(stack.Client.Notifications, n => n.AlertType == AlertType.Failed);
        });
    }

    /// <summary>Runs the steps with a token the backend never issued, then puts the real one back.</summary>
    private void WithForgedToken(Action steps)
    {
        var token = File.ReadAllText(stack.TokenFile);
        File.WriteAllText(stack.TokenFile, "forged");
        try
        {
            steps();
        }
        finally
        {
            // The real token is restored in finally, so a failed assert does not leave the shared
            // agent with a forged one.
            File.WriteAllText(stack.TokenFile, token);
        }
    }
}

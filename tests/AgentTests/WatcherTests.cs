/*
 * Tests the running agent's folder watcher end to end: each test shields a fresh temporary folder
 * by running the shield tool, then changes files on disk and waits until the agent's row for the
 * path, read through ShieldRow, or its stored backend copy shows the change. ShieldedFolder is the
 * setup every test shares, and WaitForVersion waits on the row's ItemVersion. The tests use the
 * AgentStack collection fixture, so they run one after another against one agent, and the restart
 * test stops and starts that agent.
 */
using System.Text.Json;
using Xunit;
using static AgentTests.AgentStack;

namespace AgentTests;

[Collection(nameof(AgentStack))]
public class WatcherTests(AgentStack stack)
{
    /// <summary>A shielded folder with one file, under a new parent unless one is given.</summary>
    private string ShieldedFolder(out string file, string name = "ledger.txt", string parent = null)
    {
        // With no parent, a new temporary "watch-" directory is the parent. The random folder name
        // keeps two calls with the same parent apart, as the sibling test needs.
        var folder = Directory.CreateDirectory(Path.Combine(parent ?? Directory.CreateTempSubdirectory("watch-").FullName, Path.GetRandomFileName())).FullName;
        file = Path.Combine(folder, name);
        // The name may hold a subfolder, as "books/ledger.txt" does in the rename test, so that
        // subfolder is created before the file is written.
        Directory.CreateDirectory(Path.GetDirectoryName(file)!);
        File.WriteAllText(file, "opening balance");
        // The file already exists when the folder is shielded, and the tool must exit with 0.
        Assert.Equal(0, ShieldToolTests.RunShieldTool(stack, "Shield", folder));
        return folder;
    }

    /// <summary>
    /// A missing row gives null and so keeps the wait going. For example, the first upload gives
    /// version 1, and one append should raise it to 2.
    /// </summary>
    private static void WaitForVersion(string path, long version) => WaitUntil(() => ShieldRow(path)?["ItemVersion"] is long v && v == version);

    [Fact]
    public void ChangedFileIsUploadedAgainUnderItsGuid()
    {
        ShieldedFolder(out var file);
        // The backend location is taken from the row's guid before any change, so later versions
        // are looked for under the same guid.
        var stored = stack.StoredFile(ShieldRow(file)["FileGuid"]);
        File.AppendAllText(file, ", first entry");
        WaitForVersion(file, 2);
        WaitUntil(() => File.Exists(Path.Combine(stored, "v2")));
        File.AppendAllText(file, ", second entry");
        WaitForVersion(file, 3);
        // The row's UpdateDate must differ from the text form of the minimum date, which shows it
        // was set by an update.
        Assert.NotEqual(DateTime.MinValue.ToString("yyyy-MM-dd HH:mm:ss"), ShieldRow(file)["UpdateDate"]);
    }

    [Fact]
    public void ChangeInSecondOfTwoSiblingFoldersIsUploaded()
    {
        var parent = Directory.CreateTempSubdirectory("watch-").FullName;
        ShieldedFolder(out _, parent: parent);
        // The change is made in the second folder shielded under the shared parent.
        ShieldedFolder(out var file, parent: parent);
        File.AppendAllText(file, ", sibling entry");
        WaitForVersion(file, 2);
    }

    [Fact]
    public void NewFileInShieldedFolderIsTrackedAndUploaded()
    {
        var folder = ShieldedFolder(out _);
        var created = Path.Combine(folder, "new.txt");
        File.WriteAllText(created, "fresh");
        // A string FileGuid shows the row exists and has a guid, which happens only after upload.
        WaitUntil(() => ShieldRow(created)?["FileGuid"] is string);
        var row = ShieldRow(created);
        // 0 means the file was found by the watcher, not named to the shield tool.
        Assert.Equal(0L, row["ExplicitlyTracked"]);
        Assert.Equal(ShieldRow(folder)["Id"], row["DirectoryId"]);
        Assert.True(File.Exists(Path.Combine(stack.StoredFile(row["FileGuid"]), "v1")));
    }

    [Fact]
    public void RenamedFileUpdatesRowAndBackendMetadata()
    {
        // The file sits in a subfolder, so the rename happens below the shielded root.
        var folder = ShieldedFolder(out var file, Path.Combine("books", "ledger.txt"));
        var guid = ShieldRow(file)["FileGuid"];
        var renamed = Path.Combine(folder, "books", "ledger-2026.txt");
        File.Move(file, renamed);
        WaitUntil(() => ShieldRow(renamed) != null);
        Assert.Null(ShieldRow(file));
        Assert.Equal("ledger-2026.txt", ShieldRow(renamed)["FileName"]);
        using var meta = JsonDocument.Parse(File.ReadAllText(Path.Combine(stack.StoredFile(guid), "meta.json")));
        Assert.Equal("ledger-2026.txt", meta.RootElement.GetProperty("fileName").GetString());
        // The rename must also reach the client as a notification naming the new file.
        Assert.Contains(stack.Client.Notifications, n => n.Message == "File updated. New file name: ledger-2026.txt");
    }

    [Fact]
    public void DeletedFileLosesItsRow()
    {
        ShieldedFolder(out var file);
        File.Delete(file);
        WaitUntil(() => ShieldRow(file) == null);
    }

    [Fact]
    public void WatchersComeBackFromTheRowsAfterRestart()
    {
        ShieldedFolder(out var file);
        stack.StopAgent();
        stack.StartAgent();
        File.AppendAllText(file, ", after restart");
        WaitForVersion(file, 2);
    }

    [Fact]
    public void FileMatchingTheYaraRuleIsLoggedAndOthersAreNot()
    {
        var folder = ShieldedFolder(out _);
        var plain = Path.Combine(folder, "plain.txt");
        var note = Path.Combine(folder, "README-RESTORE.txt");
        // The watcher pauses while it uploads, so the files are written one after the other.
        File.WriteAllText(note, "Your files have been encrypted. Send bitcoin to restore them.");
        WaitUntil(() => stack.AgentOutput.Contains($"Suspicious file found ! File: {note}"));
        File.WriteAllText(plain, "minutes of the meeting");
        WaitUntil(() => ShieldRow(plain)?["FileGuid"] is string);
        Assert.DoesNotContain($"Suspicious file found ! File: {plain}", stack.AgentOutput);
    }
}

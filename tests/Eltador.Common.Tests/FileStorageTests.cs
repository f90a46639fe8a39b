/*
 * Tests exercise file-backed helpers inside the temporary directory that TempDirTest provides:
 * promo code storage, the deletion queue, zip extraction and log file collection. Each test builds
 * fresh objects over Fs and TestDirectories pointed at Dir, so data passes between instances only
 * through files on disk.
 */
using System.IO.Compression;
using Eltador.Feedback;
using Eltador.FileSystem;
using Eltador.IO;
using Eltador.Logging.Collection;
using Eltador.PromoCodes;
using Xunit;

namespace Eltador.Common.Tests;

public sealed class FileStorageTests : TempDirTest
{
    /// <summary>
    /// Serves both as the log subfolder name and as the log file name prefix.
    /// </summary>
    private const string App = "Eltador.CustomAssetEditor";

    [Fact]
    public void StoredPromoCodesLoadInNewInstance()
    {
        var storage = new PromoCodeStorage(Fs, new TestDirectories(Dir));
        var changed = 0;
        storage.PromoCodesChanged += (_, _) => changed++;
        // A single store raises PromoCodesChanged exactly once.
        storage.StorePromoCodes(new PromoCodeData { AssetCodes = new HashSet<string> { "A1", "A2" }, MaterialCodes = new HashSet<string> { "M1" } });
        Assert.Equal(1, changed);

        // A second instance reads what the first one wrote. The asset codes are ordered because a
        // HashSet has no fixed order.
        var loaded = new PromoCodeStorage(Fs, new TestDirectories(Dir)).LoadPromoCodes()!.Value;
        Assert.Equal(["A1", "A2"], loaded.AssetCodes.Order());
        Assert.Equal(["M1"], loaded.MaterialCodes);
    }

    [Fact]
    public void MissingPromoCodeFileGivesEmptySets()
    {
        // A missing file still yields a value, with empty sets rather than null.
        var loaded = new PromoCodeStorage(Fs, new TestDirectories(Dir)).LoadPromoCodes()!.Value;
        Assert.Empty(loaded.AssetCodes);
        Assert.Empty(loaded.MaterialCodes);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void QueuedDeletionsRunOnExecuteAndDispose(bool dispose)
    {
        var file = P("f.txt");
        // dir is "d", the parent of "sub", so its removal must also take the nested folder and
        // file.
        var dir = Directory.CreateDirectory(P("d", "sub")).Parent!.FullName;
        File.WriteAllText(file, "x");
        File.WriteAllText(P("d", "sub", "g.txt"), "x");
        var queue = new DeletionQueue(Fs);
        Assert.True(queue.AddFileDeletion(file));
        Assert.True(queue.AddDirectoryDeletion(dir));
        // Queueing a path that is already queued returns false.
        Assert.False(queue.AddFileDeletion(file));
        Assert.False(queue.AddDirectoryDeletion(dir));

        // Both Dispose and ExecuteQueuedDeletions run the queued deletions.
        if (dispose) queue.Dispose(); else queue.ExecuteQueuedDeletions();
        Assert.False(File.Exists(file));
        Assert.False(Directory.Exists(dir));
    }

    [Fact]
    public void FailedDeletionStaysQueuedAndIsRetried()
    {
        // Deleting a directory as a file fails, also for root.
        var path = Directory.CreateDirectory(P("busy")).FullName;
        var queue = new DeletionQueue(Fs);
        // Deleting a directory as a file fails, so the path stays in the queue and re-adding it
        // returns false.
        queue.AddFileDeletion(path);
        queue.ExecuteQueuedDeletions();
        Assert.True(Directory.Exists(path));
        Assert.False(queue.AddFileDeletion(path));

        Directory.Delete(path);
        File.WriteAllText(path, "x");
        // Once a plain file sits at the path, the retry deletes it and drops the entry, so it can
        // be added again.
        queue.ExecuteQueuedDeletions();
        Assert.False(File.Exists(path));
        Assert.True(queue.AddFileDeletion(path));
    }

    [Fact]
    public void ZipIsExtractedOverExistingFiles()
    {
        // leaveOpen keeps the memory stream usable after the archive is disposed. Its position is
        // rewound before extraction.
        var zip = new MemoryStream();
        using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
            foreach (var (name, text) in new[] { ("a.txt", "new"), ("sub/b.txt", "b") })
                using (var writer = new StreamWriter(archive.CreateEntry(name).Open()))
                    writer.Write(text);
        zip.Position = 0;
        // The longer existing content must be fully replaced, and the missing sub folder is
        // created.
        File.WriteAllText(P("a.txt"), "old content");

        new ZipArchiveExtractor().ExtractAll(zip, Dir);
        Assert.Equal("new", File.ReadAllText(P("a.txt")));
        Assert.Equal("b", File.ReadAllText(P("sub", "b.txt")));
    }

    private string LogFile(string logs, string name, string text = "log")
    {
        var path = Path.Combine(Directory.CreateDirectory(P(logs, App)).FullName, name);
        File.WriteAllText(path, text);
        return path;
    }

    /// <summary>
    /// Each name becomes a logs directory under Dir and is passed to TestDirectories in the given
    /// order.
    /// </summary>
    private List<LogFileData> CollectLogs(params string[] logs) =>
        new CustomAssetEditorLogFileCollector(Fs, new TestDirectories(Dir, logs.Select(l => P(l)).ToArray())).GetAvailableLogFiles().ToList();

    [Fact]
    public void LogFilesAreListedFromEveryLogsDirectory()
    {
        var first = LogFile("logs1", App + "_1.log");
        var second = LogFile("logs2", App + "_2.log", "");

        // The absent "missing" directory is skipped. Files come back in directory order, and an
        // empty file is still listed.
        var logs = CollectLogs("logs1", "missing", "logs2");
        Assert.Equal([first, second], logs.Select(l => l.File.FullName));
        Assert.All(logs, l => Assert.Equal((App, "Log File", LogFileCategory.General), (l.Application, l.Description, l.Category)));
    }

    [Fact]
    public void OnlyApplicationLogFilesAreListedIgnoringCase()
    {
        // Listed names start with the app name plus an underscore and end in .log, both matched
        // without regard to case.
        string[] listed = [LogFile("logs", App + "_a.log"), LogFile("logs", App.ToUpperInvariant() + "_b.LOG")];
        // These miss the pattern by having no underscore, the wrong extension, another prefix or
        // an extra leading character.
        foreach (var other in new[] { App + ".log", App + "_c.txt", "Other_d.log", "x" + App + "_e.log" })
            LogFile("logs", other);

        Assert.Equal(listed.Order(), CollectLogs("logs").Select(l => l.File.FullName).Order());
    }
}

/*
 * Runs the CRaltaRio print entry points against the folder-based spool stub, giving each test its
 * own temporary spool directory. The constructor creates a Lab queue under both the local and hq
 * servers and points RALTARIO_SPOOL at that directory, so the stub's print servers resolve inside
 * it. Tests check each call's return code, then read back what reached a queue with Jobs. XPS
 * inputs are built with Zip.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Threading;
using RaltaRio;
using Xunit;

public class Tests
{
    private readonly string vSpool = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

    public Tests()
    {
        Directory.CreateDirectory(Path.Combine(vSpool, "local", "Lab"));
        Directory.CreateDirectory(Path.Combine(vSpool, "hq", "Lab"));
        Environment.SetEnvironmentVariable("RALTARIO_SPOOL", vSpool);
    }

    /// <summary>
    /// Joins the contents of the job files in the server's Lab queue with commas, so one job gives
    /// its own text and an empty queue gives an empty string.
    /// </summary>
    private string Jobs(string server)
    {
        return string.Join(",", Array.ConvertAll(Directory.GetFiles(Path.Combine(vSpool, server, "Lab")), File.ReadAllText));
    }

    // A zip holding one part: an XPS document when the part is a .fdseq.
    private string Zip(string part)
    {
        var path = Path.Combine(vSpool, part + ".xps");
        using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
            zip.CreateEntry(part);
        return path;
    }

    [Fact]
    public void PrintFileCopiesBytes()
    {
        var file = Path.Combine(vSpool, "note.txt");
        File.WriteAllText(file, "hello");
        Assert.Equal(0, CRaltaRio.PrintFile(file, "Lab", null));
        Assert.Equal(0, CRaltaRio.PrintFile(file, "Lab", @"\\hq"));
        Assert.Equal("hello", Jobs("local"));
        Assert.Equal("hello", Jobs("hq"));
        // The expected codes are 1 for a server folder that does not exist, 2 for a queue that
        // does not exist and 3 for a missing file.
        Assert.Equal(1, CRaltaRio.PrintFile(file, "Lab", @"\\nowhere"));
        Assert.Equal(2, CRaltaRio.PrintFile(file, "Nope", null));
        Assert.Equal(3, CRaltaRio.PrintFile("none.txt", "Lab", null));
    }

    [Fact]
    public void PrintFile0WritesXps()
    {
        // This zip has no .fdseq entry, so the stub's GetFixedDocumentSequence rejects it; the
        // call is expected to return 3 and queue nothing on hq.
        Assert.Equal(3, CRaltaRio.PrintFile0(Zip("Doc.fdoc"), "Lab", @"\\hq"));
        Assert.Equal("", Jobs("hq"));
        var xps = Zip("Seq.fdseq");
        Assert.Equal(0, CRaltaRio.PrintFile0(xps, "Lab", @"\\hq"));
        Assert.Equal(File.ReadAllText(xps), Jobs("hq"));
    }

    [Fact]
    public void PrintFile3IgnoresServer()
    {
        var xps = Zip("Seq.fdseq");
        // A server that does not exist is passed here, yet the job is expected in the local queue.
        Assert.Equal(0, CRaltaRio.PrintFile3(xps, "Lab", @"\\nowhere"));
        Assert.Equal(File.ReadAllText(xps), Jobs("local"));
    }

    [Fact]
    public void PrintFileAsyncAddsJob()
    {
        var xps = Zip("Seq.fdseq");
        var two = Zip("Two.fdseq");
        // Two calls in quick succession: each thread prints its own file on its own server.
        Assert.Equal(0, CRaltaRio.PrintFileAsync(xps, "Lab", @"\\hq") + CRaltaRio.PrintFileAsync(two, "Lab", null));
        // Polls at most 100 times with a 100 ms sleep, about ten seconds in all, until both
        // background jobs have appeared.
        for (int i = 0; i < 100 && (Jobs("hq") != File.ReadAllText(xps) || Jobs("local") != File.ReadAllText(two)); i++)
            Thread.Sleep(100);
        Assert.Equal(File.ReadAllText(xps), Jobs("hq"));
        Assert.Equal(File.ReadAllText(two), Jobs("local"));
    }
}

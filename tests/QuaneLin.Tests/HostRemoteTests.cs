/*
 * Tests the screen grabber, the file receiver and the secure-attention request against the real
 * process environment. The grabber tests set RCNATIVE_SCREENS to colon-separated PPM paths that
 * the native capture library reads as displays. They rewrite those images between grabs and check
 * which 128-pixel tiles come back. The receiver tests point HOME at a temporary folder. Parallel
 * runs are off because these tests share those environment variables.
 */
using System.Runtime.InteropServices;
using QuaneLin.Host.Mac.Remote;
using QuaneLin.Shared;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QuaneLin.Tests;

/// <summary>MacScreenGrabber through RcNative and the capture stand-in built from stubs/.</summary>
public class MacScreenGrabberTests
{
    private readonly string _dir = Directory.CreateTempSubdirectory().FullName;

    // .NET keeps its own copy of the environment on Linux; the stand-in reads the native one.
    [DllImport("libc")]
    private static extern int setenv(string name, string value, int overwrite);

    /// <summary>
    /// Writes a binary PPM of w×h gray pixels, and the optional red pixel sets the first byte of
    /// its RGB triple, e.g. (200, 150) in a 300-wide image is byte (150·300+200)·3 = 135600.
    /// </summary>
    private string Screen(string name, int w, int h, (int X, int Y)? redPixel = null)
    {
        var pixels = new byte[w * h * 3];
        Array.Fill(pixels, (byte)90);
        if (redPixel is { } p) { pixels[(p.Y * w + p.X) * 3] = 255; }
        var path = Path.Combine(_dir, name);
        File.WriteAllBytes(path, [.. System.Text.Encoding.ASCII.GetBytes($"P6\n{w} {h}\n255\n"), .. pixels]);
        return path;
    }

    [Fact]
    public void GrabYieldsChangedTilesOnly()
    {
        var path = Screen("a.ppm", 300, 200);
        setenv("RCNATIVE_SCREENS", path, 1);
        using var grabber = new MacScreenGrabber();

        var first = grabber.Grab(-1, 70);
        // 300×200 splits into 3×2 tiles of 128 pixels: the last column is 300−256 = 44 wide, the
        // last row 200−128 = 72 high, and a first grab returns every tile.
        Assert.Equal(6, first.Count);
        Assert.All(first, t => Assert.Equal((t.TileX == 2 ? 44 : 128, t.TileY == 1 ? 72 : 128), (t.Width, t.Height)));
        Assert.All(first, t => Assert.Equal(new byte[] { 0xFF, 0xD8 }, t.Jpeg[..2]));
        Assert.Empty(grabber.Grab(-1, 70));

        Screen("a.ppm", 300, 200, redPixel: (200, 150));
        // Pixel (200, 150) lies in column 200/128 = 1 and row 150/128 = 1, so only the tile
        // starting at (128, 128) is sent again.
        var changed = Assert.Single(grabber.Grab(-1, 70));
        Assert.Equal((1, 1, 128, 128), (changed.TileX, changed.TileY, changed.X, changed.Y));

        grabber.Invalidate();
        Assert.Equal(6, grabber.Grab(-1, 70).Count);

        Screen("a.ppm", 130, 129);
        // The grab that meets the new 130×129 size returns nothing, and the next returns the new
        // 2×2 grid row by row, with a 2-pixel column and a 1-pixel row at the edges.
        Assert.Empty(grabber.Grab(-1, 70));
        Assert.Equal([(128, 128), (2, 128), (128, 1), (2, 1)], grabber.Grab(-1, 70).Select(t => (t.Width, t.Height)));
    }

    [Fact]
    public void EnsureDisplayFailsWithoutDisplaysAndFallsBackToDisplayZero()
    {
        setenv("RCNATIVE_SCREENS", "", 1);
        using var grabber = new MacScreenGrabber();
        Assert.False(grabber.EnsureDisplay(-1));
        Assert.Empty(grabber.Grab(-1, 70));

        setenv("RCNATIVE_SCREENS", Screen("a.ppm", 300, 200) + ":" + Screen("b.ppm", 160, 100), 1);
        Assert.True(grabber.EnsureDisplay(1));
        Assert.Equal((160, 2), (grabber.Geometry.PixelWidth, grabber.Geometry.MonitorCount));
        // An index past the last display falls back to display 0, the 300-wide image.
        Assert.True(grabber.EnsureDisplay(5));
        Assert.Equal(300, grabber.Geometry.PixelWidth);
    }
}

/// <summary>FileReceiver with HOME pointed at a temporary folder that has a Desktop.</summary>
public class FileReceiverTests
{
    private readonly string _folder;

    public FileReceiverTests()
    {
        var home = Directory.CreateTempSubdirectory().FullName;
        Directory.CreateDirectory(Path.Combine(home, "Desktop"));
        // HOME is set for each instance, so the receiver's target folder resolves to
        // Desktop/QuaneLin inside this fresh folder.
        Environment.SetEnvironmentVariable("HOME", home);
        _folder = Path.Combine(home, "Desktop", "QuaneLin");
    }

    private static RemoteFileAck Send(FileReceiver receiver, string name, params byte[][] chunks)
    {
        Assert.Null(receiver.Begin(new RemoteFileBegin { Name = name, Size = chunks.Sum(c => c.Length) }));
        foreach (var chunk in chunks) { Assert.Null(receiver.Chunk(chunk)); }
        return receiver.End();
    }

    [Fact]
    public void ChunkedFilesLandWholeInTheDesktopFolderUnderFreeNames()
    {
        using var receiver = new FileReceiver();
        Assert.Equal(_folder, receiver.TargetFolder);

        var first = Send(receiver, "report.txt", [1, 2, 3], [4, 5]);
        Assert.True(first.Ok);
        Assert.Equal(Path.Combine(_folder, "report.txt"), first.Path);
        Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, File.ReadAllBytes(first.Path!));

        // A taken name gets a numbered suffix before the extension, directory parts are dropped so
        // ../../evil.txt lands in the target folder as evil.txt, and no .rcpart file remains
        // afterwards.
        Assert.Equal(Path.Combine(_folder, "report (2).txt"), Send(receiver, "report.txt", [6]).Path);
        Assert.Equal(Path.Combine(_folder, "evil.txt"), Send(receiver, "../../evil.txt", [7]).Path);
        Assert.Empty(Directory.GetFiles(_folder, "*.rcpart"));
    }

    [Fact]
    public void OversizeAndOutOfOrderTransfersAreRefused()
    {
        using var receiver = new FileReceiver();
        // (4L << 30) + 1 is 4 GiB plus one byte, 4294967297; once Begin is refused, Chunk and End
        // fail too and the target folder holds nothing.
        Assert.NotNull(receiver.Begin(new RemoteFileBegin { Name = "big.iso", Size = (4L << 30) + 1 }));
        Assert.NotNull(receiver.Chunk([1]));
        Assert.False(receiver.End().Ok);
        Assert.False(Directory.Exists(_folder) && Directory.EnumerateFileSystemEntries(_folder).Any());
    }
}

public class SecureAttentionTests
{
    [Fact]
    public void SecureAttentionRefusesWithItsText()
    {
        Assert.False(SecureAttention.TrySend(out var error));
        Assert.Contains("Strg+Alt+Entf", error);
    }
}

/*
 * Runs one action picked by the first argument and returns the exit code: 2 for an unknown verb or
 * a wrong argument count, 1 for a failed capture, transfer or request, else 0. The screen path
 * opens a display, prints its geometry as one JSON line, then grabs a set number of frames at the
 * settings' rate and writes the changed tiles to disk. The file path streams a local file into
 * FileReceiver in fixed chunks and prints its acknowledgement as JSON.
 */
using System.Text.Encodings.Web;
using System.Text.Json;
using QuaneLin.Shared;

namespace QuaneLin.Host.Mac.Remote;

/// <summary>
/// Startet das Fernsteuerungsmodul: <c>screen</c> erfasst den Bildschirm als JPEG-Kacheln,
/// <c>file</c> übergibt eine Datei wie ein Sender an <see cref="FileReceiver"/>, <c>sas</c>
/// beantwortet eine Strg+Alt+Entf-Anfrage.
/// </summary>
internal static class Program
{
    private const int ChunkSize = 64 * 1024;

    private static readonly JsonSerializerOptions Json = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    private static int Main(string[] args) => args.FirstOrDefault() switch
    {
        "screen" when args.Length >= 2 => Screen(args),
        "file" when args.Length == 2 => SendFile(args[1]),
        "sas" => SecureAttentionRequest(),
        _ => Usage(),
    };

    private static int Usage()
    {
        Console.Error.WriteLine("Aufruf: screen <Zielordner> [Monitor] [Qualität] [Bilder] | file <Pfad> | sas");
        return 2;
    }

    private static int Screen(string[] args)
    {
        var settings = new RemoteViewSettings();
        // Arguments are positional, so a quality needs a monitor before it, and int.Parse throws
        // on non-numeric text rather than keeping the default.
        if (args.Length > 2) { settings = settings with { Monitor = int.Parse(args[2]) }; }
        if (args.Length > 3) { settings = settings with { Quality = int.Parse(args[3]) }; }
        var frames = args.Length > 4 ? int.Parse(args[4]) : 1;

        using var grabber = new MacScreenGrabber();
        if (!grabber.EnsureDisplay(settings.Monitor))
        {
            Console.Error.WriteLine("Der Bildschirm konnte nicht erfasst werden.");
            return 1;
        }

        var geometry = grabber.Geometry;
        Console.WriteLine(JsonSerializer.Serialize(new RemoteScreenInfo
        {
            Width = geometry.PixelWidth,
            Height = geometry.PixelHeight,
            MonitorCount = geometry.MonitorCount,
            ActiveMonitor = settings.Monitor,
        }, Json));

        System.IO.Directory.CreateDirectory(args[1]);
        // With the default MaxFps of 20 the pause is 50 ms, and a MaxFps of 0 or below is clamped
        // to 1, giving one second.
        var interval = TimeSpan.FromSeconds(1.0 / Math.Max(1, settings.MaxFps));
        for (var frame = 1; frame <= frames; frame++)
        {
            var tiles = grabber.Grab(settings.Monitor, settings.Quality);
            foreach (var tile in tiles)
            {
                // Names follow frame_column_row, so frame 3's tile at column 1, row 0 becomes
                // 3_1_0.jpg, and a frame with no changed tiles writes nothing.
                System.IO.File.WriteAllBytes(
                    System.IO.Path.Combine(args[1], $"{frame}_{tile.TileX}_{tile.TileY}.jpg"), tile.Jpeg);
            }
            Console.WriteLine($"Bild {frame}: {tiles.Count} Kachel(n) geändert");
            if (frame < frames) { Thread.Sleep(interval); }
        }
        return 0;
    }

    private static int SendFile(string path)
    {
        using var receiver = new FileReceiver();
        using var source = System.IO.File.OpenRead(path);
        var error = receiver.Begin(new RemoteFileBegin { Name = System.IO.Path.GetFileName(path), Size = source.Length });
        var chunk = new byte[ChunkSize];
        int read;
        // The loop stops at the first error or at end of stream, so an empty file whose Begin was
        // accepted sends no chunk and goes straight to End.
        while (error is null && (read = source.Read(chunk)) > 0)
        {
            error = receiver.Chunk(chunk.AsSpan(0, read));
        }
        if (error is not null)
        {
            Console.Error.WriteLine(error);
            return 1;
        }

        var ack = receiver.End();
        Console.WriteLine(JsonSerializer.Serialize(ack, Json));
        return ack.Ok ? 0 : 1;
    }

    private static int SecureAttentionRequest()
    {
        Console.WriteLine(SecureAttention.Describe());
        if (SecureAttention.TrySend(out var error)) { return 0; }
        Console.Error.WriteLine(error);
        return 1;
    }
}

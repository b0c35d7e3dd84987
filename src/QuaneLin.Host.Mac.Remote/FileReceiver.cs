/*
 * Receives a file sent in pieces. Begin opens a temporary ".rcpart" file in the target folder,
 * Chunk appends each piece while counting bytes, and End closes it and moves it to a name not yet
 * taken. Any failure calls Abort, which closes the stream and deletes the temporary file, so
 * Active becomes false again. Calls are expected in the order Begin, Chunk as often as needed,
 * then End. Errors come back as message strings or as an acknowledgement with Ok false.
 */
using QuaneLin.Shared;

namespace QuaneLin.Host.Mac.Remote;

/// <summary>
/// Annehmen einer per Datenkanal geschickten Datei. Landet im Ordner „QuaneLin“ auf dem
/// Schreibtisch des angemeldeten Benutzers (gibt es keinen, landet sie stattdessen im
/// gemeinsamen Ordner) und wird zuerst als Teildatei geschrieben – erst am Ende
/// umbenannt, damit nie nur ein halbes Dokument zu sehen ist.
/// </summary>
internal sealed class FileReceiver : IDisposable
{
    /// <summary>
    /// 4L &lt;&lt; 30 is 4,294,967,296 bytes, which the message in Begin shows as 4096 MB.
    /// </summary>
    private const long MaxBytes = 4L << 30;

    private System.IO.FileStream? _stream;
    private string? _tempPath;
    private string _name = "datei.bin";
    /// <summary>
    /// The declared size is only checked in Begin, while the written count enforces the limit
    /// during the transfer.
    /// </summary>
    private long _declared;
    private long _written;

    public string TargetFolder { get; } = ResolveTargetFolder();

    public bool Active => _stream is not null;

    /// <summary>Startet eine Annahme. Rückgabe: null wenn möglich, sonst eine Fehlermeldung.</summary>
    public string? Begin(RemoteFileBegin begin)
    {
        // Discards any transfer still open, including its temporary file, before a new one starts.
        Abort();
        _name = SafeName(begin.Name);
        _declared = begin.Size;
        _written = 0;
        if (_declared > MaxBytes)
        {
            // Shifting right by 20 gives whole megabytes, so a declared 5 GiB reads as 5120 MB.
            return $"Die Datei ist zu groß ({_declared >> 20} MB, Grenze {MaxBytes >> 20} MB).";
        }
        try
        {
            System.IO.Directory.CreateDirectory(TargetFolder);
            // For "report.pdf" the data goes to "report.pdf.rcpart", and FileMode.Create
            // overwrites a leftover file of that name.
            _tempPath = System.IO.Path.Combine(TargetFolder, _name + ".rcpart");
            _stream = new System.IO.FileStream(_tempPath, System.IO.FileMode.Create,
                System.IO.FileAccess.Write, System.IO.FileShare.None);
            return null;
        }
        catch (Exception ex)
        {
            Abort();
            return "Die Datei konnte nicht angelegt werden: " + ex.Message;
        }
    }

    /// <summary>Schreibt ein Stück. Gibt null bei Erfolg, sonst eine Fehlermeldung (und bricht ab).</summary>
    public string? Chunk(ReadOnlySpan<byte> data)
    {
        if (_stream is null) { return "Es wurde kein Dateianfang gemeldet."; }
        // The count grows before writing, so a piece that crosses the limit is never written and
        // the temporary file is removed.
        _written += data.Length;
        if (_written > MaxBytes)
        {
            Abort();
            return "Die Datei überschreitet die zulässige Größe und wurde verworfen.";
        }
        try
        {
            _stream.Write(data);
            return null;
        }
        catch (Exception ex)
        {
            Abort();
            return "Schreibfehler auf dem Ziel-Mac: " + ex.Message;
        }
    }

    /// <summary>Schließt die Annahme ab: Teildatei in Ziel umbenennen.</summary>
    public RemoteFileAck End()
    {
        if (_stream is null || _tempPath is null)
        {
            return new RemoteFileAck { Ok = false, Message = "Keine offene Übertragung." };
        }
        try
        {
            // The stream must be closed before the move, and _tempPath stays set so that Abort in
            // the catch still deletes the temporary file if the move fails.
            _stream.Flush();
            _stream.Dispose();
            _stream = null;
            var finalPath = UniquePath(System.IO.Path.Combine(TargetFolder, _name));
            System.IO.File.Move(_tempPath, finalPath);
            // Clearing the path keeps a later Abort or Dispose from touching the moved file's old
            // name.
            _tempPath = null;
            return new RemoteFileAck
            {
                Ok = true,
                Path = finalPath,
                Message = "„" + System.IO.Path.GetFileName(finalPath) + "“ wurde auf dem Ziel-Mac gespeichert.",
            };
        }
        catch (Exception ex)
        {
            Abort();
            return new RemoteFileAck { Ok = false, Message = "Abschluss fehlgeschlagen: " + ex.Message };
        }
    }

    public void Abort()
    {
        // Errors are swallowed so that cleanup always goes on to delete the temporary file.
        try { _stream?.Dispose(); } catch { }
        _stream = null;
        if (_tempPath is not null)
        {
            try { if (System.IO.File.Exists(_tempPath)) { System.IO.File.Delete(_tempPath); } } catch { }
            _tempPath = null;
        }
    }

    public void Dispose() => Abort();

    private static string ResolveTargetFolder()
    {
        var desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
        // Schreibtisch des angemeldeten Benutzers; gibt es ihn nicht, der gemeinsame Ordner.
        if (!string.IsNullOrWhiteSpace(desktop) && System.IO.Directory.Exists(desktop))
        {
            return System.IO.Path.Combine(desktop, "QuaneLin");
        }
        return "/Users/Shared/QuaneLin";
    }

    private static string SafeName(string raw)
    {
        // GetFileName drops any directory part, so "../x/a.txt" becomes "a.txt".
        var name = System.IO.Path.GetFileName(raw);
        if (string.IsNullOrWhiteSpace(name) || name is "." or "..")
        {
            return "datei.bin";
        }
        foreach (var bad in System.IO.Path.GetInvalidFileNameChars())
        {
            name = name.Replace(bad, '_');
        }
        name = name.Replace('/', '_').Replace(':', '_');
        // Keeps the last 200 characters so the extension survives shortening.
        return name.Length > 200 ? name[^200..] : name;
    }

    private static string UniquePath(string path)
    {
        if (!System.IO.File.Exists(path)) { return path; }
        var dir = System.IO.Path.GetDirectoryName(path) ?? ".";
        var baseName = System.IO.Path.GetFileNameWithoutExtension(path);
        var ext = System.IO.Path.GetExtension(path);
        // If "a.pdf" exists, this tries "a (2).pdf", then "a (3).pdf" and so on, and after 9999 it
        // falls back to a GUID suffix.
        for (var i = 2; i < 10000; i++)
        {
            var candidate = System.IO.Path.Combine(dir, $"{baseName} ({i}){ext}");
            if (!System.IO.File.Exists(candidate)) { return candidate; }
        }
        return System.IO.Path.Combine(dir, $"{baseName} ({Guid.NewGuid():N}){ext}");
    }
}

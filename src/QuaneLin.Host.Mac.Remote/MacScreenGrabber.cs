/*
 * Captures a macOS display through RcNative into one BGRA buffer, splits it into 128-pixel tiles
 * and returns only the tiles whose content hash changed, each encoded as JPEG. Grab calls
 * EnsureDisplay on every frame, which starts or restarts native capture when the resolved monitor
 * index changes and sizes the buffer, hash table and tile grid. Grab then reads the frame, hashes
 * each tile and encodes the ones that differ. The stored hashes carry state between frames: zero
 * means unknown, so Invalidate or a resize makes every tile go out again.
 */
using System.Runtime.InteropServices;
using QuaneLin.Host.Mac.Native;
using QuaneLin.Shared;
using SkiaSharp;

namespace QuaneLin.Host.Mac.Remote;

/// <summary>
/// Fängt den Desktop über <see cref="RcNative"/> und erzeugt Teil-Updates.
/// </summary>
internal sealed class MacScreenGrabber : IDisposable
{
    /// <summary>
    /// Tiles are square, but tiles on the right and bottom edges are cut to whatever pixels remain.
    /// </summary>
    private const int TileSize = 128;
    /// <summary>
    /// These are the 64-bit FNV offset basis and prime, used by HashTile.
    /// </summary>
    private const ulong FnvOffset = 14695981039346656037UL;
    private const ulong FnvPrime = 1099511628211UL;

    /// <summary>
    /// -2 means no capture is running; ResolveIndex never returns a negative index, so this value
    /// never counts as a match.
    /// </summary>
    private int _displayIndex = -2;
    private int _pixelW;
    private int _pixelH;
    private int _cols;
    private int _rows;
    /// <summary>
    /// Holds one hash per tile, in row-major order; 0 marks a tile as unknown because HashTile
    /// never returns 0.
    /// </summary>
    private ulong[] _hashes = [];
    private byte[] _buffer = [];
    /// <summary>
    /// Caches reusable bitmaps keyed by tile width and height.
    /// </summary>
    private readonly Dictionary<long, SKBitmap> _tileBitmaps = new();
    private DisplayGeometry _geometry;

    public DisplayGeometry Geometry => _geometry;

    /// <summary>Erzwingt beim nächsten Frame die Voll-Übertragung (Monitorwechsel).</summary>
    public void Invalidate()
    {
        if (_hashes is not null)
        {
            // Zeroed entries can never equal a computed hash, so the next Grab sends every tile.
            Array.Clear(_hashes);
        }
    }

    /// <summary>Stellt sicher, dass die Erfassung für den Bildschirm läuft. Gibt <c>true</c> bei Erfolg.</summary>
    public bool EnsureDisplay(int monitor)
    {
        var index = ResolveIndex(monitor);
        // On the same display only the geometry is refreshed, which keeps the capture session and
        // the stored hashes.
        if (index == _displayIndex && _hashes is not null)
        {
            RefreshGeometry(index);
            return true;
        }

        // Stops any running capture before the native start call.
        RcNative.rc_capture_stop();
        var rc = RcNative.rc_capture_start(index, showsCursor: 1, out var w, out var h);
        if (rc != 0 || w <= 0 || h <= 0)
        {
            // Resetting the index makes the next call try to start capture again.
            _displayIndex = -2;
            return false;
        }

        _displayIndex = index;
        Resize(w, h);
        RefreshGeometry(index);
        return true;
    }

    private static int ResolveIndex(int monitor)
    {
        var count = RcNative.rc_screen_count();
        if (count <= 0)
        {
            return 0;
        }

        // An index out of range falls back to the first screen.
        return monitor >= 0 && monitor < count ? monitor : 0;
    }

    private void RefreshGeometry(int index)
    {
        var count = RcNative.rc_screen_count();
        if (RcNative.rc_screen_geometry(index, out var ox, out var oy, out _, out _,
                 out var pw, out var ph, out var scale) == 0)
        {
            _geometry = new DisplayGeometry(pw, ph, ox, oy, scale, Math.Max(1, count));
            return;
        }

        // If the geometry query fails, the captured pixel size is used with origin 0,0 and scale
        // 1.
        _geometry = new DisplayGeometry(_pixelW, _pixelH, 0, 0, 1.0, Math.Max(1, count));
    }

    private void Resize(int w, int h)
    {
        _pixelW = w;
        _pixelH = h;
        // Ceiling division: a 2880-pixel width gives 23 columns, and the last column is 64 pixels
        // wide.
        _cols = (w + TileSize - 1) / TileSize;
        _rows = (h + TileSize - 1) / TileSize;
        _hashes = new ulong[_cols * _rows];
        // Each pixel takes 4 bytes.
        _buffer = new byte[w * h * 4];
        // Cached bitmaps sized for the old grid no longer fit and are freed.
        ClearTileBitmaps();
    }

    private void ClearTileBitmaps()
    {
        foreach (var bitmap in _tileBitmaps.Values)
        {
            bitmap.Dispose();
        }

        _tileBitmaps.Clear();
    }

    /// <summary>Liefert die geänderten Kacheln; leere Liste bedeutet „nichts Neues“.</summary>
    public List<ChangedTile> Grab(int monitor, int quality)
    {
        if (!EnsureDisplay(monitor) || _buffer is null || _hashes is null)
        {
            return [];
        }

        int rc;
        int frameW;
        int frameH;
        unsafe
        {
            fixed (byte* ptr = _buffer)
            {
                rc = RcNative.rc_capture_frame(ptr, _buffer.Length, out frameW, out frameH);
            }
        }

        // -1 means the resolution changed; the new arrays hold zero hashes, so the following frame
        // sends every tile.
        if (rc == -1)
        {
            // Auflösung hat sich geändert (z. B. Retina-Wechsel) – neu einrichten.
            if (frameW > 0 && frameH > 0)
            {
                Resize(frameW, frameH);
                RefreshGeometry(_displayIndex);
            }

            return [];
        }

        // Any other non-1 code, or a frame that does not match the buffer size, yields no update.
        if (rc != 1 || frameW != _pixelW || frameH != _pixelH)
        {
            return [];
        }

        var q = Math.Clamp(quality, 30, 90);
        var stride = _pixelW * 4;
        var changed = new List<ChangedTile>();

        unsafe
        {
            fixed (byte* basePtr = _buffer)
            {
                for (var ty = 0; ty < _rows; ty++)
                {
                    var y = ty * TileSize;
                    var h = Math.Min(TileSize, _pixelH - y);
                    for (var tx = 0; tx < _cols; tx++)
                    {
                        var x = tx * TileSize;
                        var w = Math.Min(TileSize, _pixelW - x);

                        var hash = HashTile(basePtr, stride, x, y, w, h);
                        var index = ty * _cols + tx;
                        if (_hashes[index] == hash)
                        {
                            continue;
                        }

                        // The hash is stored before encoding, so a tile that fails to encode is
                        // not sent again until its pixels change.
                        _hashes[index] = hash;
                        var data = EncodeTile(basePtr, stride, x, y, w, h, q);
                        if (data is not null)
                        {
                            changed.Add(new ChangedTile(tx, ty, x, y, w, h, data));
                        }
                    }
                }
            }
        }

        return changed;
    }

    private static unsafe ulong HashTile(byte* basePtr, int stride, int x, int y, int w, int h)
    {
        var hash = FnvOffset;
        for (var j = 0; j < h; j++)
        {
            // Reads each pixel as one 32-bit value, starting at column x of row y + j.
            var row = (uint*)(basePtr + (y + j) * stride + x * 4);
            for (var i = 0; i < w; i++)
            {
                hash ^= row[i];
                hash *= FnvPrime;
            }
        }

        // 0 is reserved for "unknown", so a real hash of 0 is mapped to 1.
        return hash == 0 ? 1UL : hash;
    }

    private unsafe byte[]? EncodeTile(byte* basePtr, int stride, int x, int y, int w, int h, int quality)
    {
        // Width goes in the upper 32 bits and height in the lower; at most four sizes occur: full,
        // right edge, bottom edge and corner.
        var key = ((long)w << 32) | (uint)h;
        if (!_tileBitmaps.TryGetValue(key, out var bitmap))
        {
            bitmap = new SKBitmap(new SKImageInfo(w, h, SKColorType.Bgra8888, SKAlphaType.Opaque));
            _tileBitmaps[key] = bitmap;
        }

        var dst = (byte*)bitmap.GetPixels();
        var dstStride = bitmap.RowBytes;
        for (var row = 0; row < h; row++)
        {
            var src = basePtr + (y + row) * stride + x * 4;
            // Copies only w * 4 bytes per row, because the bitmap's row stride may be larger.
            Buffer.MemoryCopy(src, dst + row * dstStride, dstStride, w * 4);
        }

        using var image = SKImage.FromBitmap(bitmap);
        using var encoded = image.Encode(SKEncodedImageFormat.Jpeg, quality);
        // Returns null when encoding produces no data, and Grab then skips the tile.
        return encoded?.ToArray();
    }

    public void Dispose()
    {
        // Stops native capture and frees the cached bitmaps.
        RcNative.rc_capture_stop();
        ClearTileBitmaps();
    }
}

using System.Runtime.InteropServices;

namespace QuaneLin.Host.Mac.Native;

/// <summary>
/// P/Invoke binding to the host's native capture library. Off macOS the build compiles the
/// stand-in from stubs/rcnative.c under the same name.
/// </summary>
internal static unsafe class RcNative
{
    private const string Library = "rcnative";

    /// <summary>Number of displays.</summary>
    [DllImport(Library)]
    public static extern int rc_screen_count();

    /// <summary>Origin, size in points and pixels, and scale of a display; 0 on success.</summary>
    [DllImport(Library)]
    public static extern int rc_screen_geometry(int index, out int originX, out int originY,
        out int pointWidth, out int pointHeight, out int pixelWidth, out int pixelHeight, out double scale);

    /// <summary>Starts capturing a display and answers its pixel size; 0 on success.</summary>
    [DllImport(Library)]
    public static extern int rc_capture_start(int index, int showsCursor, out int width, out int height);

    /// <summary>
    /// Copies the current frame as BGRA: 1 for a new frame of width x height pixels, -1 when the
    /// display's size changed (width/height then carry the new size).
    /// </summary>
    [DllImport(Library)]
    public static extern int rc_capture_frame(byte* buffer, int length, out int width, out int height);

    [DllImport(Library)]
    public static extern void rc_capture_stop();
}

namespace QuaneLin.Host.Mac.Remote;

/// <summary>Pixel size, origin and scale of the captured display, and how many displays exist.</summary>
internal readonly record struct DisplayGeometry(int PixelWidth, int PixelHeight, int OriginX, int OriginY,
    double Scale, int MonitorCount);

/// <summary>A changed tile: its column/row, its pixel rectangle and its JPEG data.</summary>
internal sealed record ChangedTile(int TileX, int TileY, int X, int Y, int Width, int Height, byte[] Jpeg);

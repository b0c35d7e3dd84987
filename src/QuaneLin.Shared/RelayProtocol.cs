namespace QuaneLin.Shared;

/// <summary>Wake-up request for a locally running agent. It contains only session material.</summary>
public sealed record RelayWake
{
    public required Guid SessionId { get; init; }
    /// <summary>
    /// Required members make System.Text.Json reject a wake message that lacks the session id or
    /// secret.
    /// </summary>
    public required string SessionSecret { get; init; }
    public string? Password { get; init; }
    public string? OperatorName { get; init; }
    public bool RequireConsent { get; init; }
    public string? Purpose { get; init; }
    public bool AttachOnly { get; init; }
}

/// <summary>Small relay-to-host control message. Secrets stay in RelayWake.</summary>
public sealed record RelayHostMessage
{
    public required string Type { get; init; }
    /// <summary>
    /// Optional, so an omitted id arrives as Guid.Empty.
    /// </summary>
    public Guid SessionId { get; init; }
    public string? Reason { get; init; }
}

/// <summary>Header sent before the first frame in a remote-view stream.</summary>
public sealed record RemoteScreenInfo
{
    public required int Width { get; init; }
    public required int Height { get; init; }
    public int MonitorCount { get; init; }
    public int ActiveMonitor { get; init; } = -1;
    public string? DesktopName { get; init; }
}

/// <summary>Mouse input in the agent's physical desktop coordinate space.</summary>
public sealed record RemoteMouseInput
{
    public required int X { get; init; }
    public required int Y { get; init; }
    public int Button { get; init; }
    /// <summary>
    /// Not required, so an omitted Down reads as false, the same as an explicit button release.
    /// </summary>
    public bool Down { get; init; }
    public int Wheel { get; init; }
}

/// <summary>Keyboard input as a Windows scan code plus normal/extended-key marker.</summary>
public sealed record RemoteKeyInput
{
    public required int ScanCode { get; init; }
    public bool Extended { get; init; }
    /// <summary>
    /// Required, so a message without Down fails to deserialize instead of silently reading as a
    /// key release.
    /// </summary>
    public required bool Down { get; init; }
}

/// <summary>Viewer-side display/capture options. Higher quality/fps require more bandwidth.</summary>
public sealed record RemoteViewSettings
{
    public int Monitor { get; init; } = -1;
    public int Quality { get; init; } = 70;
    public int MaxFps { get; init; } = 20;
    public bool HideWallpaper { get; init; } = true;
}

public sealed record RemoteClipboard
{
    public string Text { get; init; } = "";
}

public sealed record RemotePowerControl
{
    /// <summary>
    /// An omitted Action takes the enum's zero value.
    /// </summary>
    public RemotePowerAction Action { get; init; }
}

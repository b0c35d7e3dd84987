namespace QuaneLin.Shared;

/// <summary>Host presence telemetry.</summary>
public sealed record HostStatus
{
    public required string Hostname { get; init; }
    /// <summary>"Microsoft Windows 11 Pro (Build 22631)"; null from older hosts.</summary>
    public string? OperatingSystem { get; init; }
    public required string Version { get; init; }
    /// <summary>
    /// Unlike the required fields, these default to false when omitted.
    /// </summary>
    public bool Busy { get; init; }
    public bool HasLoggedOnUser { get; init; }
}

/// <summary>
/// A presence heartbeat for a device known to the relay, so Admin can show Online/Busy.
/// </summary>
public sealed record RelayDeviceStatus
{
    /// <summary>
    /// Nothing here is required; omitted fields arrive as false or null.
    /// </summary>
    public bool Online { get; init; }
    public bool Busy { get; init; }
    public string? Version { get; init; }
    public string? Hostname { get; init; }
    public string? OperatingSystem { get; init; }
}

/// <summary>
/// A newer HOST build offered through the relay for auto-update: its size and SHA-256 digest.
/// </summary>
public sealed record RelayUpdateOffer
{
    /// <summary>
    /// Both required: an offer lacking either fails to deserialize.
    /// </summary>
    public required long Size { get; init; }
    public required string Sha256 { get; init; }
}

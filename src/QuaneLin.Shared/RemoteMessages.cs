/*
 * Immutable init-only records carrying remote-session data: two control flags, a named file with
 * its size, an acknowledgement with optional path and message, and a consent outcome.
 */
namespace QuaneLin.Shared;

public sealed record RemoteSessionControl
{
    public bool BlankScreen { get; init; }

    public bool LockInput { get; init; }
}

public sealed record RemoteFileBegin
{
    /// <summary>
    /// Being required, Name must be set in every object initializer, while Size left unset stays
    /// zero.
    /// </summary>
    public required string Name { get; init; }

    public long Size { get; init; }
}

public sealed record RemoteFileAck
{
    public bool Ok { get; init; }

    public string? Path { get; init; }

    public string? Message { get; init; }
}

public sealed record RemoteConsentState
{
    public required RemoteConsentOutcome Outcome { get; init; }
}

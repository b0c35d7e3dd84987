namespace QuaneLin.Shared;

/// <summary>Power action a viewer asks of a host. Lock is the zero value, the harmless default.</summary>
public enum RemotePowerAction
{
    Lock,
    Restart,
    Shutdown,
}

/// <summary>What the host's user answered when a <see cref="RelayWake"/> asked for consent.</summary>
public enum RemoteConsentOutcome
{
    Pending,
    Accepted,
    Denied,
    TimedOut,
}

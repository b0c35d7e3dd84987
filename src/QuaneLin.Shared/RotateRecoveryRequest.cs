namespace QuaneLin.Shared;

/// <summary>
/// Rotates the account's recovery wrapping WITHOUT knowing the old password: supplies new
/// recovery salts, the new recovery hash and the new recovery envelope.
/// Authenticated by the CURRENT credential.
/// </summary>
public sealed record RotateRecoveryRequest
{
    /// <summary>
    /// All five are required, so System.Text.Json rejects a payload missing any rather than leaving
    /// null.
    /// </summary>
    public required string CurrentAuthKey { get; init; }
    public required string RecoveryAuthSalt { get; init; }
    public required string RecoveryWrapSalt { get; init; }
    public required string RecoveryAuthHash { get; init; }
    public required string RecoveryEnvelope { get; init; }
}

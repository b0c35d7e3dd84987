namespace QuaneLin.Shared;

/// <summary>
/// Request body for POST /auth/mfa/disable.
/// </summary>
public sealed record MfaDisableRequest
{
    /// <summary>auth_key = PBKDF2(password, existing auth_salt). Proves knowledge of the password.</summary>
    public required string AuthKey { get; init; }
    /// <summary>Current TOTP code — must be valid for the session subject.</summary>
    public required string Code { get; init; }
}

/// <summary>
/// Request body for POST /auth/upgrade.
/// The client re-encrypts the identity using its current password-derived key and supplies
/// the version of the stored blob as the CAS base, so the upgrade surfaces as an ordinary
/// version+1 write.
/// </summary>
public sealed record UpgradeAccountRequest
{
    /// <summary>auth_key = PBKDF2(password, existing auth_salt). Verified against the session subject.</summary>
    public required string CurrentAuthKey { get; init; }
    /// <summary>Re-encrypted identity blob with Version = BaseVersion + 1.</summary>
    public required string Blob { get; init; }
    /// <summary>Version of the blob already stored — used as CAS base.</summary>
    public required long BaseVersion { get; init; }
    /// <summary>Password-wrapped recovery secret encrypted with the fresh enc_key.</summary>
    public required string PwEnvelope { get; init; }
    /// <summary>16-byte random salt used to derive the recovery auth_key (base64).</summary>
    public required string RecoveryAuthSalt { get; init; }
    /// <summary>16-byte random salt used to derive the recovery_key that wraps the recovery secret (base64).</summary>
    public required string RecoveryWrapSalt { get; init; }
    /// <summary>Recovery auth_key = PBKDF2(RecoverySecret, RecoveryAuthSalt) — verifier (base64).</summary>
    public required string RecoveryAuthHash { get; init; }
    /// <summary>AEAD ciphertext of the recovery secret under the recovery_key (base64).</summary>
    public required string RecoveryEnvelope { get; init; }
}

/// <summary>
/// Request body for POST /auth/change-password.
/// The client derives all new key material client-side; the server only sees the resulting
/// verifier, salts, and opaque envelope.  The recovery envelope carries over unchanged from
/// the login response and is not re-sent here.
/// </summary>
public sealed record ChangePasswordRequest
{
    /// <summary>auth_key = PBKDF2(currentPassword, existingSalt). Server verifies this matches the stored v2 verifier.</summary>
    public required string CurrentAuthKey { get; init; }
    /// <summary>New random salt for the auth key derivation (base64, 16 bytes).</summary>
    public required string NewAuthSalt { get; init; }
    /// <summary>New auth_key = PBKDF2(newPassword, newAuthSalt) — stored as the new verifier (base64).</summary>
    public required string NewAuthHash { get; init; }
    /// <summary>New random salt for the encryption key derivation (base64, 16 bytes).</summary>
    public required string NewEncSalt { get; init; }
    /// <summary>New opaque AEAD envelope wrapping the new enc_key (base64).</summary>
    public required string NewPwEnvelope { get; init; }
}

/// <summary>
/// Response body for POST /auth/change-password.
/// Contains a freshly-minted session token so the client does not need to log in again.
/// </summary>
public sealed record ChangePasswordResponse
{
    /// <summary>Signed token valid for 1 hour under the new password.</summary>
    public required string Token { get; init; }
}

/// <summary>
/// Request body for POST /auth/recover.
///
/// The returned <see cref="RecoverResponse.RecoveryEnvelope"/> is opaque ciphertext; the
/// client is responsible for decrypting it locally using the AEAD key derived from the
/// recovery secret, without the server ever seeing any secret material.
/// </summary>
public sealed record RecoverRequest
{
    /// <summary>6-digit TOTP code. Required only if the account has MFA enabled.</summary>
    public string? MfaCode { get; init; }
    /// <summary>Username to look up.</summary>
    public required string Username { get; init; }
    /// <summary>Recovery auth key = PBKDF2(RecoverySecret, RecoveryAuthSalt) — compared against the stored verifier.</summary>
    public required string RecoveryAuthKey { get; init; }
}

/// <summary>
/// Response body for POST /auth/recover.
/// Contains the session token, the identity blob, and the AEAD envelope so the client can
/// write a new password-wrapped copy of the recovery secret after a password reset.
/// </summary>
public sealed record RecoverResponse
{
    /// <summary>Signed token valid for 1 hour. Bound to the username in the request.</summary>
    public required string Token { get; init; }
    /// <summary>AEAD envelope containing the recovery secret, encrypted under the recovery_key.</summary>
    public required string RecoveryEnvelope { get; init; }
    /// <summary>
    /// Encrypted identity blob from the server. Empty by default; set on the successful
    /// recovery response so the client can perform a vaultless identity re-encryption
    /// (upgrade) alongside the password reset.
    /// </summary>
    public string Blob { get; init; } = "";
    /// <summary>Current blob version. Required for the CAS write in the vaultless upgrade step.</summary>
    public long Version { get; init; }
}

/// <summary>
/// Request body for POST /auth/reset-password.
///
/// The client performs the password change by supplying the new password material
/// together with freshly derived recovery material.
/// </summary>
public sealed record ResetPasswordRequest
{
    /// <summary>Random salt for the new auth_key derivation (base64, 16 bytes).</summary>
    public required string NewAuthSalt { get; init; }
    /// <summary>New auth_key = PBKDF2(newPassword, newAuthSalt) — stored as the new verifier (base64).</summary>
    public required string NewAuthHash { get; init; }
    /// <summary>Random salt for the new encryption key derivation (base64, 16 bytes).</summary>
    public required string NewEncSalt { get; init; }
    /// <summary>New opaque AEAD envelope wrapping the new enc_key (base64).</summary>
    public required string NewPwEnvelope { get; init; }
    /// <summary>NEW random salt used to derive the recovery auth_key (base64, 16 bytes).</summary>
    public required string NewRecoveryAuthSalt { get; init; }
    /// <summary>NEW recovery wrap salt for re-wrapping the recovery secret (base64, 16 bytes).</summary>
    public required string NewRecoveryWrapSalt { get; init; }
    /// <summary>NEW recovery auth_key = PBKDF2(recoverySecret, newRecoveryAuthSalt) — stored as the NEW verifier (base64).</summary>
    public required string NewRecoveryAuthHash { get; init; }
    /// <summary>AEAD ciphertext of the recovery secret under a NEW recovery_key derived with the new wrap salt (base64).</summary>
    public required string NewRecoveryEnvelope { get; init; }
    // The client does not send the recovery secret in this request; it only sends the
    // opaque values derived from it, so the server never sees the recovery secret or any
    // plaintext key material.
}

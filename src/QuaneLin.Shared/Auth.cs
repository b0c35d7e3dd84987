/*
 * Records that carry account salt lookups, registration, login and MFA setup data between client
 * and server. They hold values only, through init-only properties, so an instance is fixed once it
 * is built. Registration and login send derived values rather than passwords. The login response
 * returns a token, an encrypted blob and the work envelope the client needs to unwrap its key.
 */
using System.Diagnostics.CodeAnalysis;

namespace QuaneLin.Shared;

public sealed record AccountSalts
{
    /// <summary>
    /// Exists is a plain bool, so a record built without setting it reads as false.
    /// </summary>
    public bool Exists        { get; init; }
    public string? AuthSalt   { get; init; }
    public string? EncSalt    { get; init; }
    public int Schema         { get; init; }

    /// <summary>v3 歸戶恢復碼的兩把鹽（accounts.recovery_*_salt）。
    /// 已註冊但尚未掛恢復碼者皆為 null（刪除恢復碼會清空）。</summary>
    public string? RecoveryAuthSalt { get; init; }
    public string? RecoveryWrapSalt { get; init; }
}

/// <summary>註冊請求。schema=3：scrypt（cpuMem）+ 同時送恢復碼的兩把鹽與派生值，
/// 不認匿名註冊。</summary>
public sealed record RegisterRequest
{
    /// <summary>
    /// Every object initializer must set the required members, or the code does not compile. The
    /// Recovery fields below are not required, so nothing at this level enforces sending them.
    /// </summary>
    public required string Username         { get; init; }
    public required string AuthSalt         { get; init; }
    public required string AuthHash         { get; init; }
    public required string EncSalt          { get; init; }
    /// <summary>
    /// Schema is not required and is 0 when omitted.
    /// </summary>
    public int Schema                       { get; init; }
    /// <summary>scrypt 密碼工作量信封（注入伺服器端固定 pepper）。伺服器原樣存放。</summary>
    public string? PwEnvelope               { get; init; }

    public string? RecoveryAuthSalt         { get; init; }
    public string? RecoveryWrapSalt         { get; init; }
    public string? RecoveryAuthHash         { get; init; }
    /// <summary>恢復碼的工作量信封。伺服器原樣存放。</summary>
    public string? RecoveryEnvelope         { get; init; }
}

/// <summary>
/// 登入請求。密碼以派生出的 AuthKey 送出；MFA 代碼與受信任裝置憑證為選填。
/// </summary>
public sealed record LoginRequest
{
    public required string Username   { get; init; }
    public required string AuthKey    { get; init; }
    /// <summary>TOTP 的 6 位數代碼或恢復碼（MFA 啟用時必填）。</summary>
    public string? MfaCode            { get; init; }
    /// <summary>受信任裝置憑證；帶入有效憑證可略過 MFA 驗證。</summary>
    public string? DeviceToken        { get; init; }
}

/// <summary>
/// 登入回應：bearer token + 帳號資料 blob（登入者自己加密過，伺服器看不透）。
/// schema=3：scrypt，前端依 PwEnvelope（注入伺服器 pepper）派生 KEK 後解包 EncKey。
/// </summary>
public sealed record LoginResponse
{
    public required string Token          { get; init; }
    /// <summary>
    /// Blob defaults to an empty string rather than null when it is not set.
    /// </summary>
    public string                 Blob     { get; init; } = "";
    public long                   Version  { get; init; }
    public int                    Schema   { get; init; }
    public string? PwEnvelope              { get; init; }
    /// <summary>新發給的受信任裝置憑證；前端收到後應儲存供下次略過 MFA 驗證。</summary>
    public string? DeviceToken             { get; init; }
    /// <summary>伺服器端 MFA 的實際狀態；前端收到後應以它為準。</summary>
    public bool MfaEnabled                 { get; init; }
}

/// <summary>MFA 設定回應：TOTP 密鑰與 otpauth:// URI。</summary>
public sealed record MfaSetupResponse
{
    public required string Secret      { get; init; }
    public required string OtpAuthUri  { get; init; }
}

public sealed record MfaEnableRequest
{
    public required string Code { get; init; }
}

public sealed record MfaEnableResponse
{
    /// <summary>啟用時一次性顯示的恢復碼（純文字；儲存端只留雜湊；各碼單次有效）。</summary>
    public required IReadOnlyList<string> RecoveryCodes { get; init; }
}

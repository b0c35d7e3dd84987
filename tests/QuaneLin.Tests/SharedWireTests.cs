/*
 * Checks the JSON contract of shared message types under default serializer options: a payload
 * missing a required member throws JsonException, while omitted optional members take their
 * defaults.
 */
using System.Text.Json;
using QuaneLin.Shared;

namespace QuaneLin.Tests;

public class SharedWireTests
{
    [Fact]
    public void PayloadLackingRequiredMemberIsRejected()
    {
        var guid = Guid.NewGuid();
        // The same RelayWake payload passes with SessionSecret and throws without it; the $$ raw
        // string keeps single braces literal and interpolates only {{guid}}.
        Assert.NotNull(JsonSerializer.Deserialize<RelayWake>($$"""{"SessionId":"{{guid}}","SessionSecret":"s"}"""));
        Assert.Throws<JsonException>(() => JsonSerializer.Deserialize<RelayWake>($$"""{"SessionId":"{{guid}}"}"""));
        Assert.Throws<JsonException>(() => JsonSerializer.Deserialize<RemoteKeyInput>("""{"ScanCode":30}"""));
        Assert.Throws<JsonException>(() => JsonSerializer.Deserialize<PutBlobRequest>("""{"Blob":"b"}"""));
        Assert.Throws<JsonException>(() => JsonSerializer.Deserialize<LoginRequest>("""{"Username":"u"}"""));
        Assert.Throws<JsonException>(() => JsonSerializer.Deserialize<RemoteConsentState>("{}"));
        Assert.Throws<JsonException>(() => JsonSerializer.Deserialize<RelayUpdateOffer>("""{"Size":1}"""));
    }

    [Fact]
    public void OmittedOptionalMembersTakeTheirDocumentedDefaults()
    {
        var view = JsonSerializer.Deserialize<RemoteViewSettings>("{}")!;
        Assert.Equal((-1, 70, 20, true), (view.Monitor, view.Quality, view.MaxFps, view.HideWallpaper));
        Assert.Equal(-1, JsonSerializer.Deserialize<RemoteScreenInfo>("""{"Width":8,"Height":6}""")!.ActiveMonitor);
        Assert.Equal("", JsonSerializer.Deserialize<LoginResponse>("""{"Token":"t"}""")!.Blob);
        Assert.Equal(RemotePowerAction.Lock, JsonSerializer.Deserialize<RemotePowerControl>("{}")!.Action);
        // The enum arrives as a number, so 2 maps to Denied by declaration order: Pending 0,
        // Accepted 1, Denied 2.
        Assert.Equal(RemoteConsentOutcome.Denied,
            JsonSerializer.Deserialize<RemoteConsentState>("""{"Outcome":2}""")!.Outcome);
    }
}

/*
 * Request and response records for reading and replacing a versioned blob; a put names the version
 * it was based on and receives the resulting version.
 */
namespace QuaneLin.Shared;

public sealed record BlobResponse
{
    /// <summary>"" when none stored yet.</summary>
    public string Blob { get; init; } = "";
    public long Version { get; init; }
}

public sealed record PutBlobRequest
{
    public required string Blob { get; init; }
    public required long BaseVersion { get; init; }
    public int Schema { get; init; }
}

public sealed record PutBlobResponse
{
    public long Version { get; init; }
}

/*
 * Result of one license heartbeat run, created through three factories: Disabled when nothing ran,
 * Ok carrying the returned status, and Failed carrying the error text.
 */
namespace Nop.Plugin.Misc.BomInventory.Licensing;

public sealed record LicenseHeartbeatOutcome
{
    public bool Ran { get; init; }

    public bool Succeeded { get; init; }

    public string? Status { get; init; }

    public string? Error { get; init; }

    public static LicenseHeartbeatOutcome Disabled() => new() { Ran = false };

    public static LicenseHeartbeatOutcome Ok(string status) =>
        new() { Ran = true, Succeeded = true, Status = status };

    public static LicenseHeartbeatOutcome Failed(string error) =>
        new() { Ran = true, Succeeded = false, Error = error };
}

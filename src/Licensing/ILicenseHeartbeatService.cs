namespace Nop.Plugin.Misc.BomInventory.Licensing;

/// <summary>
/// Sends license heartbeats.
/// </summary>
public interface ILicenseHeartbeatService
{
    /// <summary>
    /// Sends one heartbeat immediately.
    /// </summary>
    /// <returns>A task containing the heartbeat outcome</returns>
    Task<LicenseHeartbeatOutcome> SendAsync();

    /// <summary>
    /// Sends a heartbeat only when one is due.
    /// </summary>
    /// <returns>A task that resolves when the heartbeat request, if any, has completed</returns>
    Task RunDueAsync();
}

/*
 * Settings for the plugin: on/off, whether uninstall drops data, the license key, and online
 * validation state. Timestamps are kept as strings, and every string defaults to empty rather than
 * null.
 */
using Nop.Core.Configuration;

namespace Nop.Plugin.Misc.BomInventory;

public class BomInventorySettings : ISettings
{
    public bool Enabled { get; set; }

    public bool DeleteDataOnUninstall { get; set; }

    public string LicenseKey { get; set; } = string.Empty;

    public string OnlineValidationResponse { get; set; } = string.Empty;

    public string OnlineValidationReceivedAtUtc { get; set; } = string.Empty;

    public string OnlineValidationRevokedFirstSeenAtUtc { get; set; } = string.Empty;

    public string OnlineValidationNotFoundFirstSeenAtUtc { get; set; } = string.Empty;

    public string OnlineValidationLastAttemptAtUtc { get; set; } = string.Empty;

    public string OnlineValidationLastError { get; set; } = string.Empty;
}

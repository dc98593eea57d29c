/*
 * Immutable snapshot of one host's license evaluation, built by the license service and cached per
 * host. Validity, grace and expiry flags come from the signed key, while the Online members report
 * the stored online response.
 */
namespace Nop.Plugin.Misc.BomInventory.Licensing;

public sealed class BomInventoryLicenseStatus
{
    public bool IsValid { get; init; }

    /// <summary>
    /// Derived purely from IsValid, so any invalid status, including an expired or mismatched paid
    /// key, reads as trial.
    /// </summary>
    public bool IsTrial => !IsValid;

    public bool IsExpired { get; init; }

    public bool IsInGracePeriod { get; init; }

    public bool IsDevelopmentHost { get; init; }

    public bool IsEnforcementEnabled { get; init; }

    public static BomInventoryLicenseStatus Trial(string currentHost) =>
        new() { IsValid = false, IsEnforcementEnabled = true, CurrentHost = currentHost };

    /// <summary>
    /// A fail-open status is valid but leaves IsEnforcementEnabled false.
    /// </summary>
    public static BomInventoryLicenseStatus FailOpen(string currentHost) =>
        new() { IsValid = true, IsFailOpen = true, CurrentHost = currentHost };

    public string? Edition { get; init; }

    public string? Tier { get; init; }

    public string? Type { get; init; }

    public IReadOnlyList<string> LicensedDomains { get; init; } = Array.Empty<string>();

    public int MaxDomains { get; init; }

    public DateTime? ExpiresAtUtc { get; init; }

    /// <summary>
    /// A missing expiry, a year of 2100 or later, or a date more than 50 years ahead counts as
    /// perpetual.
    /// </summary>
    public bool IsPerpetual =>
        ExpiresAtUtc == null
        || ExpiresAtUtc.Value.Year >= 2100
        || ExpiresAtUtc.Value > DateTime.UtcNow.AddYears(50);

    public string? LicensedTo { get; init; }

    public string? CurrentHost { get; init; }

    public bool HasSignedLicense { get; init; }

    public bool IsFailOpen { get; init; }

    public bool IsRevokedOnline { get; init; }

    public bool OnlineEnforced { get; init; }

    public bool IsOnlineObservation { get; init; }

    public string OnlineStatus { get; init; } = "None";

    public DateTime? OnlineReceivedAtUtc { get; init; }

    public DateTime? OnlineLastAttemptAtUtc { get; init; }

    public string? OnlineLastError { get; init; }
}

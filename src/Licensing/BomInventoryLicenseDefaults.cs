namespace Nop.Plugin.Misc.BomInventory.Licensing;

/// <summary>
/// Licensing defaults of the BOM and Inventory plugin.
/// </summary>
public static class BomInventoryLicenseDefaults
{
    /// <summary>
    /// Prefix of the license token format.
    /// </summary>
    public const string LicensePrefix = "LSIG1";

    /// <summary>
    /// Plugin-local product identity signed inside the license token.
    /// </summary>
    public const string ProductSystemName = "Misc.BomInventory";

    /// <summary>Grace window in days.</summary>
    public const int GracePeriodDays = 14;

    /// <summary>
    /// The trial maximum of active recipes.
    /// </summary>
    public const int TrialActiveRecipeQuota = 2;

    /// <summary>
    /// Process-lifetime memo of the ONLINE validation decision.
    /// </summary>
    public const string LicenseStatusCacheKey = "Nop.plugin.misc.bominventory.license.status";

    /// <summary>Outcome-bound online-validation response.</summary>
    public const string ValidationResponsePrefix = "LSVR1";

    /// <summary>Request schema of the online validation.</summary>
    public const string ValidationRequestSchema = "LSVQ1";

    /// <summary>Production validation endpoint.</summary>
    public const string LicenseServerValidateUrl = "https://luviansolutions.com/Plugins/RalveroLicenseServer/Validate";

    /// <summary>Maximum age of a signed Granted/Blocked response.</summary>
    public const int OnlineValidationWindowDays = 7;

    /// <summary>Refresh cadence of the online validation.</summary>
    public const int OnlineValidationRefreshHours = 24;

    /// <summary>Bound outage after NotFound, in days.</summary>
    public const int OnlineNotFoundPersistenceDays = 14;

    /// <summary>Timeout of the online validation operation.</summary>
    public const int OnlineValidationTimeoutSeconds = 8;

    /// <summary>Plugin-owned HTTP client for the license heartbeat.</summary>
    public const string HeartbeatHttpClientName = "bom-inventory-license-heartbeat";

    /// <summary>
    /// Fallback verification key, returned only when the build-injected key is null or empty.
    /// </summary>
    private const string TestPublicKeyBase64 = "MFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAE9RbgAvxG76wVVbiae1U8tmm5bv7qLLROLNt2lSWLnKIg1xqIA4acaYmv1Qz0vKJYYK4C+YPalwI5dFMcx8l0iw==";

    /// <summary>
    /// Whether license enforcement is on; always enabled.
    /// </summary>
    public static bool EnforcementOn
    {
        // A constant, so callers cannot switch enforcement off at runtime or through settings.
        get { return true; }
    }

    /// <summary>Public key (SPKI DER, base64) used to verify license tokens.</summary>
    public static string EmbeddedPublicKeyBase64
    {
        get
        {
            // The build-injected key always wins; a null or empty value falls back to the test
            // key, never an error.
            if (!string.IsNullOrEmpty(BuildInjectedPublicKeyBase64))
                return BuildInjectedPublicKeyBase64;
            return TestPublicKeyBase64;
        }
    }

    /// <summary>
    /// Supplies the build-injected verification key, which takes precedence over the test key.
    /// </summary>
    private static void GetBuildInjectedPublicKey(ref string value)
    {
        // Overwrites whatever the caller passed in, so the incoming value is ignored.
        value = "MFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAEYm9v/k6ouGramtJmO1migX/qe0pl52iPTLOXgjWHQOliIxa0ZAtsqXOKOTMdrGAd90LTR+JBBcWgo1esvF6G8Q==";
    }

    private static string BuildInjectedPublicKeyBase64
    {
        get
        {
            // A ref argument must be definitely assigned; starting at null lets an unassigned
            // result fall through to the test key.
            string value = null;
            // Evaluated on every access, with nothing cached between reads.
            GetBuildInjectedPublicKey(ref value);
            return value;
        }
    }
}

/*
 * Refreshes a cached online license verdict from a license server, and checks signed license keys
 * and server replies against an embedded ECDSA P-256 public key. RunDueAsync decides whether about
 * a day has passed since the last accepted reply and then calls SendAsync, which posts a request
 * with a fresh nonce and timestamp, verifies the signed reply, and writes the verdict and timing
 * fields into the plugin settings. Every failure path records the attempt time and an error string
 * instead of throwing, and keeps the last accepted reply. Both verifiers read the same three-part
 * format: prefix, base64url payload, base64url signature.
 */
using System.Globalization;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using Nop.Core.Domain.Configuration;
using Nop.Plugin.Misc.BomInventory.Services;
using Nop.Services.Configuration;
using Nop.Services.Logging;
using Nop.Services.Plugins;

namespace Nop.Plugin.Misc.BomInventory.Licensing
{
    public class LicenseHeartbeatService : ILicenseHeartbeatService
    {
        private readonly IBomInventoryLicenseService _licenseService;
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly ILogger _logger;
        private readonly IPluginService _pluginService;
        private readonly ISettingService _settingService;

        public LicenseHeartbeatService(IBomInventoryLicenseService licenseService,
            IHttpClientFactory httpClientFactory,
            ILogger logger,
            IPluginService pluginService,
            ISettingService settingService)
        {
            _licenseService = licenseService;
            _httpClientFactory = httpClientFactory;
            _logger = logger;
            _pluginService = pluginService;
            _settingService = settingService;
        }

        //a fresh 16-byte nonce, base64url-encoded
        private static string NewNonce()
        {
            return LicenseBase64Url.Encode(RandomNumberGenerator.GetBytes(16));
        }

        /// <summary>
        /// Reads the installed plugin's version for the request; a missing descriptor or any lookup
        /// failure gives "unknown", so the heartbeat still goes out.
        /// </summary>
        private async Task<string> GetPluginVersionAsync()
        {
            try
            {
                var descriptor = await _pluginService.GetPluginDescriptorBySystemNameAsync<IPlugin>(
                    "Misc.BomInventory",
                    LoadPluginsMode.InstalledOnly);
                return descriptor?.Version ?? "unknown";
            }
            catch
            {
                return "unknown";
            }
        }

        /// <summary>
        /// Records a failed attempt without touching OnlineValidationResponse, so the last verified
        /// verdict stays in effect. Both fields are written for store 0 with the cache left as is,
        /// and the single clear afterwards makes both new values visible together.
        /// </summary>
        private async Task RecordFailureAsync(BomInventorySettings settings, string attemptUtc, string error)
        {
            settings.OnlineValidationLastAttemptAtUtc = attemptUtc;
            settings.OnlineValidationLastError = error;
            //save per field, then clear the cache once
            await _settingService.SaveSettingAsync(settings,
                s => s.OnlineValidationLastAttemptAtUtc, storeId: 0, clearCache: false);
            await _settingService.SaveSettingAsync(settings,
                s => s.OnlineValidationLastError, storeId: 0, clearCache: false);
            await _settingService.ClearCacheAsync();
        }

        /// <summary>
        /// Runs one validation round trip and returns its outcome without throwing. The nonce and
        /// timestamp are kept locally so the verifier can demand that the server echoed them. Only
        /// a verified payload replaces the stored reply; the failure outcomes are "no host", "HTTP
        /// &lt;code&gt;", "unverified response" and "unavailable".
        /// </summary>
        public virtual async Task<LicenseHeartbeatOutcome> SendAsync()
        {
            //no request at all while enforcement is off
            if (!BomInventoryLicenseDefaults.EnforcementOn)
            {
                return LicenseHeartbeatOutcome.Disabled();
            }

            // Round-trip ("O") text, which RunDueAsync parses back with RoundtripKind; this one
            // value stamps every time field written in this call.
            var attemptUtc = DateTime.UtcNow.ToString("O");
            // Loaded before the try block so the catch can still record the failure.
            var settings = await _settingService.LoadSettingAsync<BomInventorySettings>();

            try
            {
                var status = await _licenseService.GetStatusAsync();
                var host = status.CurrentHost;
                // Without a host there is nothing to bind the reply to, since the verifier
                // requires the reply's domain to match it.
                if (string.IsNullOrWhiteSpace(host))
                {
                    await RecordFailureAsync(settings, attemptUtc, "no host");
                    return LicenseHeartbeatOutcome.Failed("no host");
                }

                //nonce + clientTimestamp are fresh per request, and the response must echo both back - defeats re-signed replay
                var nonce = NewNonce();
                var clientTimestamp = DateTime.UtcNow.ToString("O");
                // The license key is sent as null when blank and trimmed otherwise; the domain is
                // the current host from the license status.
                var request = new ValidationRequest
                {
                    Schema = "LSVQ1",
                    Product = "Misc.BomInventory",
                    Domain = host,
                    LicenseKey = string.IsNullOrWhiteSpace(settings.LicenseKey) ? null : settings.LicenseKey.Trim(),
                    Nonce = nonce,
                    ClientTimestamp = clientTimestamp,
                    PluginVersion = await GetPluginVersionAsync(),
                    NopVersion = "4.80.9"
                };

                var client = _httpClientFactory.CreateClient("bom-inventory-license-heartbeat");
                // The 8-second token bounds the post and the body read together, on top of the
                // client's own timeout.
                using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(8));
                using var httpResponse = await client.PostAsJsonAsync(
                    "https://license-server.example/Plugins/LicenseServer/Validate", request, cts.Token);

                // Any non-2xx status is recorded as, e.g., "HTTP 503" and leaves the stored reply
                // untouched.
                if (!httpResponse.IsSuccessStatusCode)
                {
                    var error = $"HTTP {(int)httpResponse.StatusCode}";
                    await RecordFailureAsync(settings, attemptUtc, error);
                    return LicenseHeartbeatOutcome.Failed(error);
                }

                // A null body or a missing response field passes null to the verifier, which
                // returns null.
                var body = await httpResponse.Content.ReadFromJsonAsync<ValidationResponseEnvelope>(cancellationToken: cts.Token);
                var payload = ValidationResponseVerifier.Verify(body?.Response, host, nonce, clientTimestamp);
                if (payload == null)
                {
                    //fail open - an unverifiable response must never flip the cached verdict
                    await RecordFailureAsync(settings, attemptUtc, "unverified response");
                    return LicenseHeartbeatOutcome.Failed("unverified response");
                }

                // A verified payload without a status becomes empty text, which matches neither
                // definitive verdict and so clears both first-seen timestamps.
                var verdictStatus = payload.Status ?? string.Empty;
                // The raw signed string is stored rather than the parsed payload; the empty
                // LastError marks this attempt as successful.
                settings.OnlineValidationResponse = body.Response;
                settings.OnlineValidationReceivedAtUtc = attemptUtc;
                settings.OnlineValidationLastAttemptAtUtc = attemptUtc;
                settings.OnlineValidationLastError = string.Empty;

                //start-once: a definitive Revoked answer keeps its original timestamp across later heartbeats
                if (verdictStatus.Equals("Revoked", StringComparison.OrdinalIgnoreCase))
                {
                    // E.g. Revoked on day one sets the timestamp, Revoked again on day two keeps
                    // day one's value, and any other status on day three clears it.
                    if (string.IsNullOrEmpty(settings.OnlineValidationRevokedFirstSeenAtUtc))
                    {
                        settings.OnlineValidationRevokedFirstSeenAtUtc = attemptUtc;
                    }
                }
                else
                {
                    settings.OnlineValidationRevokedFirstSeenAtUtc = string.Empty;
                }

                //same start-once rule for the other definitive-invalid verdict, NotFound
                if (verdictStatus.Equals("NotFound", StringComparison.OrdinalIgnoreCase))
                {
                    if (string.IsNullOrEmpty(settings.OnlineValidationNotFoundFirstSeenAtUtc))
                    {
                        settings.OnlineValidationNotFoundFirstSeenAtUtc = attemptUtc;
                    }
                }
                else
                {
                    settings.OnlineValidationNotFoundFirstSeenAtUtc = string.Empty;
                }

                // Six fields are written for store 0 with the cache left as is, then cleared once;
                // a failure part-way leaves the earlier fields saved and goes to the catch below.
                await _settingService.SaveSettingAsync(settings, s => s.OnlineValidationResponse, storeId: 0, clearCache: false);
                await _settingService.SaveSettingAsync(settings, s => s.OnlineValidationReceivedAtUtc, storeId: 0, clearCache: false);
                await _settingService.SaveSettingAsync(settings, s => s.OnlineValidationLastAttemptAtUtc, storeId: 0, clearCache: false);
                await _settingService.SaveSettingAsync(settings, s => s.OnlineValidationLastError, storeId: 0, clearCache: false);
                await _settingService.SaveSettingAsync(settings, s => s.OnlineValidationRevokedFirstSeenAtUtc, storeId: 0, clearCache: false);
                await _settingService.SaveSettingAsync(settings, s => s.OnlineValidationNotFoundFirstSeenAtUtc, storeId: 0, clearCache: false);
                await _settingService.ClearCacheAsync();

                //refresh the cached online verdict without waiting for natural expiry
                _licenseService.InvalidateCache();

                // Ok carries the raw status text, which may be empty.
                return LicenseHeartbeatOutcome.Ok(verdictStatus);
            }
            catch (Exception ex)
            {
                //swallow everything - a failed heartbeat must never throw
                await _logger.WarningAsync("BomInventory: online license validation attempt failed (failing open).", ex);
                try
                {
                    await RecordFailureAsync(settings, attemptUtc, "unavailable");
                }
                catch
                {
                    //even the failure bookkeeping must not throw
                }

                return LicenseHeartbeatOutcome.Failed("unavailable");
            }
        }

        /// <summary>
        /// Sends a heartbeat only when due. A missing or unparsable received timestamp counts as
        /// due, so a first run triggers an immediate send. Failed attempts never update the
        /// received timestamp, so after a failure every later call is due again.
        /// </summary>
        public virtual async Task RunDueAsync()
        {
            if (!BomInventoryLicenseDefaults.EnforcementOn)
            {
                return;
            }

            var settings = await _settingService.LoadSettingAsync<BomInventorySettings>();
            var due = true;
            if (DateTime.TryParse(settings.OnlineValidationReceivedAtUtc, null,
                    DateTimeStyles.RoundtripKind, out var lastReceivedUtc))
            {
                //24h + 0-60min jitter, so many deploy-domain licenses don't all call home in lockstep
                var jitter = TimeSpan.FromMinutes(RandomNumberGenerator.GetInt32(0, 61));
                // ToUniversalTime keeps a UTC-kind value as is and converts one that was parsed
                // with an offset.
                due = DateTime.UtcNow - lastReceivedUtc.ToUniversalTime() >= TimeSpan.FromHours(24) + jitter;
            }

            if (due)
            {
                await SendAsync();
            }
        }
    }

    /// <summary>Parsed LSIG1 payload.</summary>
    internal sealed class LicensePayload
    {
        /// <summary>
        /// Fields carried by the key's signed JSON; the verifier below checks only Product and
        /// returns the rest to its callers.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("product")]
        public string? Product { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("edition")]
        public string? Edition { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("tier")]
        public string? Tier { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("domains")]
        public string[]? Domains { get; set; }

        /// <summary>
        /// Defaults to 0 when the JSON omits it; the dates below stay null when absent.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("maxDomains")]
        public int MaxDomains { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("type")]
        public string? Type { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("issuedAt")]
        public DateTime? IssuedAt { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("expiresAt")]
        public DateTime? ExpiresAt { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("licensedTo")]
        public string? LicensedTo { get; set; }
    }

    /// <summary>Verifies LSIG1 keys against the embedded public key.</summary>
    internal static class LicenseVerifier
    {
        /// <summary>
        /// Returns the payload only when the key reads "LSIG1.&lt;payload&gt;.&lt;signature&gt;",
        /// the ECDSA SHA-256 signature over the decoded payload bytes checks out against the
        /// embedded key, and the JSON names this product. Every other case, including blank input
        /// or any exception, returns null. Expiry and domains are not checked here.
        /// </summary>
        public static LicensePayload? Verify(string? licenseKey)
        {
            if (string.IsNullOrWhiteSpace(licenseKey))
            {
                return null;
            }

            try
            {
                // Trim accepts pasted keys with surrounding whitespace; a key with more or fewer
                // than two dots is rejected.
                var parts = licenseKey.Trim().Split('.');
                if (parts.Length != 3)
                {
                    return null;
                }

                if (!string.Equals(parts[0], "LSIG1", StringComparison.Ordinal))
                {
                    return null;
                }

                var payloadBytes = LicenseBase64Url.Decode(parts[1]);
                var signatureBytes = LicenseBase64Url.Decode(parts[2]);

                using var ecdsa = ECDsa.Create(ECCurve.NamedCurves.nistP256);
                ecdsa.ImportSubjectPublicKeyInfo(Convert.FromBase64String(BomInventoryLicenseDefaults.EmbeddedPublicKeyBase64), out _);
                // The signature covers the decoded payload bytes, so the JSON is parsed only after
                // it is proven authentic.
                if (!ecdsa.VerifyData(payloadBytes, signatureBytes, HashAlgorithmName.SHA256))
                {
                    return null;
                }

                var payload = System.Text.Json.JsonSerializer.Deserialize<LicensePayload>(payloadBytes);
                if (payload == null)
                {
                    return null;
                }

                if (!string.Equals(payload.Product, "Misc.BomInventory", StringComparison.Ordinal))
                {
                    return null;
                }

                return payload;
            }
            catch
            {
                //any malformed input -> treat as no license
                return null;
            }
        }
    }

    /// <summary>Raw LSVQ1 request body sent to the license server.</summary>
    internal sealed class ValidationRequest
    {
        /// <summary>
        /// JSON names define the request body; LicenseKey may be null, and SendAsync sets every
        /// other field.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("schema")]
        public string Schema { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("product")]
        public string Product { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("domain")]
        public string Domain { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("licenseKey")]
        public string? LicenseKey { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("nonce")]
        public string Nonce { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("clientTimestamp")]
        public string ClientTimestamp { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("pluginVersion")]
        public string PluginVersion { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("nopVersion")]
        public string NopVersion { get; set; }
    }

    /// <summary>The license server wraps the signed response in an envelope: {"response":"LSVR1...."}.</summary>
    internal sealed class ValidationResponseEnvelope
    {
        [System.Text.Json.Serialization.JsonPropertyName("response")]
        public string? Response { get; set; }
    }

    /// <summary>Parsed LSVR1 validation response payload.</summary>
    internal sealed class ValidationResponsePayload
    {
        [System.Text.Json.Serialization.JsonPropertyName("schema")]
        public string? Schema { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("product")]
        public string? Product { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("domain")]
        public string? Domain { get; set; }

        /// <summary>
        /// Valid and Enforce default to false when the JSON omits them.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("valid")]
        public bool Valid { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("status")]
        public string? Status { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("expiresAt")]
        public string? ExpiresAt { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("enforce")]
        public bool Enforce { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("nonce")]
        public string? Nonce { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("clientTimestamp")]
        public string? ClientTimestamp { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("serverTime")]
        public string? ServerTime { get; set; }
    }

    /// <summary>Verifies LSVR1 validation responses against the embedded public key.</summary>
    internal static class ValidationResponseVerifier
    {
        /// <summary>
        /// Uses the same signature scheme as LicenseVerifier for LSVR1 replies, then requires the
        /// payload's schema and product to match and its domain to equal the expected one, trimmed
        /// and case-insensitive. Nonce and timestamp are compared only when the caller passes them;
        /// SendAsync always does, and leaving them out skips those checks.
        /// </summary>
        public static ValidationResponsePayload? Verify(string? rawResponse, string expectedDomain,
            string? expectedNonce = null, string? expectedClientTimestamp = null)
        {
            if (string.IsNullOrWhiteSpace(rawResponse))
            {
                return null;
            }

            try
            {
                var parts = rawResponse.Trim().Split('.');
                if (parts.Length != 3)
                {
                    return null;
                }

                if (!string.Equals(parts[0], "LSVR1", StringComparison.Ordinal))
                {
                    return null;
                }

                var payloadBytes = LicenseBase64Url.Decode(parts[1]);
                var signatureBytes = LicenseBase64Url.Decode(parts[2]);

                using var ecdsa = ECDsa.Create(ECCurve.NamedCurves.nistP256);
                ecdsa.ImportSubjectPublicKeyInfo(Convert.FromBase64String(BomInventoryLicenseDefaults.EmbeddedPublicKeyBase64), out _);
                if (!ecdsa.VerifyData(payloadBytes, signatureBytes, HashAlgorithmName.SHA256))
                {
                    return null;
                }

                var payload = System.Text.Json.JsonSerializer.Deserialize<ValidationResponsePayload>(payloadBytes);
                if (payload == null)
                {
                    return null;
                }

                // Checked inside the signed bytes as well as in the prefix, because the prefix
                // itself is not signed; a signed license-key payload placed behind an LSVR1 prefix
                // fails here.
                if (!string.Equals(payload.Schema, "LSVR1", StringComparison.Ordinal))
                {
                    return null;
                }

                if (!string.Equals(payload.Product, "Misc.BomInventory", StringComparison.Ordinal))
                {
                    return null;
                }

                //response must be minted for exactly the domain we asked about - a LSVR1 response has no expiry, so
                //without this a response captured on one domain would validate another forever
                if (!string.Equals((payload.Domain ?? string.Empty).Trim(), (expectedDomain ?? string.Empty).Trim(),
                        StringComparison.OrdinalIgnoreCase))
                {
                    return null;
                }

                //freshness binding: when the caller asked for a specific challenge, the response must echo it back exactly
                if (expectedNonce != null && !string.Equals(payload.Nonce, expectedNonce, StringComparison.Ordinal))
                {
                    return null;
                }

                // Exact ordinal match: the timestamp string sent in the request must come back
                // unchanged, not merely stand for the same instant.
                if (expectedClientTimestamp != null && !string.Equals(payload.ClientTimestamp, expectedClientTimestamp, StringComparison.Ordinal))
                {
                    return null;
                }

                return payload;
            }
            catch
            {
                //any malformed input -> treat as unverified
                return null;
            }
        }
    }
}

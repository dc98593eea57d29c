/*
 * Decides whether the plugin's license covers a store's host, and turns that decision into a gate
 * on recipe activation. A store id is resolved to a normalized host. The status for that host is
 * built once and cached under a prefix that InvalidateCache clears. Building a status combines the
 * signed license key (domains, expiry with a 14-day grace, type) with a stored online validation
 * response, which can only withdraw validity when it is fresh and enforced. An exception during
 * evaluation yields a fail-open status, and the public checks also swallow errors and answer in
 * the unlocked direction.
 */
using System.Globalization;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Data;
using Nop.Plugin.Misc.BomInventory.Domain;
using Nop.Services.Configuration;
using Nop.Services.Logging;
using Nop.Services.Stores;

namespace Nop.Plugin.Misc.BomInventory.Licensing;

public class BomInventoryLicenseService(
    ILogger logger,
    IRepository<ProductRecipe> recipeRepository,
    ISettingService settingService,
    IStaticCacheManager staticCacheManager,
    IStoreContext storeContext,
    IStoreService storeService,
    IWebHelper webHelper,
    Microsoft.AspNetCore.Hosting.IWebHostEnvironment webHostEnvironment
) : IBomInventoryLicenseService
{
    public virtual async Task<BomInventoryLicenseStatus> GetStatusAsync()
    {
        // Uses the active store scope configuration id; when that id is 0, ResolveStoreHostAsync
        // falls back to the current store.
        var storeId = await storeContext.GetActiveStoreScopeConfigurationAsync();
        var storeHost = await ResolveStoreHostAsync(storeId);
        return await ResolveStatusForHostAsync(storeHost);
    }

    public virtual async Task<bool> IsRecipeActivationLockedAsync(int storeId)
    {
        try
        {
            // The recipe count is only consulted for a store that is clearly unlicensed.
            var unlicensed = await IsStoreClearlyUnlicensedAsync(storeId);
            if (!unlicensed)
            {
                return false;
            }
            var recipeCount = await CountActiveRecipesAsync();
            // The store is locked at two or more active recipes. For example, an unlicensed store
            // with 2 active recipes returns true, and one with 1 returns false.
            return recipeCount >= 2;
        }
        catch
        {
            // Any failure answers "not locked", so an error never blocks activation.
            return false;
        }
    }

    public virtual async Task<(int used, int allowed)> GetTrialUsageAsync(int storeId)
    {
        try
        {
            // The used count covers every active recipe in the table, whatever the store. The
            // allowed value 2 matches the threshold in IsRecipeActivationLockedAsync.
            return (await CountActiveRecipesAsync(), 2);
        }
        catch
        {
            return (0, 2);
        }
    }

    public virtual void InvalidateCache()
    {
        // Removes every cached status whose key starts with the prefix used in
        // ResolveStatusForHostAsync. The task is discarded, so the caller continues before removal
        // finishes.
        _ = staticCacheManager.RemoveByPrefixAsync("Nop.plugin.misc.bominventory.license.status");
    }

    protected virtual async Task<bool> IsStoreClearlyUnlicensedAsync(int storeId)
    {
        try
        {
            var storeHost = await ResolveStoreHostAsync(storeId);
            var status = await ResolveStatusForHostAsync(storeHost);
            // All four conditions must hold. A fail-open status already fails the validity test,
            // because FailOpen sets IsValid true.
            return status.IsEnforcementEnabled && !status.IsValid && !status.IsDevelopmentHost && !status.IsFailOpen;
        }
        catch
        {
            return false;
        }
    }

    private async Task<int> CountActiveRecipesAsync()
    {
        return await recipeRepository.Table.CountAsync(r => r.Active);
    }

    private static string NormalizeHost(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return string.Empty;
        }

        var host = value.Trim().ToLowerInvariant();
        var schemeIndex = host.IndexOf("://", StringComparison.Ordinal);
        if (schemeIndex >= 0)
        {
            host = host[(schemeIndex + 3)..];
        }

        var slashIndex = host.IndexOf('/');
        if (slashIndex >= 0)
        {
            host = host[..slashIndex];
        }

        var colonIndex = host.IndexOf(':');
        if (colonIndex >= 0)
        {
            host = host[..colonIndex];
        }

        if (host.StartsWith("www.", StringComparison.Ordinal))
        {
            host = host[4..];
        }

        host = host.TrimEnd('.');

        try
        {
            // Converts internationalized labels to punycode. If the conversion throws, the
            // lowercase host is kept as it was.
            host = new IdnMapping().GetAscii(host);
        }
        catch
        {
        }

        return host;
    }

    private static bool HostMatchesDomain(string host, string domain)
    {
        if (string.IsNullOrEmpty(host) || string.IsNullOrEmpty(domain))
        {
            return false;
        }

        // Matches the domain itself or any subdomain on a label boundary. With domain
        // "shop.example", "eu.shop.example" matches but "myshop.example" does not.
        return string.Equals(host, domain, StringComparison.Ordinal)
            || host.EndsWith("." + domain, StringComparison.Ordinal);
    }

    private async Task<BomInventoryLicenseStatus> ResolveStatusForHostAsync(string host)
    {
        // Each host gets its own cached status, and all keys share the prefix that InvalidateCache
        // removes.
        var cacheKey = staticCacheManager.PrepareKeyForDefaultCache(
            new CacheKey("Nop.plugin.misc.bominventory.license.status." + host));
        // BuildStatusAsync runs only on a cache miss, so changes to the key or the online response
        // are not seen until the entry expires or is invalidated.
        return await staticCacheManager.GetAsync(cacheKey, async () => await BuildStatusAsync(host));
    }

    private async Task<BomInventoryLicenseStatus> BuildStatusAsync(string host)
    {
        try
        {
            // With enforcement switched off, the status is valid without reading settings or the
            // key.
            if (!BomInventoryLicenseDefaults.EnforcementOn)
            {
                return new BomInventoryLicenseStatus { IsValid = true, IsEnforcementEnabled = false, CurrentHost = host };
            }

            var settings = await settingService.LoadSettingAsync<BomInventorySettings>();
            // The online layer is evaluated before key verification, so its fields are reported
            // even when the key fails.
            var online = EvaluateOnlineLayer(host, settings);
            var payload = LicenseVerifier.Verify(settings.LicenseKey);

            if (payload == null)
            {
                // A key that does not verify gives an invalid, enforced status with
                // HasSignedLicense left false.
                return new BomInventoryLicenseStatus
                {
                    IsValid = false,
                    IsEnforcementEnabled = true,
                    CurrentHost = host,
                    OnlineStatus = online.Status,
                    OnlineEnforced = online.Enforce,
                    IsOnlineObservation = online.IsObservation,
                    OnlineReceivedAtUtc = online.ReceivedAt,
                    OnlineLastAttemptAtUtc = online.LastAttempt,
                    OnlineLastError = online.LastError
                };
            }

            // Blank entries are dropped and the rest are trimmed and lowercased, so they compare
            // ordinally with the normalized host.
            var licensedDomains = (payload.Domains ?? [])
                .Where(d => !string.IsNullOrWhiteSpace(d))
                .Select(d => d.Trim().ToLowerInvariant())
                .ToArray();

            var now = DateTime.UtcNow;
            // A missing ExpiresAt never expires. Otherwise the license expires once ExpiresAt
            // passes and hard-expires 14 days later: 10 days after expiry it is in grace and still
            // valid, and 15 days after it is hard-expired.
            var expired = payload.ExpiresAt.HasValue && payload.ExpiresAt.Value < now;
            var inGrace = expired && payload.ExpiresAt!.Value.AddDays(14) >= now;
            var hardExpired = expired && !inGrace;

            var isTrial = string.Equals(payload.Type, "Trial", StringComparison.OrdinalIgnoreCase);
            // A positive MaxDomains limits matching to the first that many listed domains;
            // otherwise every listed domain counts. For example, MaxDomains 1 with two listed
            // domains ignores the second.
            var maxDomains = payload.MaxDomains > 0 ? payload.MaxDomains : licensedDomains.Length;
            var domainMatch =
                licensedDomains.Take(maxDomains).ToArray().Any(d => HostMatchesDomain(host, d));

            // A Trial-type key is never valid, even on a matching domain before expiry.
            var valid = domainMatch && !isTrial && !hardExpired;

            var revokedOnline = false;
            // The online layer can only withdraw a license that is already valid locally, and only
            // when the response is applicable and enforced; observation-only responses change
            // nothing.
            if (valid && online.Applicable && online.Enforce)
            {
                if (online.Revoked)
                {
                    valid = false;
                    revokedOnline = true;
                }
                else if (online.NotFoundPersistent)
                {
                    // A NotFound status that has persisted 14 days invalidates the license without
                    // marking it revoked.
                    valid = false;
                }
            }

            // Grace is reported only for a matching non-trial license, so a mismatched or trial
            // key never shows as in grace.
            return new BomInventoryLicenseStatus
            {
                IsValid = valid,
                IsEnforcementEnabled = true,
                HasSignedLicense = true,
                IsExpired = hardExpired,
                IsInGracePeriod = inGrace && domainMatch && !isTrial,
                IsDevelopmentHost = false,
                Edition = payload.Edition,
                Tier = payload.Tier,
                Type = payload.Type,
                LicensedDomains = licensedDomains,
                MaxDomains = maxDomains,
                ExpiresAtUtc = payload.ExpiresAt,
                LicensedTo = payload.LicensedTo,
                CurrentHost = host,
                IsRevokedOnline = revokedOnline,
                OnlineStatus = online.Status,
                OnlineEnforced = online.Enforce,
                IsOnlineObservation = online.IsObservation,
                OnlineReceivedAtUtc = online.ReceivedAt,
                OnlineLastAttemptAtUtc = online.LastAttempt,
                OnlineLastError = online.LastError
            };
        }
        catch (Exception exception)
        {
            await logger.ErrorAsync(
                $"BomInventory: license evaluation failed for host '{host}'; failing open so nothing is gated.",
                exception);
            // The fail-open status is valid with enforcement reported off, and the cache in
            // ResolveStatusForHostAsync stores it like any other result.
            return BomInventoryLicenseStatus.FailOpen(host);
        }
    }

    private async Task<string> ResolveStoreHostAsync(int storeId)
    {
        try
        {
            // A positive id loads that store; 0 or less uses the current store. Url is preferred
            // over Hosts, and from Hosts only the first entry after splitting on commas,
            // semicolons and line breaks is used.
            var store = storeId > 0
                ? await storeService.GetStoreByIdAsync(storeId)
                : await storeContext.GetCurrentStoreAsync();
            if (store != null)
            {
                if (!string.IsNullOrWhiteSpace(store.Url))
                {
                    return NormalizeHost(store.Url);
                }
                if (!string.IsNullOrWhiteSpace(store.Hosts))
                {
                    var first = store.Hosts.Split(new[] { ',', ';', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                        .FirstOrDefault();
                    if (!string.IsNullOrWhiteSpace(first))
                    {
                        return NormalizeHost(first);
                    }
                }
            }
        }
        catch
        {
        }

        // Reached when no store is found, neither field yields a host, or the lookup throws; the
        // request's store location is normalized instead.
        var storeLocation = webHelper.GetStoreLocation();
        return NormalizeHost(storeLocation);
    }

    /// <summary>
    /// Summary of the stored online response as BuildStatusAsync uses it. Applicable is set only
    /// for a verified, non-stale response with a parseable received time.
    /// </summary>
    private readonly record struct OnlineLayerResult
    {
        public string Status { get; init; }

        public bool Applicable { get; init; }

        public bool Enforce { get; init; }

        public bool Revoked { get; init; }

        public bool NotFoundPersistent { get; init; }

        public DateTime? ReceivedAt { get; init; }

        public DateTime? LastAttempt { get; init; }

        public string? LastError { get; init; }

        /// <summary>
        /// An applicable response that is not enforced counts as observation only.
        /// </summary>
        public bool IsObservation => Applicable && !Enforce;
    }

    private static OnlineLayerResult EvaluateOnlineLayer(string host, BomInventorySettings settings)
    {
        // The last attempt time and last error are carried on every result, even when no usable
        // response exists. An unparseable attempt time becomes null.
        DateTime? lastAttempt = DateTime.TryParse(
            settings.OnlineValidationLastAttemptAtUtc,
            null,
            DateTimeStyles.RoundtripKind,
            out var parsedAttempt)
            ? parsedAttempt.ToUniversalTime()
            : null;
        var lastError = string.IsNullOrEmpty(settings.OnlineValidationLastError)
            ? null
            : settings.OnlineValidationLastError;

        if (string.IsNullOrWhiteSpace(settings.OnlineValidationResponse))
        {
            return new OnlineLayerResult { Status = "None", LastAttempt = lastAttempt, LastError = lastError };
        }

        // The response is checked against the current host. A null result yields status "Invalid",
        // as does an unparseable received time.
        var response = ValidationResponseVerifier.Verify(settings.OnlineValidationResponse, host, null, null);
        if (response == null)
        {
            return new OnlineLayerResult { Status = "Invalid", LastAttempt = lastAttempt, LastError = lastError };
        }

        if (!DateTime.TryParse(
                settings.OnlineValidationReceivedAtUtc,
                null,
                DateTimeStyles.RoundtripKind,
                out var receivedAtRaw))
        {
            return new OnlineLayerResult { Status = "Invalid", LastAttempt = lastAttempt, LastError = lastError };
        }

        var receivedAt = receivedAtRaw.ToUniversalTime();
        var now = DateTime.UtcNow;
        // A response is stale when it was received more than 7 days ago, or when its server time
        // is over 2 days ahead of this clock. For example, one received 8 days ago is stale.
        var stale = now - receivedAt > TimeSpan.FromDays(7);
        if (DateTime.TryParse(response.ServerTime, null, DateTimeStyles.RoundtripKind, out var serverTime)
            && serverTime.ToUniversalTime() > now.AddDays(2))
        {
            stale = true;
        }

        var status = response.Status ?? "Unknown";

        // A stale result is not Applicable, so it never affects validity.
        if (stale)
        {
            return new OnlineLayerResult
            {
                Status = "Stale",
                ReceivedAt = receivedAt,
                LastAttempt = lastAttempt,
                LastError = lastError
            };
        }

        var notFoundPersistent = false;
        // NotFound counts as persistent only when its first-seen time parses and is at least 14
        // days old; a first sighting 10 days ago stays non-persistent.
        if (status.Equals("NotFound", StringComparison.OrdinalIgnoreCase)
            && DateTime.TryParse(
                settings.OnlineValidationNotFoundFirstSeenAtUtc,
                null,
                DateTimeStyles.RoundtripKind,
                out var notFoundFirstSeenRaw))
        {
            notFoundPersistent = now - notFoundFirstSeenRaw.ToUniversalTime() >= TimeSpan.FromDays(14);
        }

        // Revoked and NotFound are matched case-insensitively. Any other status, including
        // "Unknown" when the response has none, is passed through without affecting validity.
        return new OnlineLayerResult
        {
            Status = status,
            Applicable = true,
            Enforce = response.Enforce,
            Revoked = status.Equals("Revoked", StringComparison.OrdinalIgnoreCase),
            NotFoundPersistent = notFoundPersistent,
            ReceivedAt = receivedAt,
            LastAttempt = lastAttempt,
            LastError = lastError
        };
    }
}

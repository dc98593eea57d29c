/*
 * Registers the plugin's services with the dependency container at startup, each scoped to a
 * request. It swaps the core product service for a recipe-aware one, adds the license and
 * heartbeat services, and sets up a named HTTP client whose timeout comes from the license
 * defaults.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Infrastructure;
using Nop.Plugin.Misc.BomInventory.Areas.Admin.Factories;
using Nop.Plugin.Misc.BomInventory.Licensing;
using Nop.Plugin.Misc.BomInventory.Services;
using Nop.Services.Catalog;

namespace Nop.Plugin.Misc.BomInventory.Infrastructure
{
    public class PluginNopStartup : INopStartup
    {
        public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
        {
            services.AddScoped<IProductRecipeService, ProductRecipeService>();
            services.AddScoped<IRecipeProductionService, RecipeProductionService>();

            //resolved in place of the core IProductService
            services.AddScoped<IProductService, RecipeAwareProductService>();

            //license verification seam
            services.AddScoped<IBomInventoryLicenseService, BomInventoryLicenseService>();

            //online license validation heartbeat
            services.AddHttpClient(BomInventoryLicenseDefaults.HeartbeatHttpClientName, client =>
            {
                client.Timeout = TimeSpan.FromSeconds(BomInventoryLicenseDefaults.OnlineValidationTimeoutSeconds);
            });
            services.AddScoped<ILicenseHeartbeatService, LicenseHeartbeatService>();

            services.AddScoped<IRecipeModelFactory, RecipeModelFactory>();
        }

        public void Configure(IApplicationBuilder application)
        {
        }

        /// <summary>
        /// Order 3000 runs this after lower-ordered startups, so its IProductService registration
        /// is added after the core one and is the one resolved when a single instance is requested.
        /// </summary>
        public int Order => 3000;
    }
}

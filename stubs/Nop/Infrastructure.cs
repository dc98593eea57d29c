// Stand-in for nopCommerce's start-up: the one registration entry that the host and the tests use (the host's
// services, then every INopStartup found), the host's own tables and sample data, and the licence server stand-in.
using System.Net;
using System.Text.Json;
using FluentMigrator;
using FluentMigrator.Runner;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Configuration;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Configuration;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.ScheduleTasks;
using Nop.Core.Domain.Security;
using Nop.Core.Domain.Stores;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Data.Extensions;
using Nop.Data.Migrations;
using Nop.Services.Catalog;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Events;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.Plugins;
using Nop.Services.ScheduleTasks;
using Nop.Services.Security;
using Nop.Services.Shipping.Date;
using Nop.Services.Stores;
using Nop.Services.Vendors;

namespace Nop.Web.Framework.Infrastructure.Extensions
{
    /// <summary>
    /// Unlike nopCommerce, which creates its database through its install page, EnsureCreatedAsync
    /// here creates, migrates and seeds a new database at start. AddNopServices registers only the
    /// host services listed in it before letting each INopStartup add its own.
    /// </summary>
    public static class ServiceCollectionExtensions
    {
        /// <summary>Every INopStartup found, in their order.</summary>
        public static IEnumerable<INopStartup> Startups() => TypeFinder.FindClassesOfType(typeof(INopStartup))
            .Select(type => (INopStartup)Activator.CreateInstance(type)!).OrderBy(startup => startup.Order);

        public const string LicenseHeartbeatClientName = "bom-inventory-license-heartbeat";

        public static IServiceCollection AddNopServices(this IServiceCollection services, IConfiguration configuration, PluginsInfo plugins)
        {
            services.AddHttpContextAccessor();
            services.AddLogging();
            services.AddSingleton(plugins);
            services.AddSingleton<IStaticCacheManager, MemoryCacheManager>();
            services.AddSingleton<INopDataProvider, PostgreSqlDataProvider>();
            services.AddScoped(typeof(IRepository<>), typeof(EntityRepository<>));
            services.AddFluentMigratorCore().ConfigureRunner(runner => runner.AddPostgres15_0()
                .WithGlobalConnectionString(NopConfiguration.ConnectionString(configuration)));
            services.AddScoped<IMigrationManager, MigrationManager>();

            services.AddScoped<IStoreContext, StoreContext>();
            services.AddScoped<IWebHelper, WebHelper>();
            services.AddScoped<IWorkContext, WorkContext>();
            services.AddScoped<ISettingService, SettingService>();
            services.AddScoped<ILanguageService, LanguageService>();
            services.AddScoped<ILocalizationService, LocalizationService>();
            services.AddScoped<ILogger, DefaultLogger>();
            services.AddScoped<IPermissionService, PermissionService>();
            services.AddScoped<IScheduleTaskService, ScheduleTaskService>();
            services.AddScoped<ScheduleTaskRunner>();
            services.AddScoped<IStoreService, StoreService>();
            services.AddScoped<IDateTimeHelper, DateTimeHelper>();
            services.AddScoped<INotificationService, NotificationService>();
            services.AddScoped<IEventPublisher, EventPublisher>();
            services.AddScoped<IPluginService, PluginService>();
            services.AddScoped(typeof(IPluginManager<>), typeof(PluginManager<>));
            services.AddScoped<PluginLifecycle>();
            services.AddScoped<IProductService, ProductService>();
            services.AddScoped<IAclService, AclService>();
            services.AddScoped<ICustomerService, CustomerService>();
            services.AddScoped<IDateRangeService, DateRangeService>();
            services.AddScoped<IProductAttributeParser, ProductAttributeParser>();
            services.AddScoped<IProductAttributeService, ProductAttributeService>();
            services.AddScoped<ISearchPluginManager, SearchPluginManager>();
            services.AddScoped<IStoreMappingService, StoreMappingService>();
            services.AddScoped<IVendorService, VendorService>();

            // Each settings class is loaded with no store given, whereas nopCommerce loads
            // settings for the current store.
            foreach (var settingsType in TypeFinder.FindClassesOfType(typeof(ISettings)))
                services.AddScoped(settingsType, provider => provider.GetRequiredService<ISettingService>().LoadSettingAsync(settingsType).GetAwaiter().GetResult());

            foreach (var consumerType in TypeFinder.FindClassesOfType(typeof(IConsumer<>)))
                foreach (var consumer in consumerType.GetInterfaces().Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IConsumer<>)))
                    services.AddScoped(consumer, consumerType);

            foreach (var startup in Startups())
                startup.ConfigureServices(services, configuration);

            // no request leaves this machine: the plugin's licence server is a stand-in that refuses everything
            services.AddHttpClient(LicenseHeartbeatClientName).ConfigurePrimaryHttpMessageHandler(() => new RefusingLicenseServer());

            return services;
        }
    }

    /// <summary>Stand-in for the plugin maker's licence server: it refuses every request (HTTP 403).</summary>
    public class RefusingLicenseServer : HttpMessageHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) =>
            Task.FromResult(new HttpResponseMessage(HttpStatusCode.Forbidden) { RequestMessage = request });
    }

    [NopMigration("2025/01/01 00:00:00", "Stand-in nopCommerce schema", MigrationProcessType.Installation)]
    public class HostSchemaMigration : Migration
    {
        /// <summary>
        /// Creates only these nine host tables, whereas nopCommerce's schema migration creates a
        /// table for each of its entities.
        /// </summary>
        public override void Up()
        {
            Create.TableFor<Product>();
            Create.TableFor<StockQuantityHistory>();
            Create.TableFor<Setting>();
            Create.TableFor<Language>();
            Create.TableFor<LocaleStringResource>();
            Create.TableFor<Store>();
            Create.TableFor<ScheduleTask>();
            Create.TableFor<PermissionRecord>();
            Create.TableFor<InstalledPlugin>();
        }

        public override void Down()
        {
        }
    }

    /// <summary>Creates the host's database when it is new: its tables, languages, store and sample catalog.</summary>
    public static class HostDatabase
    {
        public static async Task EnsureCreatedAsync(IServiceProvider services)
        {
            var connection = new NpgsqlConnectionStringBuilder(NopConfiguration.ConnectionString(services.GetRequiredService<IConfiguration>()));
            var database = connection.Database;
            connection.Database = "postgres";
            await using (var admin = new NpgsqlConnection(connection.ConnectionString))
            {
                await admin.OpenAsync();
                await using var exists = new NpgsqlCommand("SELECT 1 FROM pg_database WHERE datname = @name", admin);
                exists.Parameters.AddWithValue("name", database!);
                if (await exists.ExecuteScalarAsync() is null)
                    await new NpgsqlCommand($"CREATE DATABASE \"{database}\"", admin).ExecuteNonQueryAsync();
            }

            await using (var nop = new NpgsqlConnection(NopConfiguration.ConnectionString(services.GetRequiredService<IConfiguration>())))
            {
                await nop.OpenAsync();
                await new NpgsqlCommand("CREATE EXTENSION IF NOT EXISTS citext", nop).ExecuteNonQueryAsync();
                await nop.ReloadTypesAsync();
            }

            using var scope = services.CreateScope();
            var provider = scope.ServiceProvider;
            provider.GetRequiredService<IMigrationManager>().ApplyUpMigrations(typeof(HostSchemaMigration).Assembly);

            var languages = provider.GetRequiredService<IRepository<Language>>();
            if (await languages.Table.AnyAsync())
                return;

            var english = new Language { Name = "English", LanguageCulture = "en-US", UniqueSeoCode = "en", Published = true, DisplayOrder = 1 };
            await languages.InsertAsync(english);
            var spanish = new Language { Name = "Español", LanguageCulture = "es-MX", UniqueSeoCode = "es", Published = true, DisplayOrder = 2 };
            await languages.InsertAsync(spanish);
            await provider.GetRequiredService<IRepository<Store>>().InsertAsync(new Store
            {
                Name = "Stand-in store",
                Url = NopConfiguration.StoreUrl(provider.GetRequiredService<IConfiguration>())
            });
            await provider.GetRequiredService<ISettingService>().SaveSettingAsync(new LocalizationSettings { DefaultAdminLanguageId = english.Id });

            // the host's own strings that plugin pages use
            var localization = provider.GetRequiredService<ILocalizationService>();
            await localization.AddOrUpdateLocaleResourceAsync(new Dictionary<string, string>
            {
                ["Admin.Common.Save"] = "Save",
                ["Admin.Common.SaveContinue"] = "Save and Continue Edit",
                ["Admin.Common.Delete"] = "Delete",
                ["Admin.Common.Search"] = "Search",
                ["Admin.Plugins.Saved"] = "The plugin has been updated successfully."
            }, english.Id);
            await localization.AddOrUpdateLocaleResourceAsync(new Dictionary<string, string>
            {
                ["Admin.Common.Save"] = "Guardar",
                ["Admin.Common.SaveContinue"] = "Guardar y continuar editando",
                ["Admin.Common.Delete"] = "Eliminar",
                ["Admin.Common.Search"] = "Buscar",
                ["Admin.Plugins.Saved"] = "El plugin se ha actualizado correctamente."
            }, spanish.Id);

            var products = provider.GetRequiredService<IRepository<Product>>();
            var catalog = JsonSerializer.Deserialize<List<Product>>(await File.ReadAllTextAsync(Path.Combine(AppContext.BaseDirectory, "sample-catalog.json")))!;
            foreach (var product in catalog)
                await products.InsertAsync(product);
        }
    }
}

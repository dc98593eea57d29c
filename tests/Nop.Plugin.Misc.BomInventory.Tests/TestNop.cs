/*
 * Builds a nopCommerce service provider over a uniquely named PostgreSQL database, has
 * HostDatabase create that database, and can install the plugin through PluginLifecycle. RunAsync,
 * GetAsync and AddRecipeAsync each resolve services in a new scope, while ScalarAsync runs raw SQL
 * on its own connection. TestHost passes ConnectionString on to its web process, so the tests and
 * the host see the same data.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;
using Nop.Core;
using Nop.Plugin.Misc.BomInventory.Domain;
using Nop.Plugin.Misc.BomInventory.Services;
using Nop.Services.Plugins;
using Nop.Web.Framework.Infrastructure.Extensions;

namespace Nop.Plugin.Misc.BomInventory.Tests;

/// <summary>
/// A new database of its own, with the host's services registered through the host's registration entry and,
/// when asked, the plugin installed by the host's lifecycle. The database is dropped on dispose.
/// </summary>
public sealed class TestNop : IAsyncDisposable
{
    private TestNop(string connectionString)
    {
        ConnectionString = connectionString;
        // Only the connection string is configured; it is added to the builder so that
        // AddNopServices registers against this database.
        Configuration = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string> { ["ConnectionStrings:Nop"] = connectionString })
            .Build();
        // The descriptor comes from the plugin.json beside the test binaries and is the only
        // plugin passed to registration.
        Descriptor = PluginDescriptor.Load(Path.Combine(AppContext.BaseDirectory, "plugin.json"));
        var builder = WebApplication.CreateBuilder();
        builder.Configuration.AddConfiguration(Configuration);
        builder.Services.AddNopServices(builder.Configuration, new PluginsInfo([Descriptor]));
        // The application is built only for its service provider and is never run.
        Services = builder.Build().Services;
    }

    public string ConnectionString { get; }
    public IConfiguration Configuration { get; }
    public PluginDescriptor Descriptor { get; }
    public IServiceProvider Services { get; }

    public static async Task<TestNop> CreateAsync(bool install = true)
    {
        // Server and credentials come from the environment's Nop connection string; only the
        // database name is replaced, using the first 12 of the Guid's 32 hex digits, so parallel
        // instances each get their own database.
        var builder = new NpgsqlConnectionStringBuilder(NopConfiguration.ConnectionString(new ConfigurationBuilder().AddEnvironmentVariables().Build()))
        {
            Database = "bomtest_" + Guid.NewGuid().ToString("N")[..12]
        };
        var nop = new TestNop(builder.ConnectionString);
        await HostDatabase.EnsureCreatedAsync(nop.Services);
        // StartAsync passes install through, so a host can also start with the plugin not
        // installed.
        if (install)
            await nop.RunAsync<PluginLifecycle>(lifecycle => lifecycle.InstallAsync(nop.Descriptor));

        return nop;
    }

    /// <summary>
    /// Each call gets its own scope, disposed afterwards, so scoped services do not carry over
    /// between calls.
    /// </summary>
    public async Task RunAsync<T>(Func<T, Task> action)
    {
        using var scope = Services.CreateScope();
        await action(scope.ServiceProvider.GetRequiredService<T>());
    }

    public async Task<TResult> GetAsync<T, TResult>(Func<T, Task<TResult>> action)
    {
        using var scope = Services.CreateScope();
        return await action(scope.ServiceProvider.GetRequiredService<T>());
    }

    /// <summary>Saves a recipe through the plugin's recipe service.</summary>
    public async Task<int> AddRecipeAsync(int finishedProductId, RecipeDeductionMode mode, bool active,
        params (int ProductId, decimal Quantity, decimal WastePercent)[] components)
    {
        // One scope serves the recipe and its components; each component references recipe.Id,
        // read after InsertRecipeAsync has run.
        using var scope = Services.CreateScope();
        var recipeService = scope.ServiceProvider.GetRequiredService<IProductRecipeService>();
        var recipe = new ProductRecipe
        {
            FinishedProductId = finishedProductId,
            DeductionMode = mode,
            Active = active,
            CreatedOnUtc = DateTime.UtcNow,
            UpdatedOnUtc = DateTime.UtcNow
        };
        await recipeService.InsertRecipeAsync(recipe);
        foreach (var (productId, quantity, waste) in components)
            await recipeService.InsertComponentAsync(new RecipeComponent
            {
                ProductRecipeId = recipe.Id,
                ComponentProductId = productId,
                Quantity = quantity,
                WastePercent = waste
            });

        return recipe.Id;
    }

    /// <summary>
    /// Opens a new connection per call and returns the first column of the first row, or null if
    /// there is no row; one string may hold several statements, as the update test in the lifecycle
    /// tests uses.
    /// </summary>
    public async Task<object> ScalarAsync(string sql)
    {
        await using var connection = new NpgsqlConnection(ConnectionString);
        await connection.OpenAsync();
        return await new NpgsqlCommand(sql, connection).ExecuteScalarAsync();
    }

    public async ValueTask DisposeAsync()
    {
        // The provider is disposed and the pools cleared first, so no pooled connection keeps the
        // database open.
        await ((IAsyncDisposable)Services).DisposeAsync();
        NpgsqlConnection.ClearAllPools();
        var builder = new NpgsqlConnectionStringBuilder(ConnectionString);
        var database = builder.Database;
        // A database cannot be dropped while connected to it, so the drop runs from the postgres
        // database; WITH (FORCE) ends any sessions still attached.
        builder.Database = "postgres";
        await using var connection = new NpgsqlConnection(builder.ConnectionString);
        await connection.OpenAsync();
        await new NpgsqlCommand($"DROP DATABASE IF EXISTS \"{database}\" WITH (FORCE)", connection).ExecuteNonQueryAsync();
    }
}

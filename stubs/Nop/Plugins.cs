// Stand-in for nopCommerce's plugin services (Nop.Services.Plugins): descriptors from plugin.json, the installed
// plugins kept in the database, and the host's part of install, update and uninstall.
using System.Reflection;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Nop.Data;
using Nop.Data.Migrations;

namespace Nop.Services.Plugins
{
    /// <summary>
    /// Unlike nopCommerce, which marks a plugin for install or uninstall and applies the change
    /// after a restart, PluginLifecycle here installs and uninstalls at once. Updates still run at
    /// start, as in nopCommerce.
    /// </summary>
    public interface IPlugin
    {
        PluginDescriptor PluginDescriptor { get; set; }
        string GetConfigurationPageUrl();
        Task InstallAsync();
        Task UninstallAsync();
        Task UpdateAsync(string currentVersion, string targetVersion);
    }

    public abstract class BasePlugin : IPlugin
    {
        public virtual PluginDescriptor PluginDescriptor { get; set; }
        public virtual string GetConfigurationPageUrl() => null;
        public virtual Task InstallAsync() => Task.CompletedTask;
        public virtual Task UninstallAsync() => Task.CompletedTask;
        public virtual Task UpdateAsync(string currentVersion, string targetVersion) => Task.CompletedTask;
    }

    public enum LoadPluginsMode
    {
        All,
        InstalledOnly,
        NotInstalledOnly
    }

    public class PluginDescriptor
    {
        public string Group { get; set; }
        public string FriendlyName { get; set; }
        public string SystemName { get; set; }
        public string Version { get; set; }
        public IList<string> SupportedVersions { get; set; }
        public string FileName { get; set; }
        public Assembly Assembly { get; private set; }
        public Type PluginType { get; private set; }

        /// <summary>Reads a plugin.json and loads the assembly that it names from the same folder.</summary>
        public static PluginDescriptor Load(string pluginJsonPath)
        {
            var descriptor = JsonSerializer.Deserialize<PluginDescriptor>(File.ReadAllText(pluginJsonPath))!;
            var path = Path.Combine(Path.GetDirectoryName(pluginJsonPath)!, descriptor.FileName);
            descriptor.Assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == Path.GetFileNameWithoutExtension(path))
                ?? Assembly.LoadFrom(path);
            descriptor.PluginType = descriptor.Assembly.GetTypes().First(t => typeof(IPlugin).IsAssignableFrom(t) && !t.IsAbstract);
            return descriptor;
        }
    }

    /// <summary>The plugins found at start.</summary>
    public class PluginsInfo(IEnumerable<PluginDescriptor> descriptors)
    {
        public IReadOnlyList<PluginDescriptor> Descriptors { get; } = descriptors.ToList();
    }

    public interface IPluginService
    {
        Task<PluginDescriptor> GetPluginDescriptorBySystemNameAsync<TPlugin>(string systemName, LoadPluginsMode loadMode = LoadPluginsMode.InstalledOnly)
            where TPlugin : class, IPlugin;
        Task<string> GetInstalledVersionAsync(PluginDescriptor descriptor);
    }

    public class PluginService(PluginsInfo pluginsInfo, IRepository<InstalledPlugin> installedRepository) : IPluginService
    {
        public async Task<string> GetInstalledVersionAsync(PluginDescriptor descriptor) =>
            (await installedRepository.Table.FirstOrDefaultAsync(p => p.SystemName == descriptor.SystemName))?.Version;

        /// <summary>
        /// nopCommerce's version also takes a customer, a store and a group to filter by; this one
        /// filters only by system name, type and install state.
        /// </summary>
        public async Task<PluginDescriptor> GetPluginDescriptorBySystemNameAsync<TPlugin>(string systemName, LoadPluginsMode loadMode = LoadPluginsMode.InstalledOnly)
            where TPlugin : class, IPlugin
        {
            var descriptor = pluginsInfo.Descriptors.FirstOrDefault(d => d.SystemName == systemName && typeof(TPlugin).IsAssignableFrom(d.PluginType));
            if (descriptor is null || loadMode == LoadPluginsMode.All)
                return descriptor;

            var installed = await GetInstalledVersionAsync(descriptor) is not null;
            return installed == (loadMode == LoadPluginsMode.InstalledOnly) ? descriptor : null;
        }
    }

    public interface IPluginManager<TPlugin> where TPlugin : class, IPlugin
    {
        Task<TPlugin> LoadPluginBySystemNameAsync(string systemName);
    }

    /// <summary>Only an installed plugin loads.</summary>
    public class PluginManager<TPlugin>(IPluginService pluginService, IServiceProvider serviceProvider) : IPluginManager<TPlugin>
        where TPlugin : class, IPlugin
    {
        /// <summary>
        /// Unlike nopCommerce's PluginManager, which takes a customer and store and keeps the
        /// plugins it has already loaded, each call here builds a new instance.
        /// </summary>
        public async Task<TPlugin> LoadPluginBySystemNameAsync(string systemName)
        {
            var descriptor = await pluginService.GetPluginDescriptorBySystemNameAsync<TPlugin>(systemName);
            if (descriptor is null)
                return null;

            var plugin = (TPlugin)ActivatorUtilities.CreateInstance(serviceProvider, descriptor.PluginType);
            plugin.PluginDescriptor = descriptor;
            return plugin;
        }
    }

    /// <summary>The host's part of a plugin's install, update and uninstall.</summary>
    public class PluginLifecycle(IServiceProvider serviceProvider, IMigrationManager migrationManager,
        IRepository<InstalledPlugin> installedRepository)
    {
        private IPlugin Create(PluginDescriptor descriptor)
        {
            var plugin = (IPlugin)ActivatorUtilities.CreateInstance(serviceProvider, descriptor.PluginType);
            plugin.PluginDescriptor = descriptor;
            return plugin;
        }

        public async Task InstallAsync(PluginDescriptor descriptor)
        {
            await Create(descriptor).InstallAsync();
            migrationManager.ApplyUpMigrations(descriptor.Assembly, MigrationProcessType.Installation);
            migrationManager.ApplyUpMigrations(descriptor.Assembly, MigrationProcessType.Update, commitVersionOnly: true);
            await installedRepository.InsertAsync(new InstalledPlugin { SystemName = descriptor.SystemName, Version = descriptor.Version });
        }

        /// <summary>Updates an installed plugin whose plugin.json version differs from the installed one.</summary>
        public async Task UpdateAsync(PluginDescriptor descriptor)
        {
            var installed = await installedRepository.Table.FirstOrDefaultAsync(p => p.SystemName == descriptor.SystemName);
            if (installed is null || installed.Version == descriptor.Version)
                return;

            migrationManager.ApplyUpMigrations(descriptor.Assembly, MigrationProcessType.Update);
            await Create(descriptor).UpdateAsync(installed.Version, descriptor.Version);
            installed.Version = descriptor.Version;
            await installedRepository.UpdateAsync(installed);
        }

        public async Task UninstallAsync(PluginDescriptor descriptor)
        {
            await Create(descriptor).UninstallAsync();
            migrationManager.ApplyDownMigrations(descriptor.Assembly);
            await installedRepository.DeleteAsync(await installedRepository.Table.Where(p => p.SystemName == descriptor.SystemName).ToListAsync());
        }
    }
}

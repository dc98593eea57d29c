// Stand-in for nopCommerce's Nop.Data: linq2db over PostgreSQL, FluentMigrator migrations, table names from
// every INameCompatibility found. Written from the plugin's calls, not nopCommerce's own code.
using System.Data;
using System.Globalization;
using System.Reflection;
using FluentMigrator;
using FluentMigrator.Builders.Create;
using FluentMigrator.Builders.Create.Table;
using FluentMigrator.Infrastructure;
using FluentMigrator.Runner;
using LinqToDB;
using LinqToDB.Data;
using LinqToDB.Mapping;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Infrastructure;
using Nop.Data.Mapping;
using Nop.Data.Mapping.Builders;

namespace Nop.Data
{
    public interface INopDataProvider
    {
        ITable<TEntity> GetTable<TEntity>() where TEntity : BaseEntity;
        TEntity InsertEntity<TEntity>(TEntity entity) where TEntity : BaseEntity;
        void DeleteEntity<TEntity>(TEntity entity) where TEntity : BaseEntity;
        Task InsertEntityAsync<TEntity>(TEntity entity) where TEntity : BaseEntity;
        Task UpdateEntityAsync<TEntity>(TEntity entity) where TEntity : BaseEntity;
        Task DeleteEntityAsync<TEntity>(TEntity entity) where TEntity : BaseEntity;
    }

    public class PostgreSqlDataProvider(IConfiguration configuration) : INopDataProvider
    {
        // nopCommerce keeps DateTime values in "timestamp" columns, as Npgsql did before 6.0.
        static PostgreSqlDataProvider() => AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);

        private readonly Lazy<DataOptions> _options = new(() => new DataOptions()
            .UsePostgreSQL(NopConfiguration.ConnectionString(configuration))
            .UseMappingSchema(BuildMappingSchema()));

        /// <summary>Every entity maps to its named table; its columns are those that TableFor creates.</summary>
        private static MappingSchema BuildMappingSchema()
        {
            var schema = new MappingSchema();
            var builder = new FluentMappingBuilder(schema);
            builder.HasAttribute(typeof(BaseEntity).GetProperty(nameof(BaseEntity.Id))!,
                new ColumnAttribute { IsPrimaryKey = true, IsIdentity = true });

            foreach (var type in TypeFinder.FindClassesOfType(typeof(BaseEntity)))
            {
                builder.HasAttribute(type, new TableAttribute(NameCompatibilityManager.GetTableName(type)));
                // Every column keeps its property's name: the ColumnName renames that
                // INameCompatibility offers are never read, whereas nopCommerce applies them to
                // columns as well as tables.
                foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                    builder.HasAttribute(property, EntityColumns.IsColumn(property) ? new ColumnAttribute(property.Name) : new NotColumnAttribute());
            }

            builder.Build();
            return schema;
        }

        private DataContext CreateDataContext() => new(_options.Value);

        public ITable<TEntity> GetTable<TEntity>() where TEntity : BaseEntity => CreateDataContext().GetTable<TEntity>();

        public TEntity InsertEntity<TEntity>(TEntity entity) where TEntity : BaseEntity
        {
            using var context = CreateDataContext();
            entity.Id = context.InsertWithInt32Identity(entity);
            return entity;
        }

        public void DeleteEntity<TEntity>(TEntity entity) where TEntity : BaseEntity
        {
            using var context = CreateDataContext();
            context.Delete(entity);
        }

        public async Task InsertEntityAsync<TEntity>(TEntity entity) where TEntity : BaseEntity
        {
            using var context = CreateDataContext();
            entity.Id = await context.InsertWithInt32IdentityAsync(entity);
        }

        public async Task UpdateEntityAsync<TEntity>(TEntity entity) where TEntity : BaseEntity
        {
            using var context = CreateDataContext();
            await context.UpdateAsync(entity);
        }

        public async Task DeleteEntityAsync<TEntity>(TEntity entity) where TEntity : BaseEntity
        {
            using var context = CreateDataContext();
            await context.DeleteAsync(entity);
        }
    }

    public interface IRepository<TEntity> where TEntity : BaseEntity
    {
        IQueryable<TEntity> Table { get; }
        Task<TEntity> GetByIdAsync(int? id, Func<IStaticCacheManager, CacheKey> getCacheKey = null);
        Task<IPagedList<TEntity>> GetAllPagedAsync(Func<IQueryable<TEntity>, IQueryable<TEntity>> func = null, int pageIndex = 0, int pageSize = int.MaxValue);
        Task InsertAsync(TEntity entity, bool publishEvent = true);
        Task UpdateAsync(TEntity entity, bool publishEvent = true);
        Task DeleteAsync(TEntity entity, bool publishEvent = true);
        Task DeleteAsync(IList<TEntity> entities, bool publishEvent = true);
    }

    /// <summary>Entity access; the stand-in publishes no entity events, so publishEvent changes nothing.</summary>
    public class EntityRepository<TEntity>(INopDataProvider dataProvider, IStaticCacheManager staticCacheManager) : IRepository<TEntity>
        where TEntity : BaseEntity
    {
        public IQueryable<TEntity> Table => dataProvider.GetTable<TEntity>();

        /// <summary>
        /// When getCacheKey is given but returns null, the lookup goes uncached; nopCommerce then
        /// caches under its default by-Id key for the entity type.
        /// </summary>
        public async Task<TEntity> GetByIdAsync(int? id, Func<IStaticCacheManager, CacheKey> getCacheKey = null)
        {
            if (!id.HasValue || id == 0)
                return null;

            var cacheKey = getCacheKey?.Invoke(staticCacheManager);
            return cacheKey is null
                ? await Table.FirstOrDefaultAsync(entity => entity.Id == id)
                : await staticCacheManager.GetAsync(cacheKey, () => Table.FirstOrDefaultAsync(entity => entity.Id == id));
        }

        public async Task<IPagedList<TEntity>> GetAllPagedAsync(Func<IQueryable<TEntity>, IQueryable<TEntity>> func = null, int pageIndex = 0, int pageSize = int.MaxValue)
        {
            var query = func is null ? Table : func(Table);
            var count = await query.CountAsync();
            var items = await query.Skip(pageIndex * pageSize).Take(pageSize).ToListAsync();
            return new PagedList<TEntity>(items, pageIndex, pageSize, count);
        }

        public Task InsertAsync(TEntity entity, bool publishEvent = true) => dataProvider.InsertEntityAsync(entity);

        public Task UpdateAsync(TEntity entity, bool publishEvent = true) => dataProvider.UpdateEntityAsync(entity);

        /// <summary>
        /// The row is always removed. nopCommerce's repository instead sets Deleted to true and
        /// updates the row when the entity implements ISoftDeletedEntity, as its Product does.
        /// </summary>
        public Task DeleteAsync(TEntity entity, bool publishEvent = true) => dataProvider.DeleteEntityAsync(entity);

        /// <summary>
        /// Every listed row is removed outright in one DELETE by Id, with no soft delete for the
        /// entities that nopCommerce marks Deleted instead.
        /// </summary>
        public async Task DeleteAsync(IList<TEntity> entities, bool publishEvent = true)
        {
            var ids = entities.Select(entity => entity.Id).ToList();
            await dataProvider.GetTable<TEntity>().Where(entity => ids.Contains(entity.Id)).DeleteAsync();
        }
    }

    /// <summary>The columns of an entity: its public read-write properties of plain types (enums are views of an Id column).</summary>
    public static class EntityColumns
    {
        private static readonly Type[] _columnTypes = [typeof(int), typeof(bool), typeof(decimal), typeof(DateTime), typeof(string)];

        public static bool IsColumn(PropertyInfo property) => property.CanRead && property.CanWrite &&
            _columnTypes.Contains(Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType);
    }
}

namespace Nop.Data.Mapping
{
    public interface INameCompatibility
    {
        Dictionary<Type, string> TableNames { get; }
        Dictionary<(Type, string), string> ColumnName { get; }
    }

    public static class NameCompatibilityManager
    {
        public static string GetTableName(Type type) => TypeFinder.FindClassesOfType(typeof(INameCompatibility))
            .Select(t => ((INameCompatibility)Activator.CreateInstance(t)!).TableNames)
            .Select(names => names.GetValueOrDefault(type))
            .FirstOrDefault(name => name is not null) ?? type.Name;
    }
}

namespace Nop.Data.Mapping.Builders
{
    public interface IEntityBuilder
    {
        void MapEntity(CreateTableExpressionBuilder table);
    }

    public abstract class NopEntityBuilder<TEntity> : IEntityBuilder where TEntity : BaseEntity
    {
        public abstract void MapEntity(CreateTableExpressionBuilder table);
    }
}

namespace Nop.Data.Extensions
{
    public static class FluentMigratorExtensions
    {
        /// <summary>
        /// Creates the entity's named table: identity Id key, the builder's columns, then the other columns by their type
        /// (strings as citext: nopCommerce compares text without case on PostgreSQL).
        /// </summary>
        public static CreateTableExpressionBuilder TableFor<TEntity>(this ICreateExpressionRoot expressionRoot) where TEntity : BaseEntity
        {
            var type = typeof(TEntity);
            var table = (CreateTableExpressionBuilder)expressionRoot.Table(NameCompatibilityManager.GetTableName(type));
            table.WithColumn(nameof(BaseEntity.Id)).AsInt32().PrimaryKey().Identity();

            var builderType = TypeFinder.FindClassesOfType(typeof(NopEntityBuilder<TEntity>)).FirstOrDefault();
            if (builderType is not null)
                ((IEntityBuilder)Activator.CreateInstance(builderType)!).MapEntity(table);

            foreach (var property in type.GetProperties().Where(p => EntityColumns.IsColumn(p) && p.Name != nameof(BaseEntity.Id)
                && !table.Expression.Columns.Any(c => c.Name == p.Name)))
            {
                var column = table.WithColumn(property.Name);
                var propertyType = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                var typed = propertyType == typeof(int) ? column.AsInt32()
                    : propertyType == typeof(bool) ? column.AsBoolean()
                    : propertyType == typeof(decimal) ? column.AsDecimal(18, 4)
                    : propertyType == typeof(DateTime) ? column.AsDateTime2()
                    : column.AsCustom("citext");

                if (property.PropertyType == typeof(string) || propertyType != property.PropertyType)
                    typed.Nullable();
                else
                    typed.NotNullable();
            }

            return table;
        }

        public static ICreateTableColumnOptionOrForeignKeyCascadeOrWithColumnSyntax ForeignKey<TPrimary>(
            this ICreateTableColumnOptionOrWithColumnSyntax column, string primaryTableName = null,
            string primaryColumnName = null, Rule onDelete = Rule.Cascade) where TPrimary : BaseEntity
        {
            return column.ForeignKey(primaryTableName ?? NameCompatibilityManager.GetTableName(typeof(TPrimary)),
                primaryColumnName ?? nameof(BaseEntity.Id)).OnDelete(onDelete);
        }
    }
}

namespace Nop.Data.Migrations
{
    public enum MigrationProcessType
    {
        NoMatter,
        Installation,
        Update
    }

    public class NopMigrationAttribute(string dateTime, string description, MigrationProcessType targetMigrationProcess = MigrationProcessType.NoMatter)
        : MigrationAttribute(DateTime.ParseExact(dateTime, "yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture).Ticks, description)
    {
        public MigrationProcessType TargetMigrationProcess { get; } = targetMigrationProcess;
    }

    public interface IMigrationManager
    {
        void ApplyUpMigrations(Assembly assembly, MigrationProcessType migrationProcessType = MigrationProcessType.Installation, bool commitVersionOnly = false);
        void ApplyDownMigrations(Assembly assembly);
    }

    /// <summary>Runs an assembly's NopMigrations on FluentMigrator's runner, each built with its constructor's services.</summary>
    public class MigrationManager(IServiceProvider serviceProvider, IMigrationRunner migrationRunner,
        IMigrationRunnerConventions conventions) : IMigrationManager
    {
        private MigrationRunner Runner => (MigrationRunner)migrationRunner;

        private IEnumerable<IMigrationInfo> GetMigrations(Assembly assembly, MigrationProcessType processType)
        {
            Runner.VersionLoader.LoadVersionInfo();
            return assembly.GetTypes()
                .Select(type => (type, attribute: type.GetCustomAttribute<NopMigrationAttribute>()))
                .Where(m => typeof(IMigration).IsAssignableFrom(m.type) && m.attribute is not null && (processType == MigrationProcessType.NoMatter
                    || m.attribute.TargetMigrationProcess == MigrationProcessType.NoMatter || m.attribute.TargetMigrationProcess == processType))
                .OrderBy(m => m.attribute!.Version)
                .Select(m => conventions.GetMigrationInfoForMigration((IMigration)ActivatorUtilities.CreateInstance(serviceProvider, m.type)));
        }

        public void ApplyUpMigrations(Assembly assembly, MigrationProcessType migrationProcessType = MigrationProcessType.Installation, bool commitVersionOnly = false)
        {
            foreach (var migration in GetMigrations(assembly, migrationProcessType).ToList())
            {
                if (Runner.VersionLoader.VersionInfo.HasAppliedMigration(migration.Version))
                    continue;

                if (commitVersionOnly)
                    Runner.VersionLoader.UpdateVersionInfo(migration.Version, migration.Description);
                else
                    Runner.ApplyMigrationUp(migration, true);
            }
        }

        public void ApplyDownMigrations(Assembly assembly)
        {
            foreach (var migration in GetMigrations(assembly, MigrationProcessType.NoMatter).Reverse().ToList())
            {
                if (Runner.VersionLoader.VersionInfo.HasAppliedMigration(migration.Version))
                    Runner.ApplyMigrationDown(migration, true);
            }
        }
    }
}

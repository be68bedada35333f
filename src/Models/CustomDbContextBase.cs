/*
 * Base EF Core context that either builds its provider and connection from a setting name or
 * accepts prebuilt options, and adds helpers for explicit loading, change-state queries, raw SQL,
 * renaming and deleting. Subclasses register entity types for per-type counters that start at
 * int.MinValue, hand out consecutive values through GetIndexValue, and are reset only after a
 * successful save. Both save overrides first mark the Id of every added IKeyData entry as
 * temporary, and clear that mark again if the save throws.
 */
using IDEA.CommonModels;
using IDEA.CommonModels.Interfaces;
using IDEA.Settings.Database;

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

using IDEA.Databases.Interfaces;


namespace IDEA.Databases.Models
{
	public abstract class CustomDbContextBase : DbContext, IDbContextBase
	{
		/// <summary>
		/// Empty when no assembly was given, which makes OnConfiguring skip the MigrationsAssembly
		/// call.
		/// </summary>
		protected readonly string _migrationAssembly;

		public readonly DatabaseServerType DBType;
		/// <summary>
		/// Counter per registered type, holding the next value GetIndexValue will return.
		/// </summary>
		protected Dictionary<Type, int> _indexesDic;

		protected abstract string ConnSettingName
		{
			get;
		}
		/// <summary>
		/// Resolved through the shared connections manager on every access; empty when the subclass
		/// gives no setting name.
		/// </summary>
		protected string ConnString
		{
			get
			{
				if (!string.IsNullOrEmpty(ConnSettingName))
					return GetConnectionString(ConnSettingName);
				return string.Empty;
			}
		}
		/// <summary>
		/// Null when built by the constructor without options, which is what allows OnConfiguring
		/// to set up the provider itself.
		/// </summary>
		protected DbContextOptions Options
		{
			get;
		}
		/// <summary>
		/// Replaced as a whole when set; by default it maps to this context's own settings.
		/// </summary>
		public IDbConfigurationManager Configuration
		{
			get;
			set;
		}

		public CustomDbContextBase(DatabaseServerType dbType, string migrationAssembly) : base()
		{
			DBType = dbType;
			_migrationAssembly = (migrationAssembly ?? string.Empty);
			Initialize();
		}

		public CustomDbContextBase(DbContextOptions options, DatabaseServerType dbType,
			string migrationAssembly = null) : base(options)
		{
			if (options == null)
				throw new ArgumentNullException(nameof(options));

			Options = options;
			DBType = dbType;
			_migrationAssembly = (migrationAssembly ?? string.Empty);
			Initialize();
		}

		/// <summary>
		/// Both constructors call this, so every instance starts with no registered index types and
		/// a configuration manager bound to itself.
		/// </summary>
		private void Initialize()
		{
			_indexesDic = new Dictionary<Type, int>();
			Configuration = new DbConfigurationManager(this);
		}

		protected static string GetConnectionString(string connName)
		{
			return DatabaseConnectionsManager.Instance.GetConnectionString(connName);
		}

		/// <summary>
		/// Acts only when no options were injected and a connection string resolves; otherwise the
		/// builder is left as given.
		/// </summary>
		protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
		{
			if (IsConnectionStringConfigurable())
			{
				switch (DBType)
				{
					case DatabaseServerType.MySql:
						if (string.IsNullOrEmpty(_migrationAssembly))
							optionsBuilder.UseMySQL(ConnString);
						else
							optionsBuilder.UseMySQL(ConnString, options => options.MigrationsAssembly(_migrationAssembly));
						break;
					case DatabaseServerType.MicrosoftSql:
						if (string.IsNullOrEmpty(_migrationAssembly))
							optionsBuilder.UseSqlServer(ConnString);
						else
							optionsBuilder.UseSqlServer(ConnString, options => options.MigrationsAssembly(_migrationAssembly));
						break;
				}
			}
		}

		private bool IsConnectionStringConfigurable()
		{
			return (Options is null) && !string.IsNullOrEmpty(ConnString);
		}

		public void LoadCollection<TEntity, TProperty>(TEntity entity,
			Expression<Func<TEntity, IEnumerable<TProperty>>> propertyExpression)
			where TEntity : class
			where TProperty : class
		{
			Entry(entity).Collection<TProperty>(propertyExpression).Load();
		}


		/* INDEXES RELATED FUNCTIONS */

		protected void RegisterIndexTypes(IEnumerable<Type> types)
		{
			if (types is null || !types.Any())
				return;

			foreach (Type type in types)
				RegisterIndexType(type);
		}

		/// <summary>
		/// Registering the same type twice throws; a new type starts at int.MinValue.
		/// </summary>
		protected void RegisterIndexType(Type type)
		{
			if (type == null)
				throw new ArgumentNullException(nameof(type));

			if (_indexesDic.ContainsKey(type))
				throw new ArgumentException($"Cannot register index. Type {type} is already present on the type dictionary.");

			_indexesDic.Add(type, int.MinValue);
		}

		/// <summary>
		/// Returns the current counter and, by default, advances it afterwards. With a fresh
		/// counter, the first call returns int.MinValue and the next returns int.MinValue + 1. Pass
		/// false to read the value without advancing it.
		/// </summary>
		protected int GetIndexValue<T>(bool increaseValue = true)
			where T : class
		{
			Type type = typeof(T);
			if (!_indexesDic.ContainsKey(type))
				throw new ArgumentException($"Type {type} is not present on the type dictionary.");

			int idx = _indexesDic[type];
			if (increaseValue)
				IncreaseIndexValue<T>();

			return idx;
		}

		protected void IncreaseIndexValue<T>(int delta = 1)
			where T : class
		{
			Type type = typeof(T);
			if (!_indexesDic.ContainsKey(type))
				throw new ArgumentException($"Type {type} is not present on the type dictionary.");

			_indexesDic[type] += delta;
		}

		
		/* SAVE CHANGES FUNCTIONS */

		public override int SaveChanges()
		{
			// Marking added Ids as temporary before the base save, and clearing the mark on
			// failure, leaves those entries as they were if the save throws. Counters are reset
			// only on success.
			try
			{
				SetAddedIdsTemporaryState(true);
				return SaveChangesAndReinitialize();
			}
			catch (Exception)
			{
				SetAddedIdsTemporaryState(false);
				throw;
			}
		}

		public override async Task<int> SaveChangesAsync(CancellationToken cancellationToken = new CancellationToken())
		{
			try
			{
				SetAddedIdsTemporaryState(true);
				int changes = await base.SaveChangesAsync(cancellationToken);
				ReinitializeIdxCounters();
				return changes;
			}
			catch (Exception)
			{
				SetAddedIdsTemporaryState(false);
				throw;
			}
		}

		private int SaveChangesAndReinitialize()
		{
			var changes = base.SaveChanges();
			ReinitializeIdxCounters();

			return changes;
		}

		/// <summary>
		/// Sets the IsTemporary flag of the Id property on each IKeyData entry currently in the
		/// Added state; other entries are untouched.
		/// </summary>
		protected void SetAddedIdsTemporaryState(bool isTemporary)
		{
			IEnumerable<EntityEntry<IKeyData>> keyElements = GetAddedKeyElements(ChangeTracker);
			foreach (var element in keyElements)
				element.Property(e => e.Id).IsTemporary = isTemporary;
		}

		protected static IEnumerable<EntityEntry<IKeyData>> GetAddedKeyElements(ChangeTracker changeTracker)
			=> changeTracker.Entries<IKeyData>().Where(e => e.State == EntityState.Added);

		/// <summary>
		/// The keys are copied to a list first, because assigning through the indexer while
		/// enumerating Keys would invalidate the enumerator.
		/// </summary>
		protected virtual void ReinitializeIdxCounters()
		{
			foreach (Type key in _indexesDic.Keys.ToList())
				_indexesDic[key] = int.MinValue;
		}
		
		/* CHANGE TRACKING FUNCTIONS */

		public void SetStateAsModified(object entry)
		{
			if (entry is null)
				throw new ArgumentNullException(nameof(entry));
			Entry(entry).State = EntityState.Modified;
		}

		public bool IsNewEntity(object entry)
		{
			if (entry is null)
				throw new ArgumentNullException(nameof(entry));

			return Entry(entry).State == EntityState.Added;
		}
		
		// Helper function to generate the list of ElementTrackers, for validating list elements
		public IEnumerable<ElementTracker<TEntity>> GetElementTrackerSet<TEntity>(
			Func<EntityEntry<TEntity>, bool> initialFilter = null)
			where TEntity : class
		{
			// The query is deferred, so the tracker is read only when the result is enumerated.
			// Without a filter, every tracked entry of TEntity is included.
			return ChangeTracker.Entries<TEntity>()
				.Where(initialFilter ?? (e => true))
				.Select(ToElementTracker<TEntity>());
		}

		private static Func<EntityEntry<TEntity>, ElementTracker<TEntity>> ToElementTracker<TEntity>() where TEntity : class
		{
			return entity => new ElementTracker<TEntity>(entity.Entity,
				EntityStateToElementState(entity.State), GetOriginalValues(entity, entity.State));
		}

		/// <summary>
		/// Added entries have no stored snapshot, so they get null instead.
		/// </summary>
		private static TEntity GetOriginalValues<TEntity>(EntityEntry<TEntity> entity, EntityState efState)
			where TEntity : class
		{
			if (efState == EntityState.Added)
				return null;

			return entity.OriginalValues.ToObject() as TEntity;
		}

		/// <summary>
		/// Detached and Unchanged both map to Unchanged.
		/// </summary>
		private static ElementState EntityStateToElementState(EntityState efState)
		{
			return
				efState == EntityState.Added ? ElementState.New :
				efState == EntityState.Modified ? ElementState.Modified :
				efState == EntityState.Deleted ? ElementState.Deleted : ElementState.Unchanged;
		}
		
		
		/* DATABASE SET VALIDATION FUNCTIONS */

		protected static void ValidateNameStringContent<TContent>(string name)
			where TContent : class
		{
			if (string.IsNullOrWhiteSpace(name))
			{
				var message = $"Could not create \"{typeof(TContent).Name}\". " +
							 $"'{nameof(name)}' cannot be null or whitespace.";
				throw new ArgumentException(message, nameof(name));
			}
		}

		public List<TEntity> GetDatabaseSet<TEntity>() where TEntity : class
		{
			return this.Set<TEntity>().ToList();
		}

		public TEntity GetDatabaseSavedState<TEntity>(TEntity entry) where TEntity : class
		{
			if (entry is null)
				throw new ArgumentNullException(nameof(entry));
			
			// Builds a new object from the values EF recorded as original, not from the current
			// in-memory ones.
			return Entry(entry)?.OriginalValues?.ToObject() as TEntity;
		}

		public async Task ExecuteSQLRawAsync(string sql)
		{
			await Database.ExecuteSqlRawAsync(sql);
		}

		public void ExecuteSQLRaw(string sql)
		{
			Database.ExecuteSqlRaw(sql);
		}

		public virtual async Task<bool> RenameItem<TKeyNameData>(
			TKeyNameData keyNameData, string newName, bool useLocalSet = false) 
			where TKeyNameData : class, IKeyData, INameData
		{
			if (keyNameData is null)
				throw new ArgumentNullException(nameof(keyNameData));
			if (string.IsNullOrWhiteSpace(newName))
				throw new ArgumentException($"'{nameof(newName)}' cannot be null or whitespace.", nameof(newName));

			// The whole set is loaded first, so that FindAsync resolves from the tracker and Local
			// holds every row when useLocalSet is true.
			await Set<TKeyNameData>().LoadAsync();
			var currentElem = await FindAsync<TKeyNameData>(keyNameData.Id);

			if (currentElem is null)
				return false;

			currentElem.Name = newName.Trim(); // Considers cleaned name

			// The element itself is excluded by Id below. Deleted items are dropped only when the
			// passed item implements IDeleteable.
			IEnumerable<TKeyNameData> set = useLocalSet ? Set<TKeyNameData>().Local : Set<TKeyNameData>();
			if (keyNameData is IDeleteable)
				set = set.Cast<IDeleteable>().Where(d => !d.IsDeleted).Cast<TKeyNameData>();

			set.Where(k => !(k.Id == keyNameData.Id)).SetValidName(currentElem);
			// When the caller passed a copy rather than the tracked instance, the final name is
			// copied back so that both agree.
			if (!ReferenceEquals(currentElem, keyNameData))
				keyNameData.Name = currentElem.Name;

			return true;
		}

		public virtual Task<bool> DeleteItem(object item)
		{
			// Remove marks a tracked entity as Deleted, but it detaches a newly added one, so the
			// result is false in that case.
			return Task.FromResult(Remove(item).State == EntityState.Deleted);
		}

		/// <summary>
		/// Stops at the first item that does not end up Deleted, and items removed before it stay
		/// removed in the tracker. An empty list returns true.
		/// </summary>
		public async Task<bool> DeleteItems(IEnumerable<object> items)
		{
			foreach (var obj in items)
			{
				if (!(await DeleteItem(obj)))
					return false;
			}

			return true;
		}
	}
}

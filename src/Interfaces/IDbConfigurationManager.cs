namespace IDEA.Databases.Interfaces
{
	/// <summary>
	/// Configuration switches for a database context, grouped into enhanced behaviours and
	/// validation.
	/// </summary>
	public interface IDbConfigurationManager
	{
		#region Enhanced Configuration Behaviors
		/// <summary>
		/// Gets or set a value that specifies whether or not an explicit transaction should be created when executing
		/// a database function or command without having a transaction present already.
		/// </summary>
		/// <value>
		/// <see langword="true" /> to create an explicit transaction upon execution of database functions or commands
		/// without an active transaction; otherwise, <see langword="false" />.
		/// </value>
		bool EnsureTransactionsForFunctionsAndCommands { get; set; }

		/// <summary>
		/// Gets or sets a value that specifies whether the context will use lazy loading of navigation properties.
		/// </summary>
		bool LazyLoadingEnabled { get; set; }

		/// <summary>
		/// Gets or sets whether the context creates proxy instances for entities.
		/// </summary>
		bool ProxyCreationEnabled { get; set; }

		/// <summary>
		/// Gets or sets a value that specifies whether queries will use or not database null semantics.
		/// </summary>
		bool UseDatabaseNullSemantics { get; set; }
		
		/// <summary>
		/// Gets or sets a value that allows disable or enable the simplification of expressions for filters over entity whose
		/// projection contains user custom functions.
		/// </summary>
		bool DisableFilterOverProjectionSimplificationForCustomFunctions { get; set; }
		#endregion

		#region Validation
		/// <summary>
		/// Gets or sets a value that specifies whether or not automatic change detection is enabled.
		/// </summary>
		bool AutoDetectChangesEnabled { get; set; }

		/// <summary>
		/// Gets or sets whether entities are validated when changes are saved.
		/// </summary>
		bool ValidateOnSaveEnabled { get; set; }
		#endregion
	}
}

using IDEA.Databases.Interfaces;

using Microsoft.EntityFrameworkCore;

namespace IDEA.Databases.Models
{
	/// <summary>
	/// The configuration switches of a context, mapped to its ChangeTracker and Database settings.
	/// EF Core has no run-time switch for proxy creation, null semantics, filter simplification or
	/// validation on save, so those keep the value they are given.
	/// </summary>
	public class DbConfigurationManager : IDbConfigurationManager
	{
		private readonly DbContext _context;

		public DbConfigurationManager(DbContext context)
		{
			_context = context;
		}

		public bool EnsureTransactionsForFunctionsAndCommands
		{
			get => _context.Database.AutoTransactionBehavior != AutoTransactionBehavior.Never;
			set => _context.Database.AutoTransactionBehavior = value ? AutoTransactionBehavior.WhenNeeded : AutoTransactionBehavior.Never;
		}

		public bool LazyLoadingEnabled
		{
			get => _context.ChangeTracker.LazyLoadingEnabled;
			set => _context.ChangeTracker.LazyLoadingEnabled = value;
		}

		public bool ProxyCreationEnabled { get; set; }

		public bool UseDatabaseNullSemantics { get; set; }

		public bool DisableFilterOverProjectionSimplificationForCustomFunctions { get; set; }

		public bool AutoDetectChangesEnabled
		{
			get => _context.ChangeTracker.AutoDetectChangesEnabled;
			set => _context.ChangeTracker.AutoDetectChangesEnabled = value;
		}

		public bool ValidateOnSaveEnabled { get; set; }
	}
}

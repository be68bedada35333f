/*
 * Supplies the test fixtures: a Folder entity, a TestContext on top of ExampleContext with a
 * selectable setting name and the index calls made public, two script migrations, and a base class
 * that recreates the schema for each test. Parallelization is turned off for the assembly, so no
 * two tests run at once against the shared database.
 */
using IDEA.Databases.Example;
using IDEA.Databases.Migrations;
using IDEA.Databases.Models;

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

using System;
using System.Collections.Generic;

using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IDEA.Databases.Tests
{
	public class Folder
	{
		public int Id { get; set; }

		public string Name { get; set; }

		public ICollection<Item> Items { get; set; }
	}

	/// <summary>
	/// The example's context on the "IdeaTests" setting, with the protected index calls opened.
	/// </summary>
	public class TestContext : ExampleContext
	{
		/// <summary>
		/// Field initializers run before the base constructor, so ConnSettingName returns IdeaTests
		/// from the start; the first constructor then replaces it with its argument, and the
		/// options constructor keeps it.
		/// </summary>
		private readonly string _connSettingName = "IdeaTests";

		protected override string ConnSettingName => _connSettingName;

		public DbSet<Folder> Folders { get; set; }

		public TestContext(DatabaseServerType dbType = DatabaseServerType.MySql, string connSettingName = "IdeaTests") : base(dbType)
		{
			_connSettingName = connSettingName;
		}

		public TestContext(DbContextOptions options) : base(options)
		{
		}

		/// <summary>
		/// These new members hide the protected base methods with public ones that forward to them,
		/// so tests can call them directly.
		/// </summary>
		public new int GetIndexValue<T>(bool increaseValue = true) where T : class => base.GetIndexValue<T>(increaseValue);

		public new void IncreaseIndexValue<T>(int delta) where T : class => base.IncreaseIndexValue<T>(delta);

		public new void RegisterIndexType(Type type) => base.RegisterIndexType(type);

		public new void RegisterIndexTypes(IEnumerable<Type> types) => base.RegisterIndexTypes(types);
	}

	/// <summary>
	/// The attributes tie this migration to TestContext, so Migrate on that context finds and
	/// applies it.
	/// </summary>
	[DbContext(typeof(TestContext))]
	[Migration("1_Script")]
	public class ScriptMigration : SqlScriptMigration
	{
		public override string SqlContent => "CREATE TABLE Scripted (Id INTEGER)";
	}

	/// <summary>
	/// Without those attributes this migration is built only by hand, to check that an empty script
	/// is refused.
	/// </summary>
	public class EmptyScriptMigration : SqlScriptMigration
	{
		public override string SqlContent => "";
	}

	/// <summary>
	/// Gives each test a fresh schema on the MariaDB that .ci/run starts.
	/// </summary>
	public abstract class DatabaseTests : IDisposable
	{
		protected readonly TestContext _context = new TestContext();

		protected DatabaseTests()
		{
			// Dropping and recreating the schema gives each test empty tables, so database ids
			// start from 1.
			_context.Database.EnsureDeleted();
			_context.Database.EnsureCreated();
		}

		public void Dispose()
		{
			_context.Dispose();
		}
	}
}

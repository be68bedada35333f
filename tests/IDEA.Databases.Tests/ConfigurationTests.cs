/*
 * Checks how a context picks its provider and connection string, that migrations built from SQL
 * scripts run, how the per-type index counters count, and that the configuration switches write
 * through to the EF Core ChangeTracker and Database settings. Each test builds its own TestContext
 * and disposes it.
 */
using IDEA.Databases.Example;
using IDEA.Databases.Interfaces;
using IDEA.Databases.Models;
using IDEA.Settings.Database;

using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;

using System;
using System.Linq;

using Xunit;

namespace IDEA.Databases.Tests
{
	public class ConfigurationTests
	{
		[Fact]
		public void MicrosoftSqlSettingConfiguresSqlServer()
		{
			using (var context = new TestContext(DatabaseServerType.MicrosoftSql))
			{
				Assert.Equal("Microsoft.EntityFrameworkCore.SqlServer", context.Database.ProviderName);
				// The context's connection string must match the one the settings manager resolves
				// for TestContext's default setting name.
				Assert.Equal(DatabaseConnectionsManager.Instance.GetConnectionString("IdeaTests"), context.Database.GetConnectionString());
			}
		}

		[Theory]
		[InlineData("")]
		[InlineData("Unknown")]
		public void EmptyOrUnknownSettingLeavesProviderUnconfigured(string connSettingName)
		{
			// The constructor does not throw for an empty or unknown name; only the first query
			// fails, with InvalidOperationException, because no provider was configured.
			using (var context = new TestContext(DatabaseServerType.MySql, connSettingName))
				Assert.Throws<InvalidOperationException>(() => context.Items.Count());
		}

		[Fact]
		public void OptionsGiveTheProviderAndMigrateRunsScripts()
		{
			// Null options are refused at construction with ArgumentNullException.
			Assert.Throws<ArgumentNullException>(() => new TestContext((DbContextOptions)null));

			using (var connection = new SqliteConnection("Data Source=:memory:"))
			{
				// An in-memory SQLite database lives only while its connection is open, so the
				// connection is opened before the options take it and stays open through Migrate.
				connection.Open();
				var options = new DbContextOptionsBuilder<TestContext>().UseSqlite(connection).Options;
				using (var context = new TestContext(options))
				{
					Assert.Equal("Microsoft.EntityFrameworkCore.Sqlite", context.Database.ProviderName);
					context.Database.Migrate();
					// Migrate applies ScriptMigration, whose script creates the Scripted table;
					// this DROP only succeeds if that table exists, so it proves the script ran.
					context.ExecuteSQLRaw("DROP TABLE Scripted");
				}
			}

			// A migration with an empty script throws InvalidOperationException as soon as its
			// operations are read.
			Assert.Throws<InvalidOperationException>(() => new EmptyScriptMigration().UpOperations);
		}

		[Fact]
		public void IndexCountersStartAtMinValueAndCount()
		{
			using (var context = new TestContext())
			{
				// Passing false reads the counter without advancing it, so the next call still
				// returns int.MinValue, and each later call returns one more.
				Assert.Equal(int.MinValue, context.GetIndexValue<Item>(false));
				Assert.Equal(int.MinValue, context.GetIndexValue<Item>());
				Assert.Equal(int.MinValue + 1, context.GetIndexValue<Item>());
				context.IncreaseIndexValue<Item>(5);
				// Two reads left the counter at MinValue + 2; adding 5 makes the next read
				// MinValue + 7.
				Assert.Equal(int.MinValue + 7, context.GetIndexValue<Item>());

				// Registering a type twice throws; Folder was never registered, so reading or
				// increasing its counter throws as well, while a null list of types is accepted.
				Assert.Throws<ArgumentException>(() => context.RegisterIndexType(typeof(Item)));
				Assert.Throws<ArgumentException>(() => context.GetIndexValue<Folder>());
				Assert.Throws<ArgumentException>(() => context.IncreaseIndexValue<Folder>(1));
				context.RegisterIndexTypes(null);
			}
		}

		[Fact]
		public void ConfigurationSwitchesChangeTheContext()
		{
			using (var context = new TestContext())
			{
				IDbConfigurationManager configuration = ((IDbContextBase)context).Configuration;
				Assert.True(configuration.AutoDetectChangesEnabled && configuration.LazyLoadingEnabled);
				configuration.AutoDetectChangesEnabled = false;
				configuration.LazyLoadingEnabled = false;
				configuration.EnsureTransactionsForFunctionsAndCommands = false;
				Assert.False(context.ChangeTracker.AutoDetectChangesEnabled || context.ChangeTracker.LazyLoadingEnabled);
				// Turning the transaction switch off sets AutoTransactionBehavior to Never, and
				// turning it on sets WhenNeeded, so the getter reports true for any value but
				// Never.
				Assert.Equal(AutoTransactionBehavior.Never, context.Database.AutoTransactionBehavior);
				Assert.False(configuration.AutoDetectChangesEnabled || configuration.LazyLoadingEnabled
					|| configuration.EnsureTransactionsForFunctionsAndCommands);

				configuration.EnsureTransactionsForFunctionsAndCommands = true;
				Assert.Equal(AutoTransactionBehavior.WhenNeeded, context.Database.AutoTransactionBehavior);
				Assert.True(configuration.EnsureTransactionsForFunctionsAndCommands);
			}
		}
	}
}

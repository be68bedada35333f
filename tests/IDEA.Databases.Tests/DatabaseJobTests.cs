/*
 * Runs the example context's jobs against a database schema that DatabaseTests recreates for each
 * test: saving, id and counter handling, change tracking, raw SQL, renaming, deleting, collection
 * loading and adding. Saved adds an item through AddItem and saves it at once, so most tests start
 * from rows that already carry database ids. Tests that need a second view of the database open
 * another TestContext on the same setting.
 */
using IDEA.CommonModels;
using IDEA.Databases.Example;
using IDEA.Databases.Interfaces;
using IDEA.Databases.Models;

using Microsoft.EntityFrameworkCore;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Xunit;

namespace IDEA.Databases.Tests
{
	public class DatabaseJobTests : DatabaseTests
	{
		/// <summary>
		/// By the tests below, the first argument says whether to add to the context and the second
		/// whether to validate, so this adds without validating and lets a null name reach the
		/// save.
		/// </summary>
		private static readonly DbNameAddConditions NoValidation = new DbNameAddConditions(true, false);

		private Item Saved(string name, bool isDeleted = false)
		{
			Item item = _context.AddItem(name);
			// The flag is set before saving, so the row is stored already marked as deleted.
			item.IsDeleted = isDeleted;
			_context.SaveChanges();
			return item;
		}

		[Fact]
		public void MySqlSettingConnectsAndCreatesTheSchema()
		{
			Assert.Equal("MySql.EntityFrameworkCore", _context.Database.ProviderName);
			Assert.Empty(_context.GetDatabaseSet<Item>());
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public async Task SaveGivesDatabaseIdsAndResetsCounters(bool async)
		{
			Item first = _context.AddItem("First");
			Item second = _context.AddItem("Second");
			Assert.Equal(2, async ? await _context.SaveChangesAsync() : _context.SaveChanges());

			// On the fresh schema the database gives ids 1 and 2, replacing the temporary counter
			// values.
			Assert.Equal(new[] { 1, 2 }, new[] { first.Id, second.Id });
			// After a successful save the Item counter reads int.MinValue again.
			Assert.Equal(int.MinValue, _context.GetIndexValue<Item>());
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public async Task FailedSaveKeepsLocalIdsAndCounters(bool async)
		{
			Item named = _context.AddItem("Named");
			// The null name passes AddItem but the name column is required, so the save fails with
			// DbUpdateException.
			Item unnamed = _context.AddItem(null, NoValidation);
			// Task.FromResult wraps the synchronous SaveChanges, so both cases go through the same
			// ThrowsAsync.
			await Assert.ThrowsAsync<DbUpdateException>(() => async ? _context.SaveChangesAsync() : Task.FromResult(_context.SaveChanges()));

			// After the failed save the ids stay as the counter gave them: MinValue for named and
			// MinValue + 1 for unnamed, and the counter goes on to MinValue + 2 instead of
			// restarting.
			Assert.False(_context.Entry(named).Property(i => i.Id).IsTemporary);
			Assert.Equal(int.MinValue + 1, unnamed.Id);
			Assert.Equal(int.MinValue + 2, _context.AddItem("Next").Id);
		}

		[Fact]
		public void ChangeTrackingReportsStatesAndSavedValues()
		{
			Item unchanged = Saved("Unchanged");
			Item modified = Saved("Saved");
			Item deleted = Saved("Deleted");
			Item added = _context.AddItem("Added");
			Assert.True(_context.IsNewEntity(added));
			Assert.False(_context.IsNewEntity(unchanged));

			modified.Name = "Changed";
			// GetDatabaseSavedState returns the values as last saved, not the name changed in
			// memory.
			Assert.Equal("Saved", _context.GetDatabaseSavedState(modified).Name);
			_context.Remove(deleted);
			_context.SetStateAsModified(unchanged);
			Assert.Equal(EntityState.Modified, _context.Entry(unchanged).State);
			// Forcing Modified is checked and then undone, so the trackers below still see this
			// item as Unchanged.
			_context.Entry(unchanged).State = EntityState.Unchanged;
			Assert.Throws<ArgumentNullException>(() => _context.GetDatabaseSavedState<Item>(null));

			// Trackers are keyed by element; an added item has no original values, a modified one
			// keeps the saved name, and the EF states Unchanged, Modified, Deleted and Added map
			// to Unchanged, Modified, Deleted and New.
			var trackers = _context.GetElementTrackerSet<Item>().ToDictionary(t => t.Element);
			Assert.Null(trackers[added].OriginalElement);
			Assert.Equal("Saved", trackers[modified].OriginalElement.Name);
			Assert.Equal(
				new[] { ElementState.Unchanged, ElementState.Modified, ElementState.Deleted, ElementState.New },
				new[] { unchanged, modified, deleted, added }.Select(i => trackers[i].State));
			// The filter receives EF Core entries, so only the item in the Added state passes.
			Assert.Same(added, _context.GetElementTrackerSet<Item>(e => e.State == EntityState.Added).Single().Element);
		}

		[Fact]
		public async Task RawSqlReachesTheDatabase()
		{
			Saved("Raw");
			// The update runs in the database, not on the tracked item, so a second context is
			// used to read the flipped flag.
			await _context.ExecuteSQLRawAsync("UPDATE Items SET IsDeleted = NOT IsDeleted");
			using (var other = new TestContext())
				Assert.True(other.GetDatabaseSet<Item>().Single().IsDeleted);

			_context.ExecuteSQLRaw("DELETE FROM Items");
			Assert.Empty(_context.GetDatabaseSet<Item>());
		}

		[Fact]
		public async Task RenameTrimsAndTakesTheFirstFreeSuffix()
		{
			Saved("Alpha");
			Saved("alpha (2)");
			Saved("Alpha (3)", true);
			Item beta = Saved("Beta");

			// The name trims to Alpha; Alpha and, ignoring case, Alpha (2) are taken, while the
			// Alpha (3) row is marked deleted and does not count, so beta becomes Alpha (3).
			Assert.True(await _context.RenameItem(beta, "  Alpha "));
			Assert.Equal("Alpha (3)", beta.Name);
		}

		[Fact]
		public async Task RenameSeesUnsavedItemsOnlyInTheLocalSet()
		{
			Item beta = Saved("Beta");
			_context.AddItem("Gamma");

			// With the third argument true the unsaved Gamma in the local set counts, giving Gamma
			// (2); without it only saved rows count, so Gamma is free.
			await _context.RenameItem(beta, "Gamma", true);
			Assert.Equal("Gamma (2)", beta.Name);
			await _context.RenameItem(beta, "Gamma");
			Assert.Equal("Gamma", beta.Name);
		}

		[Fact]
		public async Task RenameRefusesBadArgumentsAndUpdatesAnotherInstance()
		{
			Saved("Alpha");
			Item beta = Saved("Beta");
			// An item whose id matches no row gives false instead of throwing; a blank name throws
			// ArgumentException and a null item ArgumentNullException.
			Assert.False(await _context.RenameItem(new Item { Id = 99 }, "Name"));
			await Assert.ThrowsAsync<ArgumentException>(() => _context.RenameItem(beta, " "));
			await Assert.ThrowsAsync<ArgumentNullException>(() => _context.RenameItem<Item>(null, "Name"));

			// The copy carries only beta's id; the second context finds the row by id, sees Alpha
			// taken and writes Alpha (2) onto the instance it was given.
			var copy = new Item { Id = beta.Id };
			using (var other = new TestContext())
				Assert.True(await other.RenameItem(copy, "Alpha"));
			Assert.Equal("Alpha (2)", copy.Name);
		}

		[Fact]
		public async Task DeleteMarksItemsAndStopsAtAnAddedOne()
		{
			Item first = Saved("First");
			Item second = Saved("Second");
			Item added = _context.AddItem("Added");

			Assert.True(await _context.DeleteItem(first));
			Assert.Equal(EntityState.Deleted, _context.Entry(first).State);
			// DeleteItems returns false at the added item and leaves second, which comes after it,
			// Unchanged.
			Assert.False(await _context.DeleteItems(new object[] { added, second }));
			Assert.Equal(EntityState.Unchanged, _context.Entry(second).State);
		}

		[Fact]
		public void LoadCollectionLoadsATrackedEntitysItems()
		{
			// The items reach the database through the folder's collection and are saved together
			// with it.
			_context.Folders.Add(new Folder { Name = "Folder", Items = new List<Item> { _context.AddItem("One"), _context.AddItem("Two") } });
			_context.SaveChanges();

			using (var other = new TestContext())
			{
				// A fresh context loads the folder without its items; LoadCollection then fills
				// the collection from the database.
				Folder folder = other.Folders.Single();
				((IDbContextBase)other).LoadCollection(folder, f => f.Items);
				Assert.Equal(2, folder.Items.Count);
			}
		}

		[Fact]
		public void AddValidatesTheNameAndCanLeaveTheEntityUntracked()
		{
			Assert.Throws<ArgumentException>(() => _context.AddItem(" "));
			Item item = _context.AddItem("Loose", new DbNameAddConditions(false, true));
			// With adding turned off the item is created but left untracked.
			Assert.Equal(EntityState.Detached, _context.Entry(item).State);
		}
	}
}

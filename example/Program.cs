using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace IDEA.Databases.Example
{
	public static class Program
	{
		/// <summary>
		/// Adds the names given on the command line, saves them, renames the second item to the
		/// first one's name, deletes the first and lists what the database holds.
		/// </summary>
		public static async Task Main(string[] args)
		{
			using (var context = new ExampleContext())
			{
				// Each run starts from a fresh schema.
				context.Database.EnsureDeleted();
				context.Database.EnsureCreated();

				var items = new List<Item>();
				foreach (string name in args)
				{
					try
					{
						Item item = context.AddItem(name);
						items.Add(item);
						Console.WriteLine($"Added \"{item.Name}\" with temporary id {item.Id}");
					}
					catch (ArgumentException e)
					{
						Console.WriteLine($"Refused: {e.Message}");
					}
				}

				context.SaveChanges();
				foreach (Item item in items)
					Console.WriteLine($"Saved \"{item.Name}\" with database id {item.Id}");

				if (items.Count > 1)
				{
					await context.RenameItem(items[1], items[0].Name);
					Console.WriteLine($"Renamed item {items[1].Id} to \"{items[0].Name}\": it is now \"{items[1].Name}\"");
					await context.DeleteItem(items[0]);
					context.SaveChanges();
					Console.WriteLine($"Deleted item {items[0].Id}");
				}

				Console.WriteLine("The database holds:");
				foreach (Item item in context.GetDatabaseSet<Item>())
					Console.WriteLine($"  {item.Id}: {item.Name}");
			}
		}
	}
}

using IDEA.Databases.Models;

using Microsoft.EntityFrameworkCore;

namespace IDEA.Databases.Example
{
	/// <summary>
	/// A context on the MySQL server named by the "Example" connection setting.
	/// </summary>
	public class ExampleContext : CustomDbContextBase
	{
		protected override string ConnSettingName => "Example";

		public DbSet<Item> Items { get; set; }

		public ExampleContext(DatabaseServerType dbType = DatabaseServerType.MySql) : base(dbType, null)
		{
			RegisterIndexType(typeof(Item));
		}

		public ExampleContext(DbContextOptions options) : base(options, DatabaseServerType.MySql)
		{
			RegisterIndexType(typeof(Item));
		}

		/// <summary>
		/// Creates an item with a temporary id from the index counter; the database gives the real
		/// one on save.
		/// </summary>
		public Item AddItem(string name, DbNameAddConditions conditions = null)
		{
			conditions = conditions ?? DbNameAddConditions.DefaultConditions;
			if (conditions.ValidateName)
				ValidateNameStringContent<Item>(name);

			var item = new Item { Id = GetIndexValue<Item>(), Name = name };
			if (conditions.AddToDbContext)
				Items.Add(item);

			return item;
		}
	}
}

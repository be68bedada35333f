/*
 * Option objects passed when adding entities: one says whether to add them to the context, the
 * other also says whether to validate names. Both default instances enable every flag.
 */
namespace IDEA.Databases.Models
{
	public class DbAddConditions
	{
		public bool AddToDbContext { get; private set; }

		public static readonly DbAddConditions DefaultConditions = new DbAddConditions(true);

		public DbAddConditions(bool addToDbContext)
		{
			AddToDbContext = addToDbContext;
		}
	}

	public class DbNameAddConditions : DbAddConditions
	{
		public bool ValidateName { get; private set; }

		public new static readonly DbNameAddConditions DefaultConditions = new DbNameAddConditions(DbAddConditions.DefaultConditions.AddToDbContext, true);

		public DbNameAddConditions(bool addToDbContext, bool validateName) : base(addToDbContext)
		{
			ValidateName = validateName;
		}
	}
}

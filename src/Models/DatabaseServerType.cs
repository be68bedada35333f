/*
 * Selects which provider OnConfiguring registers: MySQL or SQL Server.
 */
namespace IDEA.Databases.Models
{
	public enum DatabaseServerType
	{ 
		MySql,
		MicrosoftSql,
	}
}

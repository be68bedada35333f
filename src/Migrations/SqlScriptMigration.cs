/*
 * Base for migrations whose forward step runs a SQL script that a subclass supplies through
 * SqlContent. A null or empty script is logged and rejected, any failure while queuing it is
 * logged and rethrown, and the rollback step does nothing.
 */
using Microsoft.EntityFrameworkCore.Migrations;

using Serilog;

using System.Diagnostics.CodeAnalysis;

namespace IDEA.Databases.Migrations
{
	public abstract class SqlScriptMigration : Migration
	{
		public abstract string SqlContent
		{
			get;
		}

		protected override void Up([NotNull] MigrationBuilder migrationBuilder)
		{
			if (string.IsNullOrEmpty(SqlContent))
			{
				Log.Error("SQL script filepath is empty.");
				throw new System.InvalidOperationException("SQL script filepath is empty.");
			}

			try
			{
				migrationBuilder.Sql(SqlContent);
			}
			catch (System.Exception e)
			{
				Log.Error(e, "An error occured reading script: {ErrorMssg}", e.Message);
				throw;
			}
		}

		protected override void Down(MigrationBuilder migrationBuilder)
		{
		}
	}
}

using Microsoft.Extensions.Configuration;

using System;

namespace IDEA.Settings.Database
{
	/// <summary>
	/// Named connection strings from the ConnectionStrings section of appsettings.json in the
	/// program's folder, with environment variables (ConnectionStrings__NAME) over it.
	/// </summary>
	public class DatabaseConnectionsManager
	{
		private static readonly Lazy<DatabaseConnectionsManager> _instance =
			new Lazy<DatabaseConnectionsManager>(() => new DatabaseConnectionsManager());

		private readonly IConfiguration _configuration;

		public static DatabaseConnectionsManager Instance => _instance.Value;

		private DatabaseConnectionsManager()
		{
			_configuration = new ConfigurationBuilder()
				.SetBasePath(AppContext.BaseDirectory)
				.AddJsonFile("appsettings.json", optional: true)
				.AddEnvironmentVariables()
				.Build();
		}

		/// <summary>
		/// The connection string with that name, or null when there is none.
		/// </summary>
		public string GetConnectionString(string name)
		{
			return _configuration.GetConnectionString(name);
		}
	}
}

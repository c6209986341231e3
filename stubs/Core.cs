// Stand-in for the host platform's core library: only what the update step calls, over the host's
// SQLite database. The synchronizers only log each save.
using Common.Logging;
using Microsoft.Data.Sqlite;
using System;
using System.Data;
using Terrasoft.Core.DB;
using Terrasoft.Core.Process;

namespace Terrasoft.Core
{
	public interface IExecutor
	{
		void Execute(UserConnection userConnection);
	}

	public class UserConnection
	{
		private readonly string _databasePath;

		public UserConnection(string databasePath)
		{
			_databasePath = databasePath;
			ProcessSchemaManager = new ProcessSchemaManager(this);
		}

		public ProcessSchemaManager ProcessSchemaManager { get; }

		public DBExecutor EnsureDBConnection()
		{
			DBExecutor dbExecutor = new DBExecutor { ConnectionString = new SqliteConnectionStringBuilder { DataSource = _databasePath }.ToString() };
			dbExecutor.Open();
			return dbExecutor;
		}
	}

	public static class CoreApiContainer
	{
		public static object Resolve(Type type)
		{
			return Activator.CreateInstance(type);
		}
	}
}

namespace Terrasoft.Core.DB
{
	public class DBExecutor : SqliteConnection
	{
	}

	public class Select
	{
		private string _column;
		private string _table;

		public Select(UserConnection userConnection)
		{
		}

		public Select Column(string name)
		{
			_column = name;
			return this;
		}

		public Select From(string name)
		{
			_table = name;
			return this;
		}

		public IDataReader ExecuteReader(DBExecutor dbExecutor)
		{
			SqliteCommand command = dbExecutor.CreateCommand();
			command.CommandText = string.Format("SELECT \"{0}\" FROM \"{1}\"", _column, _table);
			return command.ExecuteReader();
		}
	}
}

namespace Terrasoft.Core.Process
{
	public class ProcessSchema
	{
		public string Name { get; set; }
	}

	public class ProcessSchemaManager
	{
		private readonly UserConnection _userConnection;

		public ProcessSchemaManager(UserConnection userConnection)
		{
			_userConnection = userConnection;
		}

		public ProcessSchema FindInstanceByUId(Guid uId)
		{
			using (DBExecutor dbExecutor = _userConnection.EnsureDBConnection())
			{
				SqliteCommand command = dbExecutor.CreateCommand();
				command.CommandText = "SELECT Name FROM SysSchema WHERE UId = $uId";
				command.Parameters.AddWithValue("$uId", uId.ToString());
				object name = command.ExecuteScalar();
				return name == null ? null : new ProcessSchema { Name = name.ToString() };
			}
		}
	}

	public class StartTimerInProcessMetaDataSynchronizer
	{
		public void SaveData(ProcessSchema processSchema)
		{
			LogManager.GetLogger("Operation").Info("Start timer metadata saved: " + processSchema.Name);
		}
	}

	public class SubProcessInProcessMetaDataSynchronizer
	{
		public void SaveData(ProcessSchema processSchema)
		{
			LogManager.GetLogger("Operation").Info("Subprocess metadata saved: " + processSchema.Name);
		}
	}
}

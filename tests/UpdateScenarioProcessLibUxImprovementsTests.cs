/*
 * Runs the update step on a throwaway SQLite file and judges what it saved from the Info messages
 * the stub synchronizers log. Execute seeds the tables, adds one extra listed UId and runs the
 * step. The tests expect a listed UId without a schema to be skipped, and text that is not a GUID
 * to throw.
 */
using Common.Logging;
using Common.Logging.Simple;
using Microsoft.Data.Sqlite;
using System;
using System.IO;
using System.Linq;
using Terrasoft.Core;
using Xunit;

namespace UpdateScenarioProcessLibUxImprovements.Tests
{
	public class UpdateScenarioProcessLibUxImprovementsTests
	{
		/// <summary>
		/// SysSchema is copied before $listedUId is inserted, so it holds only the two fixed UIds,
		/// named P1 and P2 from their rowids.
		/// </summary>
		private const string Tables = "CREATE TABLE VwProcessLib (UId TEXT); INSERT INTO VwProcessLib VALUES ('00000000-0000-0000-0000-000000000001'), ('00000000-0000-0000-0000-000000000002');"
			+ " CREATE TABLE SysSchema AS SELECT UId, 'P' || rowid AS Name FROM VwProcessLib; INSERT INTO VwProcessLib VALUES ($listedUId)";

		private static readonly CapturingLoggerFactoryAdapter _adapter = new CapturingLoggerFactoryAdapter();

		private static void Execute(string listedUId)
		{
			LogManager.Adapter = _adapter;
			// The adapter is static and shared by both tests, so each run clears earlier events.
			_adapter.Clear();
			string path = Path.GetTempFileName();
			using (SqliteConnection connection = new SqliteConnection("Data Source=" + path))
			{
				connection.Open();
				SqliteCommand command = connection.CreateCommand();
				command.CommandText = Tables;
				command.Parameters.AddWithValue("$listedUId", listedUId);
				command.ExecuteNonQuery();
			}
			new UpdateScenarioProcessLibUxImprovements().Execute(new UserConnection(path));
		}

		[Fact]
		public void SavesEachListedProcessWithASchemaAndSkipsTheRest()
		{
			Execute(Guid.NewGuid().ToString());
			Assert.Equal(new[] { "Start timer metadata saved: P1", "Subprocess metadata saved: P1", "Start timer metadata saved: P2", "Subprocess metadata saved: P2" },
				_adapter.LoggerEvents.Where(e => e.Level == LogLevel.Info).Select(e => e.RenderedMessage));
		}

		[Fact]
		public void NonGuidUIdThrowsBeforeAnyProcessIsSaved()
		{
			Assert.Throws<FormatException>(() => Execute("not a guid"));
			Assert.Empty(_adapter.LoggerEvents);
		}
	}
}

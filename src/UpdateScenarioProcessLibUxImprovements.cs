/*
 * Re-saves metadata for every process listed in the VwProcessLib view, using two process metadata
 * synchronizers from the core assembly. The synchronizer types and their Resolve and SaveData
 * methods are looked up by reflection once, before the loop. GetProcessUIds reads all UIds first.
 * Then each UId that resolves to a process schema is passed to the start-timer synchronizer and
 * then the subprocess synchronizer. A failure on one schema is logged as a warning and the loop
 * moves on.
 */
using Common.Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using Terrasoft.Core;
using Terrasoft.Core.DB;
using Terrasoft.Core.Process;

namespace UpdateScenarioProcessLibUxImprovements
{
	public class UpdateScenarioProcessLibUxImprovements : IExecutor
	{
		private static readonly ILog _log = LogManager.GetLogger("Operation");

		public void Execute(UserConnection userConnection)
		{
			Assembly coreAssembly = typeof(UserConnection).Assembly;
			// Takes the first public static non-generic method named Resolve, matched
			// case-insensitively; First throws if there is none.
			MethodInfo coreApiContainerResolve = coreAssembly.GetType("Terrasoft.Core.CoreApiContainer").GetMethods(BindingFlags.Public | BindingFlags.Static)
				.First(m => m.Name.Equals("Resolve", StringComparison.OrdinalIgnoreCase) && !m.IsGenericMethod);

			Type startTimerInProcessMetaDataSynchronizerType = coreAssembly.GetType("Terrasoft.Core.Process.StartTimerInProcessMetaDataSynchronizer");
			// Resolve is static, so the target is null; it takes the type and returns an instance.
			object startTimerInProcessMetaDataSynchronizer = coreApiContainerResolve.Invoke(null, new object[] { startTimerInProcessMetaDataSynchronizerType });
			MethodInfo startTimerSaveData = startTimerInProcessMetaDataSynchronizerType.GetMethod("SaveData", BindingFlags.Public | BindingFlags.Instance);

			Type subProcessInProcessMetaDataSynchronizerType = coreAssembly.GetType("Terrasoft.Core.Process.SubProcessInProcessMetaDataSynchronizer");
			object subProcessInProcessMetaDataSynchronizer = coreApiContainerResolve.Invoke(null, new object[] { subProcessInProcessMetaDataSynchronizerType });
			MethodInfo subProcessSaveData = subProcessInProcessMetaDataSynchronizerType.GetMethod("SaveData", BindingFlags.Public | BindingFlags.Instance);

			ProcessSchemaManager processSchemaManager = userConnection.ProcessSchemaManager;
			foreach (Guid itemUId in GetProcessUIds(userConnection))
			{
				ProcessSchema foundItem = processSchemaManager.FindInstanceByUId(itemUId);
				// UIds with no matching schema are skipped.
				if (foundItem != null)
				{
					// If the start-timer save throws, the subprocess save for that schema is
					// skipped.
					try
					{
						_log.Debug(string.Format("{0} -- {1}", DateTime.Now, foundItem.Name));
						startTimerSaveData.Invoke(startTimerInProcessMetaDataSynchronizer, new object[] { foundItem });
						subProcessSaveData.Invoke(subProcessInProcessMetaDataSynchronizer, new object[] { foundItem });
					}
					catch (Exception e)
					{
						_log.Warn("Warning: ", e);
					}
				}
			}
		}

		private IEnumerable<Guid> GetProcessUIds(UserConnection userConnection)
		{
			Select select = new Select(userConnection)
											.Column("UId")
											.From("VwProcessLib");

			List<Guid> result = new List<Guid>();
			using (DBExecutor dbExecutor = userConnection.EnsureDBConnection())
			{
				using (IDataReader rdr = select.ExecuteReader(dbExecutor))
				{
					while (rdr.Read())
					{
						// Reading the value as text and parsing it accepts both Guid and string
						// columns.
						result.Add(new Guid(rdr.GetValue(rdr.GetOrdinal("UId")).ToString()));
					}
				}
			}
			return result;
		}
	}
}

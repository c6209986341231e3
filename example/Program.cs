// The host's part: a logging adapter, then the step run once on the database file given.
using Common.Logging;
using Common.Logging.Simple;
using System;
using Terrasoft.Core;

CapturingLoggerFactoryAdapter adapter = new CapturingLoggerFactoryAdapter();
LogManager.Adapter = adapter;
new UpdateScenarioProcessLibUxImprovements.UpdateScenarioProcessLibUxImprovements().Execute(new UserConnection(args[0]));
foreach (CapturingLoggerEvent loggerEvent in adapter.LoggerEvents)
{
	Console.WriteLine("{0}: {1} {2}", loggerEvent.Level, loggerEvent.RenderedMessage, loggerEvent.Exception);
}

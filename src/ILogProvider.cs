/*
 * Contract for storing log entries in batches and searching them into paged results.
 */
using System.Collections.Generic;

namespace FendaVia.Em2s.Diagnostics
{
	public interface ILogProvider
	{
		void Log(IEnumerable<LogEntry> entries);

		Page<LogEntry> Find(LogEntryCriteria criteria);
	}
}

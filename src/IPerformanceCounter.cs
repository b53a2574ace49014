/*
 * Contract for a named, disposable counter whose raw value is read and written directly.
 */
using System;

namespace FendaVia.Em2s.Diagnostics
{
	public interface IPerformanceCounter : IDisposable
	{
		string Name { get; }
		
		long RawValue { get; set; }
	}
}

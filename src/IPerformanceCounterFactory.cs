/*
 * Contract for building a performance counter from a description and an instance name.
 */
namespace FendaVia.Em2s.Diagnostics
{
	public interface IPerformanceCounterFactory
	{
		IPerformanceCounter Create(PerformanceCounterDescription description, string instanceName);
	}
}

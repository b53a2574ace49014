using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using SqlServerStandIn;

namespace FendaVia.Em2s.Diagnostics.Tests;

/// <summary>
/// The entry point of a child process that plays a program configured by the file named in its first
/// argument: it logs one entry through LogManager.Current, waits the milliseconds of its second
/// argument, and writes what Find returns, or the error.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        AppContext.SetData("APP_CONFIG_FILE", args[0]);
        SqlServerStandInFactory.Register();
        Thread.CurrentPrincipal = new GenericPrincipal(new GenericIdentity("child"), null);

        try
        {
            LogManager.Current.Log(DateTime.UtcNow, "Configured", "Program", TraceEventType.Information, "Logged.");
            Thread.Sleep(int.Parse(args[1]));
            Page<LogEntry> page = LogManager.Current.Find(new LogEntryCriteria { Application = new StringCriteria("Configured") });
            Console.Write(page.TotalResults + " " + string.Join(",", page.Items.Select(entry => entry.Message + "/" + entry.User)));
        }
        catch (Exception exception)
        {
            Console.Write(exception.GetBaseException().GetType().Name + ": " + exception.GetBaseException().Message);
        }
    }

    /// <summary>
    /// Runs a child process with a configuration file of the elements given, and returns what it writes.
    /// </summary>
    public static string RunConfigured(string logManager, string connectionStrings = "", int waitMilliseconds = 0)
    {
        string config = Path.Combine(Directory.CreateTempSubdirectory("em2s").FullName, "app.config");
        File.WriteAllText(config, $"""
            <configuration>
              <configSections>
                <section name="fendaVia.em2s.diagnostics" type="FendaVia.Em2s.Diagnostics.DiagnosticsSection, FendaVia.Em2s.Diagnostics" />
              </configSections>
              <connectionStrings>{connectionStrings}</connectionStrings>
              {(logManager is null ? string.Empty : "<fendaVia.em2s.diagnostics>" + logManager + "</fendaVia.em2s.diagnostics>")}
            </configuration>
            """);

        var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
        foreach (string argument in new[] { "exec", typeof(Program).Assembly.Location, config, waitMilliseconds.ToString() })
        {
            start.ArgumentList.Add(argument);
        }

        using Process process = Process.Start(start);
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return output;
    }
}

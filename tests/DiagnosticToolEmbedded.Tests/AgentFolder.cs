using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using DiagnosticToolEmbedded;
using Xunit;

// The library keeps its state in static fields and finds the bin folder from the current
// directory, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DiagnosticToolEmbedded.Tests
{
    /// <summary>
    /// A temp agent bin folder made the current directory, holding a Miletia.config, with the
    /// library's static state cleared and the internet check pointed at this machine.
    /// </summary>
    public sealed class AgentFolder : IDisposable
    {
        public const string Settings =
            "<add key=\"Communication.Url\" value=\"http://127.0.0.1:8085\" />" +
            "<add key=\"Miletia.Is.Enrolled\" value=\"False\" />" +
            "<add key=\"Miletia.Pulse.Delay\" value=\"60\" />" +
            "<add key=\"Identifier.Mode\" value=\"mac\" />" +
            "<add key=\"Agent.Last.Identity\" value=\"3f2504e0-4f89-11d3-9a0c-0305e82c3301&amp;00-1A-2B-3C-4D-5E\" />" +
            "<add key=\"Proxy.Url\" value=\"\" /><add key=\"Proxy.Login\" value=\"\" /><add key=\"Proxy.Password\" value=\"\" />";

        private readonly string previousDirectory = Environment.CurrentDirectory;
        public readonly string Path;
        public readonly DiagnosticToolProcess Process = new DiagnosticToolProcess();

        public AgentFolder(string settings = Settings)
        {
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "agent-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path);
            if (settings != null)
            {
                WriteConfig(settings);
            }
            Environment.CurrentDirectory = Path;
            Environment.SetEnvironmentVariable("DIAGNOSTIC_PING_ADDRESS", "127.0.0.1");
            DiagnosticToolProcess.ConfigFilePath = null;
            DiagnosticToolProcess.configFile = null;
            DiagnosticToolProcess.CurrentNode = null;
            DiagnosticToolProcess.CurrentException = null;
        }

        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>Runs the steps in order, as the window does, and returns the last result.</summary>
        public StringResult Run(params DiagnosticActions[] actions)
        {
            StringResult result = null;
            foreach (var action in actions)
            {
                result = Process.ExecuteDiagnostic(action);
            }
            return result;
        }

        /// <summary>What the window shows in green: no repair proposed and no error.</summary>
        public static bool Passed(StringResult result)
        {
            return result.resolutionAction == null && result.actionRepair != DiagnosticRepairActions.DisplayError &&
                result.actionRepair != DiagnosticRepairActions.Ignore && result.actionRepair != DiagnosticRepairActions.FAILED;
        }

        public string ConfigPath => System.IO.Path.Combine(Path, "Miletia.config");

        public void WriteConfig(string settings, string name = "Miletia.config")
        {
            File.WriteAllText(System.IO.Path.Combine(Path, name),
                "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration><configSections>" +
                "<section name=\"log4net\" type=\"System.Configuration.IgnoreSectionHandler\" /></configSections>" +
                "<appSettings>" + settings + "</appSettings></configuration>");
        }

        public StringResult LoadConfig()
        {
            return Run(DiagnosticActions.FindConfigFile, DiagnosticActions.OpenConfigFile, DiagnosticActions.CheckConfigFile);
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = previousDirectory;
            Directory.Delete(Path, true);
        }
    }
}

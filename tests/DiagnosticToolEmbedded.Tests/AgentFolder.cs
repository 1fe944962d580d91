using System;
using System.IO;
using DiagnosticToolEmbedded;
using Xunit;

// The library keeps its state in static fields and finds the bin folder from the current
// directory, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DiagnosticToolEmbedded.Tests
{
    /// <summary>
    /// A temp agent bin folder made the current directory, holding a Miletia.config, with the
    /// library's static state cleared.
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
            DiagnosticToolProcess.ConfigFilePath = null;
            DiagnosticToolProcess.configFile = null;
            DiagnosticToolProcess.CurrentNode = null;
            DiagnosticToolProcess.CurrentException = null;
        }

        public string ConfigPath => System.IO.Path.Combine(Path, "Miletia.config");

        public void WriteConfig(string settings, string name = "Miletia.config")
        {
            File.WriteAllText(System.IO.Path.Combine(Path, name),
                "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration><configSections>" +
                "<section name=\"log4net\" type=\"System.Configuration.IgnoreSectionHandler\" /></configSections>" +
                "<appSettings>" + settings + "</appSettings></configuration>");
        }

        /// <summary>Runs the three config steps as the window does, returning the last.</summary>
        public StringResult LoadConfig()
        {
            Process.ExecuteDiagnostic(DiagnosticActions.FindConfigFile);
            Process.ExecuteDiagnostic(DiagnosticActions.OpenConfigFile);
            return Process.ExecuteDiagnostic(DiagnosticActions.CheckConfigFile);
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = previousDirectory;
            Directory.Delete(Path, true);
        }
    }
}

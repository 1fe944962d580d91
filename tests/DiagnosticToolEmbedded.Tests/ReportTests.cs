/*
 * Checks that CreateReportFile zips the diagnostic text as Diagnostic.txt, together with the log
 * files and the config from the agent folder, and that it leaves the current directory as it found
 * it. The zip goes under the desktop folder and is removed with DeleteReportFile even when an
 * assert fails.
 */
using System;
using System.IO;
using System.Linq;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace DiagnosticToolEmbedded.Tests
{
    public class ReportTests
    {
        [Fact]
        public void ExtractZipsLogsConfigAndResultsOnTheDesktop()
        {
            using (var agent = new AgentFolder())
            {
                File.WriteAllText(Path.Combine(agent.Path, "Log.Service.xml"), "<log />");
                File.WriteAllText(Path.Combine(agent.Path, "Log.Service.xml.1"), "<log />");
                // The report is written under the desktop folder, which may not exist on a test
                // machine.
                Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
                var text = "Find the configuration file : OK" + Environment.NewLine + "open the configuration file : OK" + Environment.NewLine;

                var zipPath = agent.Process.CreateReportFile(text);
                try
                {
                    Assert.Equal(agent.Path, Environment.CurrentDirectory);
                    using (var zip = new ZipFile(zipPath))
                    {
                        // An ordinal sort gives a fixed order to compare with, whatever order the
                        // zip stores its entries in.
                        var names = zip.Cast<ZipEntry>().Select(e => e.Name).OrderBy(n => n, StringComparer.Ordinal);
                        Assert.Equal(new[] { "Diagnostic.txt", "Log.Service.xml", "Log.Service.xml.1", "Miletia.config" }, names);
                        using (var reader = new StreamReader(zip.GetInputStream(zip.GetEntry("Diagnostic.txt"))))
                        {
                            Assert.Equal(text, reader.ReadToEnd());
                        }
                    }
                }
                finally
                {
                    agent.Process.DeleteReportFile(zipPath);
                }
            }
        }
    }
}

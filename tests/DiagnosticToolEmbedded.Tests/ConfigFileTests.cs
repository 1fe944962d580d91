/*
 * Checks the three config steps against a temporary agent folder. On a valid file the find step
 * returns the found path and the open and check steps return OK, after which a key lookup leaves
 * its value in the shared CurrentNode. Text inside an add element, or no file at all, makes the
 * steps propose replacing the config.
 */
using DiagnosticToolEmbedded;
using Xunit;

namespace DiagnosticToolEmbedded.Tests
{
    public class ConfigFileTests
    {
        [Fact]
        public void ConfigStepsFindOpenAndLoadTheAgentConfig()
        {
            using (var agent = new AgentFolder())
            {
                var found = agent.Process.ExecuteDiagnostic(DiagnosticActions.FindConfigFile);
                Assert.Equal(agent.ConfigPath, found.result);
                Assert.Null(found.resolutionAction);
                Assert.Equal("OK", agent.Process.ExecuteDiagnostic(DiagnosticActions.OpenConfigFile).result);
                Assert.Equal("OK", agent.Process.ExecuteDiagnostic(DiagnosticActions.CheckConfigFile).result);

                Assert.True(agent.Process.FindNodeInConfigFile("Miletia.Pulse.Delay"));
                // FindNodeInConfigFile reports success by its return value and hands the value
                // back through the static CurrentNode, so these two asserts must stay in this
                // order.
                Assert.Equal("60", DiagnosticToolProcess.CurrentNode);
            }
        }

        [Fact]
        public void ConfigStepsFailOnTextInAnElementAndOnAMissingFile()
        {
            using (var agent = new AgentFolder("<add key=\"Identifier.Mode\">mac</add>"))
            {
                var check = agent.LoadConfig();
                Assert.Equal("Fail", check.result);
                Assert.Equal(DiagnosticRepairActions.ReplaceConfigFile, check.actionRepair);
                Assert.NotNull(check.resolutionAction);
            }
            // Null settings make AgentFolder write no config file, so the find step itself fails
            // before open or check can run.
            using (var agent = new AgentFolder(null))
            {
                var found = agent.Process.ExecuteDiagnostic(DiagnosticActions.FindConfigFile);
                Assert.Equal("Configuration File Not Found", found.result);
                Assert.Equal(DiagnosticRepairActions.ReplaceConfigFile, found.actionRepair);
            }
        }

        [Fact]
        public void InternetCheckPingsTheConfiguredAddress()
        {
            using (var agent = new AgentFolder())
            {
                Assert.Equal("OK", agent.Run(DiagnosticActions.CheckGoogleDNSPing).result);
            }
        }
    }
}

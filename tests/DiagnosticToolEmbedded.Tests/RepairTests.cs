/*
 * Calls each repair the way the window does: Repair builds an empty result, sets the repair action
 * on it and invokes the delegate with the panel's arguments. The test then reads the config file
 * back through Utils to see what changed. Repairs act on the config found by the last LoadConfig
 * through the static ConfigFilePath, so most tests load it first.
 */
using System.Diagnostics;
using System.IO;
using System.Xml;
using DiagnosticToolEmbedded;
using Xunit;

namespace DiagnosticToolEmbedded.Tests
{
    public class RepairTests
    {
        private static StringResult Repair(DiagnosticRepairActions action, params string[] args)
        {
            var result = new StringResult(DiagnosticActions.None);
            result.SetResolutionAction(action);
            // The repair's outcome lands on this same result object: its text, a cleared
            // resolutionAction on success, or a new actionRepair proposing the next step.
            result.resolutionAction(args);
            return result;
        }

        private static string[] Values(AgentFolder agent, string key)
        {
            var doc = new XmlDocument();
            doc.Load(agent.ConfigPath);
            // Returns every value stored under key, so the single-element asserts below show a key
            // was replaced rather than added beside the old one, and an empty result shows it was
            // removed.
            return Utils.GetAllNodeValuesFromConfigNode(key, doc).ToArray();
        }

        [Fact]
        public void BackupReplacesABrokenConfig()
        {
            using (var agent = new AgentFolder("<add key=\"Identifier.Mode\">mac</add>"))
            {
                // A valid copy with the .bak name sits beside the broken config, and the replace
                // repair takes it when present.
                agent.WriteConfig(AgentFolder.Settings, "Miletia.config.bak");
                agent.LoadConfig();
                // ConfigFilePath was set by the LoadConfig above even though its check step
                // failed.
                var result = Repair(DiagnosticRepairActions.ReplaceConfigFile, DiagnosticToolProcess.ConfigFilePath);
                Assert.Equal("Config file successfully replaced", result.result);
                Assert.Null(result.resolutionAction);
                Assert.Equal("OK", agent.LoadConfig().result);
            }
        }

        [Fact]
        public void WithoutBackupTheDefaultConfigIsWritten()
        {
            using (var agent = new AgentFolder("<add key=\"Identifier.Mode\">mac</add>"))
            {
                // No config file found yet: ConfigFilePath is null, as after "Configuration File Not Found".
                var result = Repair(DiagnosticRepairActions.ReplaceConfigFile, new string[] { null });
                // Without a path the repair cannot use a backup and instead proposes writing the
                // default file, which the test then runs with no arguments.
                Assert.Equal(DiagnosticRepairActions.SetDefaultFile, result.actionRepair);
                result.resolutionAction();
                Assert.Equal("OK", result.result);
                Assert.Null(result.resolutionAction);

                Assert.Equal("OK", agent.LoadConfig().result);
                // The default file holds an empty manager URL and the sid identifier mode.
                Assert.Equal(new[] { "" }, Values(agent, "Communication.Url"));
                Assert.Equal(new[] { "sid" }, Values(agent, "Identifier.Mode"));
            }
        }

        [Fact]
        public void PanelEditsReplaceExistingKeysAndWriteProxyValues()
        {
            // The login key is removed first, so the proxy repair must add it, while the manager
            // URL and the other proxy keys already exist and must be replaced.
            using (var agent = new AgentFolder(AgentFolder.Settings.Replace("<add key=\"Proxy.Login\" value=\"\" />", "")))
            {
                agent.LoadConfig();
                // AddManagerUrlKey takes one argument and AddProxyKey three: URL, login and
                // password.
                Repair(DiagnosticRepairActions.AddManagerUrlKey, "http://127.0.0.1:9000");
                Repair(DiagnosticRepairActions.AddProxyKey, "http://127.0.0.1:3128", "user", "secret");

                Assert.Equal(new[] { "http://127.0.0.1:9000" }, Values(agent, "Communication.Url"));
                Assert.Equal(new[] { "http://127.0.0.1:3128" }, Values(agent, "Proxy.Url"));
                Assert.Equal(new[] { "user" }, Values(agent, "Proxy.Login"));
                Assert.Equal(new[] { "secret" }, Values(agent, "Proxy.Password"));

                var doc = new XmlDocument();
                doc.Load(agent.ConfigPath);
                foreach (var key in new[] { "Communication.Url", "Proxy.Url", "Proxy.Login", "Proxy.Password" })
                {
                    // Every written key must sit directly under appSettings, so an added key goes
                    // to the same parent as the existing ones.
                    Assert.Equal("appSettings", doc.SelectSingleNode("//*[@key='" + key + "']").ParentNode.Name);
                }
            }
        }

        [Fact]
        public void WrongArgumentCountFails()
        {
            using (var agent = new AgentFolder())
            {
                agent.LoadConfig();
                // Two arguments for AddIdentityKey fail the repair and leave the file unchanged,
                // as the untouched mac value shows.
                var result = Repair(DiagnosticRepairActions.AddIdentityKey, "mac", "sid");
                Assert.Equal(DiagnosticRepairActions.FAILED, result.actionRepair);
                Assert.Equal(new[] { "mac" }, Values(agent, "Identifier.Mode"));
            }
        }

        [Fact]
        public void HashResetRemovesTheKeyFromTheFile()
        {
            using (var agent = new AgentFolder())
            {
                agent.LoadConfig();
                // Deleting the saved hash removes only that key; the identifier mode is left
                // alone.
                var result = Repair(DiagnosticRepairActions.DeleteSavedHashKey);
                Assert.Null(result.resolutionAction);
                Assert.Empty(Values(agent, "Agent.Last.Identity"));
                Assert.Equal(new[] { "mac" }, Values(agent, "Identifier.Mode"));
            }
        }

        [Fact]
        public void TrayRestartKillsTheRunningTray()
        {
            using (var agent = new AgentFolder())
            {
                var tray = Path.Combine(agent.Path, "Agent.Notification.Windows.exe");
                // Copies /bin/sleep under the tray executable's name, so a process by that name
                // runs for 60 seconds.
                File.Copy("/bin/sleep", tray);
                var running = Process.Start(tray, "60");
                var result = Repair(DiagnosticRepairActions.StartAgentTray);
                Assert.Equal("Restart tray successful", result.result);
                // WaitForExit returning true shows the repair ended the running copy well before
                // its 60 seconds.
                Assert.True(running.WaitForExit(5000));
                // Kills any process by the tray's name still running afterwards, so none outlives
                // the test.
                foreach (var p in Process.GetProcessesByName("Agent.Notification.Windows"))
                {
                    p.Kill();
                }
            }
        }
    }
}

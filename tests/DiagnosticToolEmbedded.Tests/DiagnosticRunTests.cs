using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using DiagnosticToolEmbedded;
using Xunit;
using static DiagnosticToolEmbedded.DiagnosticActions;

namespace DiagnosticToolEmbedded.Tests
{
    public class DiagnosticRunTests
    {
        private static AgentFolder AgentWith(string key, string value)
        {
            var settings = Regex.Replace(AgentFolder.Settings, "<add key=\"" + Regex.Escape(key) + "\" value=\"[^\"]*\" />",
                value == null ? "" : "<add key=\"" + key + "\" value=\"" + value + "\" />");
            var agent = new AgentFolder(settings);
            agent.LoadConfig();
            return agent;
        }

        [Fact]
        public async Task FullRunPassesEveryStepButServiceAndTray()
        {
            var port = AgentFolder.FreePort();
            using (var server = new HttpListener())
            using (var agent = AgentWith("Communication.Url", "http://127.0.0.1:" + port))
            {
                server.Prefixes.Add("http://127.0.0.1:" + port + "/");
                server.Start();
                var request = Task.Run(() =>
                {
                    var context = server.GetContext();
                    var line = context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + " " +
                        new StreamReader(context.Request.InputStream).ReadToEnd();
                    context.Response.Close();
                    return line;
                });

                var steps = new[]
                {
                    FindConfigFile, OpenConfigFile, CheckConfigFile, CheckCertificate, CheckAgentStarted,
                    CheckTrayStarted, CheckFreeSpace, FindManagerUrl, CheckGoogleDNSPing, CheckManagerUrl,
                    FindEnrollmentState, CheckEnrollmentState, FindPulseState, CheckPulseState,
                    FindKindOfIdentifier, CHeckKindOfIdentifier, FindSavedHash, CheckSavedHashCorrect,
                    FindProxyValues, CheckProxyValueCorrect, FindNetworkInterfaceUp,
                    CheckNetWorkInterfaceIpAddress, CheckNetworkInterfaceDns, CheckNetworkInterfaceDhcp,
                    CheckServerConnection,
                };
                foreach (var step in steps)
                {
                    var result = agent.Run(step);
                    Assert.True(AgentFolder.Passed(result) == (step != CheckAgentStarted && step != CheckTrayStarted), step + " : " + result.result);
                }
                Assert.Equal(DiagnosticRepairActions.StartAgentService, agent.Run(CheckAgentStarted).actionRepair);
                Assert.Equal(DiagnosticRepairActions.StartAgentTray, agent.Run(CheckTrayStarted).actionRepair);
                Assert.Equal("POST //DiagnosticToolCheck test", await request);
            }
        }

        [Fact]
        public void PulseDelayMustBeAWholeNumberOfAtLeastThirty()
        {
            foreach (var delay in new[] { "45", "20", "30s" })
            {
                using (var agent = AgentWith("Miletia.Pulse.Delay", delay))
                {
                    var result = agent.Run(FindPulseState, CheckPulseState);
                    Assert.Equal(delay == "45", AgentFolder.Passed(result));
                    Assert.Equal(delay == "45" ? "45" : "Fail", result.result);
                }
            }
        }

        [Fact]
        public void IdentifierModeIsSidOrMac()
        {
            using (var agent = AgentWith("Identifier.Mode", "MAC"))
            {
                Assert.True(AgentFolder.Passed(agent.Run(FindKindOfIdentifier, CHeckKindOfIdentifier)));
            }
            using (var agent = AgentWith("Identifier.Mode", "abc"))
            {
                Assert.Equal(DiagnosticRepairActions.AddIdentityKey, agent.Run(FindKindOfIdentifier, CHeckKindOfIdentifier).actionRepair);
            }
        }

        [Fact]
        public void SavedHashIsAGuidFollowedByMacAddresses()
        {
            const string guid = "3f2504e0-4f89-11d3-9a0c-0305e82c3301";
            using (var agent = AgentWith("Agent.Last.Identity", guid + "&amp;00:1A:2B:3C:4D:5E&amp;001A2B3C4D5F"))
            {
                Assert.True(AgentFolder.Passed(agent.Run(FindSavedHash, CheckSavedHashCorrect)));
            }
            using (var agent = AgentWith("Agent.Last.Identity", guid + "&amp;00-1A-2B-3C-4D-ZZ"))
            {
                var result = agent.Run(FindSavedHash, CheckSavedHashCorrect);
                Assert.StartsWith("The saved Hash mac Address are not correct", result.result);
                Assert.Equal(DiagnosticRepairActions.DeleteSavedHashKey, result.actionRepair);
            }
            using (var agent = AgentWith("Agent.Last.Identity", guid))
            {
                var result = agent.Run(FindSavedHash, CheckSavedHashCorrect);
                Assert.StartsWith("The saved hash has no mac address", result.result);
                Assert.True(AgentFolder.Passed(result));
            }
            using (var agent = AgentWith("Agent.Last.Identity", "not-a-guid&amp;00-1A-2B-3C-4D-5E"))
            {
                var result = agent.Run(FindSavedHash, CheckSavedHashCorrect);
                Assert.StartsWith("The saved Hash is corrupted", result.result);
                Assert.Equal(DiagnosticRepairActions.DeleteSavedHashKey, result.actionRepair);
            }
        }

        [Fact]
        public void EnrolledAgentNeedsACertificate()
        {
            using (var agent = AgentWith("Miletia.Is.Enrolled", "True"))
            {
                var state = agent.Run(FindEnrollmentState, CheckEnrollmentState);
                Assert.Equal("No certificate found.", state.result);
                Assert.Equal(DiagnosticRepairActions.AddEnrollmentStateKey, state.actionRepair);
                Assert.Equal("No certificate found", agent.Run(CheckCertificate).result);
            }
            using (var agent = AgentWith("Miletia.Is.Enrolled", "False"))
            {
                Assert.True(AgentFolder.Passed(agent.Run(FindEnrollmentState, CheckEnrollmentState)));
                Assert.True(AgentFolder.Passed(agent.Run(CheckCertificate)));
            }
        }

        [Fact]
        public void ManagerUrlMustParseAndNotBeLocalhost()
        {
            using (var agent = AgentWith("Communication.Url", "http://localhost:8085"))
            {
                var result = agent.Run(FindManagerUrl, CheckManagerUrl);
                Assert.Equal("Manager Url is on localhost", result.result);
                Assert.Equal(DiagnosticRepairActions.AddManagerUrlKey, result.actionRepair);
            }
            using (var agent = AgentWith("Communication.Url", "not a url"))
            {
                var result = agent.Run(FindManagerUrl, CheckManagerUrl);
                Assert.StartsWith("not a url - ", result.result);
                Assert.Equal(DiagnosticRepairActions.AddManagerUrlKey, result.actionRepair);
            }
        }

        [Fact]
        public void ProxyKeysMustAllBePresent()
        {
            using (var agent = AgentWith("Proxy.Url", ""))
            {
                Assert.True(AgentFolder.Passed(agent.Run(FindProxyValues, CheckProxyValueCorrect)));
            }
            using (var agent = AgentWith("Proxy.Login", null))
            {
                Assert.Equal(DiagnosticRepairActions.AddProxyKey, agent.Run(FindProxyValues).actionRepair);
            }
        }

        [Fact]
        public void ServerConnectionFailsWhenNothingListens()
        {
            using (var agent = AgentWith("Communication.Url", "http://127.0.0.1:" + AgentFolder.FreePort()))
            {
                Assert.Equal(DiagnosticRepairActions.DisplayError, agent.Run(CheckServerConnection).actionRepair);
            }
        }
    }
}

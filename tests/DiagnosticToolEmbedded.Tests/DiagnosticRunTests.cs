/*
 * Runs the check steps one by one against agents whose config differs from AgentFolder.Settings in
 * a single key, and asserts what each step reports and which repair it proposes. AgentWith builds
 * that config and loads it, so every test starts with the find, open and check steps already run.
 * AssertFails then runs the given steps and checks only the last result's text prefix and repair.
 * The full run needs an HTTP listener on a free local port, because the server checks post to the
 * manager URL, and the service and tray checks are the only steps expected not to pass.
 */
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
            // Swaps the whole add element for key in the default settings, or drops it when value
            // is null; for example the pulse delay key with value 20 turns value="60" into
            // value="20". Regex.Escape keeps the dots in keys literal, while value is inserted as
            // is, so it must already be XML-escaped, as the &amp; in the hash tests is.
            var settings = Regex.Replace(AgentFolder.Settings, "<add key=\"" + Regex.Escape(key) + "\" value=\"[^\"]*\" />",
                value == null ? "" : "<add key=\"" + key + "\" value=\"" + value + "\" />");
            var agent = new AgentFolder(settings);
            // Loads the config before returning, because the later steps read keys from the file
            // found and opened here; the load result itself is not checked.
            agent.LoadConfig();
            return agent;
        }

        /// <summary>Runs the steps on an agent whose key holds value; the last one must fail so.</summary>
        private static void AssertFails(string key, string value, string message, DiagnosticRepairActions repair, params DiagnosticActions[] steps)
        {
            using (var agent = AgentWith(key, value))
            {
                // Run returns only the last step's result, so earlier steps in the list are not
                // asserted on.
                var result = agent.Run(steps);
                Assert.StartsWith(message, result.result);
                Assert.Equal(repair, result.actionRepair);
            }
        }

        [Fact]
        public async Task FullRunPassesEveryStepButServiceAndTray()
        {
            // FreePort releases the port before returning, so the listener can bind to it and the
            // agent's manager URL can point there.
            var port = AgentFolder.FreePort();
            using (var server = new HttpListener())
            using (var agent = AgentWith("Communication.Url", "http://127.0.0.1:" + port))
            {
                server.Prefixes.Add("http://127.0.0.1:" + port + "/");
                server.Start();
                // Three requests: the full run's and two more server checks from the same process.
                var request = Task.Run(() =>
                {
                    // GetContext blocks until a request arrives, so the reader runs on its own
                    // task and is only awaited after every step has run.
                    var lines = new string[3];
                    for (var i = 0; i < lines.Length; i++)
                    {
                        var context = server.GetContext();
                        lines[i] = context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + " " +
                            new StreamReader(context.Request.InputStream).ReadToEnd();
                        // Closing the response without setting a status sends 200, which the
                        // server check counts as a pass.
                        context.Response.Close();
                    }
                    return lines;
                });

                // The config steps come first because every later step reads keys from the loaded
                // file.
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
                    // Every step must pass except CheckAgentStarted and CheckTrayStarted, which
                    // must fail; the assert message names the step and its text when it breaks.
                    Assert.True(AgentFolder.Passed(result) == (step != CheckAgentStarted && step != CheckTrayStarted), step + " : " + result.result);
                }
                // The two failing checks must propose starting the service and the tray
                // respectively, not a generic error.
                Assert.Equal(DiagnosticRepairActions.StartAgentService, agent.Run(CheckAgentStarted).actionRepair);
                Assert.Equal(DiagnosticRepairActions.StartAgentTray, agent.Run(CheckTrayStarted).actionRepair);
                Assert.True(AgentFolder.Passed(agent.Run(CheckServerConnection)));
                Assert.True(AgentFolder.Passed(agent.Run(CheckServerConnection)));
                // Each recorded line must be a POST to //DiagnosticToolCheck with the body test.
                Assert.All(await request, line => Assert.Equal("POST //DiagnosticToolCheck test", line));
            }
        }

        [Fact]
        public void PulseDelayMustBeAWholeNumberOfAtLeastThirty()
        {
            // 45 is a whole number of at least thirty and passes, with CheckPulseState returning
            // the value itself; 20 is below thirty and 30s is not a whole number, so both give
            // Fail.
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
            // Upper-case MAC passes, so the mode check ignores case; abc fails with its own value
            // as text and proposes adding the identity key.
            using (var agent = AgentWith("Identifier.Mode", "MAC"))
            {
                Assert.True(AgentFolder.Passed(agent.Run(FindKindOfIdentifier, CHeckKindOfIdentifier)));
            }
            AssertFails("Identifier.Mode", "abc", "abc", DiagnosticRepairActions.AddIdentityKey, FindKindOfIdentifier, CHeckKindOfIdentifier);
        }

        [Fact]
        public void SavedHashIsAGuidFollowedByMacAddresses()
        {
            const string guid = "3f2504e0-4f89-11d3-9a0c-0305e82c3301";
            // Two MAC addresses follow the GUID, one with colons and one with no separators, and
            // both pass; the &amp; escapes are needed because the value goes into XML.
            using (var agent = AgentWith("Agent.Last.Identity", guid + "&amp;00:1A:2B:3C:4D:5E&amp;001A2B3C4D5F"))
            {
                Assert.True(AgentFolder.Passed(agent.Run(FindSavedHash, CheckSavedHashCorrect)));
            }
            // A single bad hex pair fails the MAC part and proposes deleting the saved hash.
            AssertFails("Agent.Last.Identity", guid + "&amp;00-1A-2B-3C-4D-ZZ", "The saved Hash mac Address are not correct",
                DiagnosticRepairActions.DeleteSavedHashKey, FindSavedHash, CheckSavedHashCorrect);
            // A GUID with no MAC addresses still counts as passed, giving a message rather than a
            // repair.
            using (var agent = AgentWith("Agent.Last.Identity", guid))
            {
                var result = agent.Run(FindSavedHash, CheckSavedHashCorrect);
                Assert.StartsWith("The saved hash has no mac address", result.result);
                Assert.True(AgentFolder.Passed(result));
            }
            // A first part that is not a GUID makes the whole hash count as corrupted, whatever
            // follows it.
            AssertFails("Agent.Last.Identity", "not-a-guid&amp;00-1A-2B-3C-4D-5E", "The saved Hash is corrupted",
                DiagnosticRepairActions.DeleteSavedHashKey, FindSavedHash, CheckSavedHashCorrect);
        }

        [Fact]
        public void EnrolledAgentNeedsACertificate()
        {
            // With enrolled set to True and no certificate found, both the enrollment check and
            // the certificate check fail and propose adding the enrollment key; only the first
            // message is matched with its trailing period.
            AssertFails("Miletia.Is.Enrolled", "True", "No certificate found.", DiagnosticRepairActions.AddEnrollmentStateKey,
                FindEnrollmentState, CheckEnrollmentState);
            AssertFails("Miletia.Is.Enrolled", "True", "No certificate found", DiagnosticRepairActions.AddEnrollmentStateKey, CheckCertificate);
            using (var agent = AgentWith("Miletia.Is.Enrolled", "False"))
            {
                Assert.True(AgentFolder.Passed(agent.Run(FindEnrollmentState, CheckEnrollmentState)));
                Assert.True(AgentFolder.Passed(agent.Run(CheckCertificate)));
            }
        }

        [Fact]
        public void ManagerUrlMustParseAndNotBeLocalhost()
        {
            // A localhost URL is rejected even though it parses; text that does not parse fails
            // with a message starting with the value and " - ".
            AssertFails("Communication.Url", "http://localhost:8085", "Manager Url is on localhost",
                DiagnosticRepairActions.AddManagerUrlKey, FindManagerUrl, CheckManagerUrl);
            AssertFails("Communication.Url", "not a url", "not a url - ", DiagnosticRepairActions.AddManagerUrlKey, FindManagerUrl, CheckManagerUrl);
        }

        [Fact]
        public void ProxyKeysMustAllBePresent()
        {
            // An empty proxy URL passes, so proxy values may be blank as long as the keys exist;
            // removing the login key makes the find step itself fail.
            using (var agent = AgentWith("Proxy.Url", ""))
            {
                Assert.True(AgentFolder.Passed(agent.Run(FindProxyValues, CheckProxyValueCorrect)));
            }
            AssertFails("Proxy.Login", null, "Fail", DiagnosticRepairActions.AddProxyKey, FindProxyValues);
        }

        [Fact]
        public void ServerConnectionFailsWhenNothingListens()
        {
            // Nothing listens on a port FreePort has released, so the connection check fails with
            // a message starting with the URL and proposes only showing the error.
            AssertFails("Communication.Url", "http://127.0.0.1:" + AgentFolder.FreePort(), "http://127.0.0.1:",
                DiagnosticRepairActions.DisplayError, CheckServerConnection);
        }
    }
}

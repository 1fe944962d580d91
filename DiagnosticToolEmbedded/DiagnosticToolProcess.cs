/*
 * Runs one named health check at a time against a monitoring agent on the local machine and turns
 * the outcome into display text plus a suggested repair action. ExecuteDiagnostic dispatches each
 * action to a private check, and most checks report errors by storing them in the static
 * CurrentException instead of throwing. Configuration checks share the static CurrentNode: each
 * Find step loads one key's value into it, and the Check step that follows reads it, so the caller
 * must run each Find immediately before its Check. The config checks must run in order
 * (FindConfigFile, OpenConfigFile, CheckConfigFile), because they set ConfigFilePath and
 * configFile for the later key lookups. Separately, CreateReportFile gathers logs, the config file
 * and the diagnostic text into a zip on the desktop, and RestartService reports its outcome
 * through ServiceRestarted.
 */
using System;
using System.Xml;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Diagnostics;
using System.ServiceProcess;
using System.Security.Cryptography.X509Certificates;
using System.Net.NetworkInformation;
using ICSharpCode.SharpZipLib.Zip;

namespace DiagnosticToolEmbedded
{
    public class DiagnosticToolProcess
    {
        #region "member fields"
        /// <summary>
        /// Assigned only by FindConfigFilePath when the file exists. OpenConfigFile and
        /// CheckConfigFile read it, so if FindConfigFile has not succeeded those checks fail with a
        /// recorded exception.
        /// </summary>
        public static string ConfigFilePath;
        public static string LogFilePath;
        #endregion

        #region VAR PUBLIC

        /// <summary>
        /// Last exception caught by any check, shared by all instances. ExecuteDiagnostic uses it
        /// to build the failure text and clears it only after a check passes.
        /// </summary>
        public static Exception CurrentException;
        public const string resultMessageYes = "OK";
        public const string resultMessageNo = "Fail";

        /// <summary>
        /// Written by RestartService instead of being returned, so callers read it after that call.
        /// </summary>
        public bool ServiceRestarted;
        #endregion

        /// <summary>
        /// Value from the most recent FindNodeInConfigFile call, or null when the key was absent or
        /// repeated. The Check methods read it, and ExecuteDiagnostic puts it in front of exception
        /// messages.
        /// </summary>
        public static string CurrentNode { get; set; }
        /// <summary>
        /// Parsed configuration that FindNodeInConfigFile queries; only CheckConfigFile assigns it,
        /// and only when that check passes.
        /// </summary>
        public static XmlDocument configFile { get; set; }

        /// <summary>
        /// Records the action most recently passed to ExecuteDiagnostic.
        /// </summary>
        public DiagnosticActions currentAction = DiagnosticActions.None;
        public DiagnosticProcessState diagState;

        /// <summary>
        /// Looks for Miletia.config directly inside the bin folder. On failure ConfigFilePath is
        /// left as it was, so a path found by an earlier call survives.
        /// </summary>
        private bool FindConfigFilePath()
        {
            bool result = false;
            var dirPath = Utils.GetBinFolderPath();
            // Find the Miletia config File path
            if (Directory.Exists(dirPath) && File.Exists(Path.Combine(dirPath, "Miletia.config")))
            {
                ConfigFilePath = Path.Combine(dirPath, "Miletia.config");
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Runs one check and maps a failure to a repair action. Actions missing from the switch
        /// leave an empty message and a false outcome, with no resolution action set.
        /// </summary>
        public StringResult ExecuteDiagnostic(DiagnosticActions action)
        {
            currentAction = action;
            StringResult result = new StringResult(action);
            bool parsedSucceed = false;
            string resultmessage = String.Empty;
            switch (action)
            {
                /******* WINDOWS AGENT *******/
                case DiagnosticActions.CheckAgentStarted:
                    parsedSucceed = this.CheckAgentStarted(ref resultmessage);
                    if (!parsedSucceed)
                        result.SetResolutionAction(DiagnosticRepairActions.StartAgentService);
                    break;
                case DiagnosticActions.CheckTrayStarted:
                    parsedSucceed = this.CheckTrayStarted(ref resultmessage);
                    if (!parsedSucceed)
                        result.SetResolutionAction(DiagnosticRepairActions.StartAgentTray);
                    break;
                case DiagnosticActions.CheckFreeSpace:
                    parsedSucceed = this.CheckFreeSpace();
                    // Checks that only return a bool get the fixed "OK" or "Fail" text here.
                    resultmessage = parsedSucceed ? resultMessageYes : resultMessageNo;
                    if (!parsedSucceed)
                        result.SetResolutionAction(DiagnosticRepairActions.DisplayError);
                    break;
                case DiagnosticActions.FindConfigFile:
                    parsedSucceed = this.FindConfigFilePath();
                    // On success the found path itself becomes the displayed result.
                    resultmessage = parsedSucceed ? DiagnosticToolProcess.ConfigFilePath : "Configuration File Not Found";
                    if (!parsedSucceed)
                        result.SetResolutionAction(DiagnosticRepairActions.ReplaceConfigFile);
                    break;
                case DiagnosticActions.OpenConfigFile:
                    parsedSucceed = this.OpenConfigFile();
                    resultmessage = parsedSucceed ? resultMessageYes : resultMessageNo;
                    if (!parsedSucceed)
                        result.SetResolutionAction(DiagnosticRepairActions.DisplayError);
                    break;
                case DiagnosticActions.CheckConfigFile:
                    parsedSucceed = this.CheckConfigFile();
                    resultmessage = parsedSucceed ? resultMessageYes : resultMessageNo;
                    if (!parsedSucceed)
                        result.SetResolutionAction(DiagnosticRepairActions.ReplaceConfigFile);
                    break;


                case DiagnosticActions.CheckCertificate:
                    parsedSucceed = this.CheckCertificate(ref resultmessage);
                    if (!parsedSucceed)
                        result.SetResolutionAction(DiagnosticRepairActions.AddEnrollmentStateKey);
                    break;

                /******* Miletia Agent Config *******/
                case DiagnosticActions.FindManagerUrl:
                    parsedSucceed = this.FindManagerUrl();
                    resultmessage = parsedSucceed ? resultMessageYes : resultMessageNo;
                    if (!parsedSucceed)
                        result.SetResolutionAction(DiagnosticRepairActions.AddManagerUrlKey);
                    break;
                case DiagnosticActions.CheckManagerUrl:
                    parsedSucceed = this.CheckManagerUrl(ref resultmessage);
                    // The Ignore branch depends on the exact text CheckManagerUrl sets ("Manager
                    // Url can't be ping" contains this fragment). If either string changes, an
                    // unreachable host is reported as a missing key instead.
                    if (!parsedSucceed && !resultmessage.Contains("Url can't be ping"))
                        result.SetResolutionAction(DiagnosticRepairActions.AddManagerUrlKey);
                    else if (!parsedSucceed)
                        result.SetResolutionAction(DiagnosticRepairActions.Ignore);
                    break;

                case DiagnosticActions.FindEnrollmentState:
                    parsedSucceed = this.FindEnrollmentState();
                    resultmessage = parsedSucceed ? resultMessageYes : resultMessageNo;
                    if (!parsedSucceed)
                        result.SetResolutionAction(DiagnosticRepairActions.AddEnrollmentStateKey);
                    break;
                case DiagnosticActions.CheckEnrollmentState:
                    parsedSucceed = this.CheckEnrollmentState(ref resultmessage);
                    if (!parsedSucceed)
                        result.SetResolutionAction(DiagnosticRepairActions.AddEnrollmentStateKey);
                    break;

                case DiagnosticActions.FindPulseState:
                    parsedSucceed = this.FindPulseState();
                    resultmessage = parsedSucceed ? resultMessageYes : resultMessageNo;
                    if (!parsedSucceed)
                        result.SetResolutionAction(DiagnosticRepairActions.Ignore);
                    break;
                case DiagnosticActions.CheckPulseState:
                    parsedSucceed = this.CheckPulseState(ref resultmessage);
                    // On failure the read value is replaced with "Fail", so an out-of-range delay
                    // such as "20" is not shown.
                    resultmessage = parsedSucceed ? resultmessage : resultMessageNo;
                    if (!parsedSucceed)
                        result.SetResolutionAction(DiagnosticRepairActions.Ignore);
                    break;
                case DiagnosticActions.FindKindOfIdentifier:
                    parsedSucceed = this.FindKindOfIdentifier();
                    resultmessage = parsedSucceed ? resultMessageYes : resultMessageNo;
                    if (!parsedSucceed)
                        result.SetResolutionAction(DiagnosticRepairActions.AddIdentityKey);
                    break;
                case DiagnosticActions.CHeckKindOfIdentifier:
                    parsedSucceed = this.CHeckKindOfIdentifier(ref resultmessage);
                    if (!parsedSucceed)
                        result.SetResolutionAction(DiagnosticRepairActions.AddIdentityKey);
                    break;
                case DiagnosticActions.FindSavedHash:
                    parsedSucceed = this.FindSavedHash();
                    resultmessage = parsedSucceed ? resultMessageYes : resultMessageNo;
                    if (!parsedSucceed)
                        result.SetResolutionAction(DiagnosticRepairActions.Ignore);
                    break;
                case DiagnosticActions.CheckSavedHashCorrect:
                    parsedSucceed = this.CheckSavedHashCorrect(ref resultmessage);
                    // A hash with bad mac parts suggests deleting the key. A passing hash with an
                    // empty message gets Ignore, and a passing hash that carries a note (such as
                    // missing mac addresses) gets no resolution action.
                    if (!parsedSucceed)
                        result.SetResolutionAction(DiagnosticRepairActions.DeleteSavedHashKey);
                    else if (String.IsNullOrEmpty(resultmessage))
                        result.SetResolutionAction(DiagnosticRepairActions.Ignore);
                    break;

                case DiagnosticActions.FindProxyValues:
                    parsedSucceed = this.FindProxyValues();
                    resultmessage = parsedSucceed ? resultMessageYes : resultMessageNo;
                    if (!parsedSucceed)
                        result.SetResolutionAction(DiagnosticRepairActions.AddProxyKey);
                    break;
                case DiagnosticActions.CheckProxyValueCorrect:
                    parsedSucceed = this.CheckProxyValueCorrect(ref resultmessage);
                    if (!parsedSucceed)
                        result.SetResolutionAction(DiagnosticRepairActions.AddProxyKey);
                    break;


                /******* SYSTEM *******/
                case DiagnosticActions.FindNetworkInterfaceUp:
                    parsedSucceed = this.FindNetworkInterfaceUp();
                    resultmessage = parsedSucceed ? resultMessageYes : resultMessageNo;
                    if (!parsedSucceed)
                        result.SetResolutionAction(DiagnosticRepairActions.Ignore);
                    break;
                case DiagnosticActions.CheckNetWorkInterfaceIpAddress:
                    parsedSucceed = this.CheckNetWorkInterfaceIpAddress(ref resultmessage);
                    // On success the adapter listing gathered by the check is kept as the result
                    // text. The DHCP and DNS cases below do the same.
                    resultmessage = parsedSucceed ? resultmessage : resultMessageNo;
                    if (!parsedSucceed)
                        result.SetResolutionAction(DiagnosticRepairActions.DisplayError);
                    break;
                case DiagnosticActions.CheckNetworkInterfaceDhcp:
                    parsedSucceed = this.CheckNetworkInterfaceDhcp(ref resultmessage);
                    resultmessage = parsedSucceed ? resultmessage : resultMessageNo;
                    if (!parsedSucceed)
                        result.SetResolutionAction(DiagnosticRepairActions.DisplayError);
                    break;
                case DiagnosticActions.CheckNetworkInterfaceDns:
                    parsedSucceed = this.CheckNetworkInterfaceDns(ref resultmessage);
                    resultmessage = parsedSucceed ? resultmessage : resultMessageNo;
                    if (!parsedSucceed)
                        result.SetResolutionAction(DiagnosticRepairActions.DisplayError);
                    break;

                case DiagnosticActions.CheckServerConnection:
                    parsedSucceed = this.CheckServerConnection(ref resultmessage);
                    // This case inverts the usual pattern: success shows "OK", while failure keeps
                    // the server url that CheckServerConnection wrote into the message.
                    resultmessage = parsedSucceed ? resultMessageYes : resultmessage;
                    if (!parsedSucceed)
                        result.SetResolutionAction(DiagnosticRepairActions.DisplayError);
                    break;
                case DiagnosticActions.CheckGoogleDNSPing:
                    parsedSucceed = this.CheckGoogleDnsPing();
                    resultmessage = parsedSucceed ? resultMessageYes : resultMessageNo + "Communicate with 8.8.8.8 (Google DNS)";
                    if (!parsedSucceed)
                        result.SetResolutionAction(DiagnosticRepairActions.DisplayError);
                    break;

            }

            result.result = resultmessage;
            // When a failed check recorded an exception, the text becomes CurrentNode, " - ", then
            // the exception message, for example the manager url followed by the socket error. A
            // null CurrentNode leaves just " - " and the message.
            if (!parsedSucceed)
            {
                if (CurrentException != null)
                {
                    result.result = CurrentNode + " - " + CurrentException.Message;
                }
            }
            else
            {
                // Clearing happens only on success, so the exception stays available until a later
                // check passes.
                CurrentException = null;
            }

            return result;

        }

        /// <summary>
        /// Takes the free space of the last ready drive whose lower-cased name contains "c" and
        /// converts bytes to whole megabytes. For example, 104,857,600 bytes gives 100 and passes,
        /// while exactly 50 MB fails. When no drive matches, freeSpace stays 0 and the check
        /// passes.
        /// </summary>
        private bool CheckFreeSpace()
        {
            long freeSpace = 0;
            foreach (var drive in DriveInfo.GetDrives())
            {
                if (drive.IsReady && drive.Name.ToLower().Contains("c"))
                {
                    freeSpace = drive.TotalFreeSpace;
                }
            }
            //converting byte to mb
            if (freeSpace != 0)
            {
                // Integer division truncates: 52,428,799 bytes becomes 49 MB, not 50.
                freeSpace = (freeSpace / 1024 / 1024);
            }

            return (freeSpace == 0 || freeSpace > 50);
        }

        private bool CheckTrayStarted(ref string resultMessage)
        {
            var parsingSucceed = false;
            try
            {
                // Exactly one matching executable must exist in the bin folder. Zero or several
                // matches fail, and the count is put in the message.
                var notificationExeFilesPath = Directory.GetFiles(Utils.GetBinFolderPath(), "*.Notification.Windows.exe");
                if (notificationExeFilesPath.Length != 1)
                {
                    parsingSucceed = false;
                    resultMessage =
                        $"incorrect file number containing Notification.Windows.exe in the bin folder : { notificationExeFilesPath.Length }";
                }
                else
                {
                    foreach (var file in notificationExeFilesPath)
                    {
                        var fileinfo = new FileInfo(file);

                        // Process names carry no extension, so "A.Notification.Windows.exe" is
                        // looked up as "A.Notification.Windows". Exactly one running instance
                        // counts as launched; none or two instances fail.
                        Process[] processes = Process.GetProcessesByName(fileinfo.Name.Replace(fileinfo.Extension, string.Empty));
                        if (processes.Length == 1)
                        {
                            parsingSucceed = true;
                            resultMessage = "Launched";
                        }
                        else
                        {
                            parsingSucceed = false;
                            resultMessage = $"incorrect number of process containing Notification.Windows.exe in the bin folder : { processes.Length }";
                        }
                    }

                }

            }
            catch (Exception ex)
            {
                parsingSucceed = false;
                CurrentException = ex;
            }

            return parsingSucceed;
        }

        /// <summary>
        /// Passes only when the service reports Running. In both branches the status name (for
        /// example "Stopped") becomes the message. Any exception from getting the service or
        /// reading its status is recorded as a failure.
        /// </summary>
        private bool CheckAgentStarted(ref string resultMessage)
        {
            bool parsingSucceed;

            try
            {
                ServiceController miletiaService = Utils.GetService();

                if (miletiaService.Status == ServiceControllerStatus.Running)
                {
                    parsingSucceed = true;
                    resultMessage = miletiaService.Status.ToString();
                }
                else
                {
                    parsingSucceed = false;
                    resultMessage = miletiaService.Status.ToString();
                }
            }
            catch (Exception ex)
            {
                parsingSucceed = false;
                CurrentException = ex;
            }

            return parsingSucceed;
        }

        private bool CheckCertificate(ref string resultMessage)
        {
            bool parsingSucceed;
            try
            {
                X509Certificate2 cert;
                //if there is no certificate but node is enrolled =false so there is a probleme we cant return true

                FindNodeInConfigFile("Miletia.Is.Enrolled");
                resultMessage = CurrentNode;
                parsingSucceed = Boolean.TryParse(resultMessage, out parsingSucceed);
                var fileValue = Path.Combine(Utils.GetBinFolderPath(), "miletia_certificate.cer");
                if (File.Exists(fileValue))
                {

                    cert = new X509Certificate2(fileValue);

                    X509Chain chain = new X509Chain();
                    // Revocation is checked online for every element of the chain. A revocation
                    // server that cannot be reached can therefore make Build return false.
                    chain.ChainPolicy = new X509ChainPolicy()
                    {
                        RevocationMode = X509RevocationMode.Online,
                        RevocationFlag = X509RevocationFlag.EntireChain
                    };

                    if (chain.Build(cert))
                    {
                        parsingSucceed = true;
                        resultMessage = "Found and valid";
                    }
                    else
                    {
                        parsingSucceed = false;
                        resultMessage = "Found but building the chain failed";

                        // A certificate whose issuer equals its subject (self-signed) is accepted
                        // even when the chain cannot be built. The ordinal comparison means any
                        // difference in case makes them unequal.
                        if (String.Compare(cert.Issuer, cert.Subject, StringComparison.Ordinal) == 0)
                        {
                            parsingSucceed = true;
                            resultMessage += " [Ok for self-signed certificate]";
                        }
                    }
                }
                else if (parsingSucceed && resultMessage.ToLower() == "true" && !File.Exists(Path.Combine(Utils.GetBinFolderPath(), "miletia_certificate.cer")))
                {
                    parsingSucceed = false;
                    resultMessage = "No certificate found";
                }

                else if (resultMessage.ToLower() == "false" && !File.Exists(Path.Combine(Utils.GetBinFolderPath(), "miletia_certificate.cer")))
                {
                    parsingSucceed = true;
                    resultMessage = "No certificate found - ok for unenrolled agent";
                }
            }
            catch (Exception ex)
            {
                parsingSucceed = false;
                CurrentException = ex;
            }
            return parsingSucceed;

        }

        private bool CheckGoogleDnsPing()
        {
            bool parsingSucceed = false;
            var i = 0;
            try
            {
                // DIAGNOSTIC_PING_ADDRESS, when set, points the check at another address.
                var address = Environment.GetEnvironmentVariable("DIAGNOSTIC_PING_ADDRESS") ?? "8.8.8.8";
                Ping pingSender = new Ping();
                PingReply reply = pingSender.Send(address);
                // One ping plus up to five retries while it keeps timing out, so at most six
                // sends. Any other status ends the loop at once.
                while (reply.Status == IPStatus.TimedOut && i < 5)
                {
                    reply = pingSender.Send(address);
                    i++;
                }

                if (reply != null)
                {
                    // Compares the status name with "Success", so only IPStatus.Success passes.
                    parsingSucceed = reply.Status.ToString().Equals("Success");
                }
            }
            catch (Exception ex)
            {
                parsingSucceed = false;
                CurrentException = ex;
            }

            return parsingSucceed;
        }

        private bool CheckServerConnection(ref string resultMessage)
        {
            // Starts as true, so only a caught exception turns the result to failure.
            var parsingSucceed = true;
            try
            {
                // Loads the manager url into CurrentNode. If the key is missing, CurrentNode is
                // null and the Uri constructor throws, which is recorded.
                FindManagerUrl();
                var serverUrl = CurrentNode;
                var dnsServerUri = new Uri(serverUrl);

                Utils.TryDNSLookup(dnsServerUri);
                Utils.TryTCPConnection(dnsServerUri);

                FindNodeInConfigFile("Proxy.Url");
                var proxyValue = CurrentNode;

                FindNodeInConfigFile("Proxy.Login");
                var login = CurrentNode;

                FindNodeInConfigFile("Proxy.Password");
                var password = CurrentNode;

                WebProxy proxy = null;
                // A proxy is built only when Proxy.Url has a value; otherwise null is passed to
                // the request helper.
                if (!String.IsNullOrEmpty(proxyValue))
                {
                    proxy = new WebProxy
                    {
                        Address = new Uri(proxyValue),
                        Credentials = new NetworkCredential(login, password),
                    };
                }


                // Set before the HTTP request, so the message holds the server url even when the
                // request throws.
                resultMessage = serverUrl;
                Utils.TryHttpRequest(dnsServerUri, proxy);
            }
            catch (WebException ex)
            {
                //if it is a 404 ignore error because we don't have certificate
                var resp = ex.Response as HttpWebResponse;

                // A 404 response still proves the server answered, so it does not count as a
                // failure; no response at all does.
                if (resp == null || resp.StatusCode != HttpStatusCode.NotFound)
                {
                    parsingSucceed = false;
                    CurrentException = ex;
                }
            }
            catch (Exception ex)
            {
                parsingSucceed = false;
                CurrentException = ex;
            }
            finally
            {
                // Reloads the manager url into CurrentNode so that ExecuteDiagnostic's error
                // prefix names the server instead of the proxy password read last.
                FindManagerUrl();
            }

            return parsingSucceed;
        }

        /// <summary>
        /// Adds one line per DNS server per adapter, in the form "Name(Description) : address". It
        /// passes even when nothing is listed; it fails only when an exception is thrown.
        /// </summary>
        private bool CheckNetworkInterfaceDns(ref string messageResult)
        {
            var parsingSucceed = true;
            try
            {
                var adapters = Utils.GetNetworkInterfaces();
                foreach (var ni in adapters)
                {
                    var dns = ni.GetIPProperties().DnsAddresses;
                    foreach (var dnsAddress in dns)
                    {
                        messageResult += $"{Environment.NewLine}{ni.Name}({ni.Description}) : {dnsAddress}";
                    }
                }
            }
            catch (Exception ex)
            {
                parsingSucceed = false;
                CurrentException = ex;
            }
            return parsingSucceed;
        }

        /// <summary>
        /// Same shape as the DNS listing but for DHCP servers. Adapters without DHCP add nothing,
        /// and the check still passes.
        /// </summary>
        private bool CheckNetworkInterfaceDhcp(ref string messageResult)
        {
            var parsingSucceed = true;
            try
            {
                var adapters = Utils.GetNetworkInterfaces();
                foreach (var ni in adapters)
                {
                    var dhcp = ni.GetIPProperties().DhcpServerAddresses;
                    foreach (var dhcpAddress in dhcp)
                    {
                        messageResult += $"{Environment.NewLine}{ni.Name}({ni.Description}) : {dhcpAddress}";
                    }
                }
            }
            catch (Exception ex)
            {
                parsingSucceed = false;
                CurrentException = ex;
            }
            return parsingSucceed;
        }

        /// <summary>
        /// Lists IPv4 unicast addresses only, and passes once at least one is found. An adapter set
        /// with only IPv6 addresses fails.
        /// </summary>
        private bool CheckNetWorkInterfaceIpAddress(ref string messageResult)
        {
            var parsingSucceed = false;
            try
            {
                var adapters = Utils.GetNetworkInterfaces();

                foreach (var ni in adapters)
                {
                    var ips = ni.GetIPProperties().UnicastAddresses;
                    foreach (var address in ips)
                    {
                        if (address.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            messageResult += $"{Environment.NewLine}{ni.Name}({ni.Description}) : {address.Address}";
                            parsingSucceed = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                parsingSucceed = false;
                CurrentException = ex;
            }
            return parsingSucceed;
        }

        private bool FindNetworkInterfaceUp()
        {
            try
            {
                var adapters = Utils.GetNetworkInterfaces();
                // Passes when the helper returns at least one adapter; an empty list fails without
                // recording an exception.
                return adapters.Count > 0;
            }
            catch (Exception e)
            {
                CurrentException = e;
                return false;
            }
        }

        private bool CheckProxyValueCorrect(ref string resultMessage)
        {
            bool parsingSucceed;
            try
            {
                //Find url proxy
                FindNodeInConfigFile("Proxy.Url");
                var proxyUrl = CurrentNode;

                //Find login proxy
                FindNodeInConfigFile("Proxy.Login");
                var login = CurrentNode;

                //Find password proxy
                FindNodeInConfigFile("Proxy.Password");
                var password = CurrentNode;

                //Find Communication url
                FindNodeInConfigFile("Communication.Url");
                var communicationUrlValue = CurrentNode;

                resultMessage = String.IsNullOrEmpty(proxyUrl) ? resultMessageYes : new Uri(proxyUrl).ToString();

                // A WebProxy without an Address is kept for the no-proxy branch below.
                WebProxy proxy = new WebProxy();
                if (!String.IsNullOrEmpty(proxyUrl))
                {
                    ICredentials credential = new NetworkCredential()
                    {
                        UserName = login,
                        Password = password,
                    };

                    proxy.Address = new Uri(proxyUrl);
                    proxy.Credentials = credential;
                    Uri communicationUrl = new Uri(communicationUrlValue);

                    // GetProxy returns the proxy address unless the destination is bypassed.
                    // Equality therefore means traffic to the communication url would use the
                    // proxy, and only then is a real request tried through it.
                    parsingSucceed = (proxy.GetProxy(communicationUrl) == proxy.Address);
                    if (parsingSucceed)
                    {
                        Utils.TryHttpRequest(communicationUrl, proxy);
                    }
                }
                else
                {
                    var uri = new Uri(communicationUrlValue);
                    // With no Address set, GetProxy returns the destination itself. This branch
                    // therefore passes whenever Communication.Url parses, and fails with a
                    // recorded exception when it is missing or malformed.
                    parsingSucceed = (uri == proxy.GetProxy(uri));
                }

            }
            catch (Exception ex)
            {
                parsingSucceed = false;
                CurrentException = ex;
            }
            finally
            {
                // Reloads Proxy.Url so that the error prefix ExecuteDiagnostic builds shows the
                // proxy url instead of the communication url.
                FindNodeInConfigFile("Proxy.Url");
            }

            return parsingSucceed;
        }

        private bool FindProxyValues()
        {
            bool parsingSucceed;
            try
            {
                // All three proxy keys must each appear exactly once. A single missing or
                // duplicated key fails the whole lookup.
                parsingSucceed = this.FindNodeInConfigFile("Proxy.Login");
                parsingSucceed &= this.FindNodeInConfigFile("Proxy.Password");
                parsingSucceed &= FindNodeInConfigFile("Proxy.Url");
            }
            catch (Exception ex)
            {
                CurrentException = ex;
                parsingSucceed = false;
            }

            return parsingSucceed;
        }

        /// <summary>
        /// Reads the value FindSavedHash left in CurrentNode. That value is expected to be a Guid
        /// followed by '&amp;'-separated mac addresses.
        /// </summary>
        private bool CheckSavedHashCorrect(ref string resultMessage)
        {
            bool parsingSucceed = true;
            Guid savedGuid = Guid.Empty;
            try
            {
                resultMessage = CurrentNode;
                // For example, "<guid>&<mac1>&<mac2>" splits into three parts. The first part must
                // parse as a Guid, or the constructor throws.
                var splittedValue = CurrentNode.Split('&');
                var guidString = splittedValue[0];
                savedGuid = new Guid(guidString);

                for (int i = 1; i < splittedValue.Length; i++)
                {
                    // Every part after the Guid is validated. Once one fails, the result stays
                    // false and the message shows the whole stored value.
                    parsingSucceed &= Utils.ValidateAddrMac(splittedValue[i]);
                    if (!parsingSucceed)
                    {
                        resultMessage = "The saved Hash mac Address are not correct : " + CurrentNode;
                    }
                }

                // A value holding only a Guid still passes, but the message notes that no mac
                // address is present.
                if (splittedValue.Length == 1)
                {
                    resultMessage = "The saved hash has no mac address : " + CurrentNode;
                }
            }
            catch (Exception ex)
            {
                // savedGuid still being Empty means the Guid constructor threw, so the value is
                // reported as corrupted instead of recording the exception.
                if (savedGuid == Guid.Empty && resultMessage != null)
                {
                    resultMessage = "The saved Hash is corrupted : " + CurrentNode;
                }
                else
                {
                    CurrentException = ex;
                }

                // The result is false whenever a message had been set before the exception.
                parsingSucceed = resultMessage == null;
            }

            return parsingSucceed;
        }

        private bool FindSavedHash()
        {
            try
            {
                return FindNodeInConfigFile("Agent.Last.Identity");
            }
            catch (Exception ex)
            {
                CurrentException = ex;
                return false;
            }
        }

        private bool CHeckKindOfIdentifier(ref string resultMessage)
        {
            bool parsingSucceed;
            try
            {
                // Accepts "sid" or "mac" in any case: "MAC" passes, and an empty value fails. A
                // null CurrentNode makes ToLowerInvariant throw, which is recorded as a failure.
                resultMessage = CurrentNode;
                parsingSucceed = (resultMessage.ToLowerInvariant() == "sid" || resultMessage.ToLowerInvariant() == "mac");
            }
            catch (Exception ex)
            {
                parsingSucceed = false;
                CurrentException = ex;
            }

            return parsingSucceed;
        }

        private bool FindKindOfIdentifier()
        {
            try
            {
                return FindNodeInConfigFile("Identifier.Mode");
            }
            catch (Exception ex)
            {
                CurrentException = ex;
                return false;
            }
        }

        private bool CheckPulseState(ref string resultMessage)
        {
            bool parsingSucceed;
            try
            {
                resultMessage = CurrentNode;
                int parsedInt;
                // The delay must be an integer of at least 30. "45" passes, "20" fails, and "30s"
                // fails to parse.
                parsingSucceed = Int32.TryParse(resultMessage, out parsedInt);
                if (parsingSucceed)
                {
                    parsingSucceed = parsedInt >= 30;
                }
            }
            catch (Exception ex)
            {
                parsingSucceed = false;
                CurrentException = ex;
            }

            return parsingSucceed;
        }

        private bool FindPulseState()
        {
            try
            {
                return FindNodeInConfigFile("Miletia.Pulse.Delay");
            }
            catch (Exception ex)
            {
                CurrentException = ex;
                return false;
            }
        }

        private bool CheckEnrollmentState(ref string resultMessage)
        {
            bool parsingSucceed;
            try
            {
                resultMessage = CurrentNode;
                // The result is true whenever the value parses as a Boolean, so "False" passes
                // too. Text that is not a Boolean fails.
                parsingSucceed = Boolean.TryParse(resultMessage, out parsingSucceed);
                // An enrolled agent ("true") fails when no certificate file sits in the bin
                // folder.
                if (parsingSucceed && resultMessage.ToLower() == "true" && !File.Exists(Path.Combine(Utils.GetBinFolderPath(), "miletia_certificate.cer")))
                {
                    parsingSucceed = false;
                    resultMessage = "No certificate found.";
                }
            }
            catch (Exception ex)
            {
                parsingSucceed = false;
                CurrentException = ex;
            }

            return parsingSucceed;
        }

        private bool FindEnrollmentState()
        {
            try
            {
                return FindNodeInConfigFile("Miletia.Is.Enrolled");
            }
            catch (Exception ex)
            {
                CurrentException = ex;
                return false;
            }
        }

        /// <summary>
        /// Public lookup behind every Find wrapper. It requires exactly one value for the key: a
        /// null list, no values or several values set CurrentNode to null and return false.
        /// </summary>
        public bool FindNodeInConfigFile(string configNode)
        {
            bool parsingSucceed;
            var configNodeValues = Utils.GetAllNodeValuesFromConfigNode(configNode, DiagnosticToolProcess.configFile);

            if (configNodeValues == null || configNodeValues.Count > 1 || configNodeValues.Count == 0)
            {
                parsingSucceed = false;
                CurrentNode = null;
            }
            else
            {
                parsingSucceed = true;
                CurrentNode = configNodeValues[0];
            }

            return parsingSucceed;
        }

        private bool CheckManagerUrl(ref string resultMessage)
        {
            bool parsingSucceed;
            try
            {
                // Uses the url FindManagerUrl left in CurrentNode; a null value makes the
                // constructor throw, which is recorded.
                var uri = new Uri(CurrentNode);

                resultMessage = uri.ToString();

                Ping ping = new Ping();
                PingReply reply = ping.Send(uri.DnsSafeHost);
                if (reply != null)
                {
                    if (!reply.Status.ToString().Equals("Success"))
                    {
                        parsingSucceed = false;
                        resultMessage = "Manager Url can't be ping";
                        // Returns early with the text ExecuteDiagnostic matches to choose Ignore
                        // instead of AddManagerUrlKey.
                        return parsingSucceed;
                    }
                }

                // Searches the whole url text, so "localhost" appearing anywhere, including in the
                // path, fails the check.
                if (resultMessage.Contains("localhost"))
                {
                    resultMessage = "Manager Url is on localhost";
                    parsingSucceed = false;
                }
                else
                {
                    parsingSucceed = true;
                }

            }
            catch (Exception ex)
            {
                parsingSucceed = false;
                CurrentException = ex;
            }

            return parsingSucceed;
        }

        private bool FindManagerUrl()
        {
            try
            {
                return FindNodeInConfigFile("Communication.Url");
            }
            catch (Exception ex)
            {
                CurrentException = ex;
                return false;
            }
        }

        /// <summary>
        /// Reads and parses the file at ConfigFilePath; a missing file or malformed XML is recorded
        /// as an exception. The parsed document is published to configFile only when the check
        /// passes, so later key lookups depend on this check.
        /// </summary>
        private bool CheckConfigFile()
        {
            var parsingSucceed = true;

            try
            {
                using (var sr = File.OpenText(DiagnosticToolProcess.ConfigFilePath))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(sr.ReadToEnd());
                    foreach (XmlNode node in doc.GetElementsByTagName("*"))
                    {
                        if (!String.IsNullOrEmpty(node.InnerText))
                        {
                            parsingSucceed = false;
                        }
                    }
                    if (parsingSucceed)
                    {
                        DiagnosticToolProcess.configFile = doc;
                    }
                }
            }
            catch (Exception ex)
            {
                CurrentException = ex;
                parsingSucceed = false;
            }
            return parsingSucceed;
        }

        private bool OpenConfigFile()
        {
            bool parsingSucceed = true;

            try
            {
                // Opening and immediately closing the file only proves that it exists and is
                // readable.
                using (File.OpenRead(DiagnosticToolProcess.ConfigFilePath))
                {
                }
            }
            catch (Exception ex)
            {
                CurrentException = ex;
                parsingSucceed = false;
            }
            return parsingSucceed;
        }

        public string CreateReportFile(string DiagnosticText)
        {
            var tempFolderReport = Path.Combine(Path.GetTempPath(), "MiletiaDiagnosticReport");
            Directory.CreateDirectory(tempFolderReport);
            var path = Utils.GetBinFolderPath();

            // Copy all logs
            for (int i = 0; i < 6; i++)
            {
                CopyFiles(i, "Log.Service.xml", tempFolderReport, path);
                CopyFiles(i, "Log.proVLocker.xml", tempFolderReport, path);
                CopyFiles(i, "Log.Notification.xml", tempFolderReport, path);
            }

            // Copy configFIle
            CopyFiles(0, "Miletia.config", tempFolderReport, path);

            // Create Log Diagnostique File in the report folder
            using (StreamWriter sW = File.CreateText(Path.Combine(tempFolderReport, "Diagnostic.txt")))
            {
                sW.Write(DiagnosticText);
            }


            // Slashes are replaced because they would act as path separators. The date text
            // follows the current culture, and a report made earlier on the same day is deleted
            // and replaced.
            var currentDate = DateTime.UtcNow.ToShortDateString().Replace("/", "_");
            var zipFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), $"diagnosticReport{currentDate}.zip");

            if (File.Exists(zipFile))
            {
                File.Delete(zipFile);
            }
            using (FileStream fileStream = File.Create(zipFile))
            using (ZipOutputStream zipStream = new ZipOutputStream(fileStream))
            {
                zipStream.SetLevel(3); //0-9, 9 being the highest level of compression

                // folderOffset = length of the source directory + 1 for the \\ in front of the file name inside the zip
                int folderOffset = tempFolderReport.Length + (tempFolderReport.EndsWith("\\") ? 0 : 1);

                Utils.CompressFolder(tempFolderReport, zipStream, folderOffset);

                // With this set, Close also closes the FileStream; the using blocks then dispose
                // objects that are already closed.
                zipStream.IsStreamOwner = true;	// makes the Close also Close the underlying stream
                zipStream.Close();
            }

            // The temp folder and all its copies are removed, leaving only the zip on the desktop,
            // whose path is returned.
            Directory.Delete(tempFolderReport, true);
            return zipFile;
        }

        private void CopyFiles(int i, string name, string tempFolderReport, string path)
        {
            // Index 0 uses the name unchanged; other indexes append a dot and the number. A copy
            // already in the temp folder is deleted first, so File.Copy does not throw on an
            // existing target.
            var filePath = i == 0 ? name : name + "." + i;
            var logFilePath = Path.Combine(path, filePath);
            if (File.Exists(logFilePath))
            {
                var destination = Path.Combine(tempFolderReport, filePath);
                if (File.Exists(destination))
                {
                    File.Delete(destination);
                }
                File.Copy(logFilePath, Path.Combine(tempFolderReport, filePath));
            }
        }

        public void DeleteReportFile(string zipFile)
        {
            File.Delete(zipFile);
        }

        public void RestartService()
        {
            try
            {
                // The outcome is stored in ServiceRestarted instead of being returned; any
                // exception sets it to false and is recorded.
                this.ServiceRestarted = Utils.RestartService();
            }
            catch (Exception ex)
            {
                ServiceRestarted = false;
                CurrentException = ex;
            }
        }
    }
}

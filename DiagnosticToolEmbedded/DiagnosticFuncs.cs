/*
 * Implements the repair side of the diagnostic tool and the helpers it shares. A StringResult
 * holds one diagnostic action, a result message and a repair delegate. SetResolutionAction maps a
 * DiagnosticRepairActions value to one of its private repair methods, and ExecuteRepairAction runs
 * that delegate with arguments from the caller. The repairs either edit the shared XmlDocument in
 * DiagnosticToolProcess.configFile through Utils, which saves it to
 * DiagnosticToolProcess.ConfigFilePath, or rewrite the config file on disk. On failure they store
 * the exception in DiagnosticToolProcess.CurrentException and set actionRepair to FAILED, while
 * Utils also finds the agent's bin folder, restarts the agent service, probes the network and zips
 * folder trees.
 */
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.ServiceProcess;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;

namespace DiagnosticToolEmbedded
{
    /// <summary>
    /// Pairs a diagnostic action with its outcome text and an optional repair. The restart, file
    /// and hash reset repairs clear resolutionAction when they succeed. Every repair that catches
    /// an exception sets actionRepair to FAILED, except ReplaceConfigFile, which switches itself to
    /// SetDefaultFile instead.
    /// </summary>
    public class StringResult
    {
        #region ctor
        /// <summary>
        /// Only action is set here. actionRepair and InitialAction keep their enum defaults, the
        /// first member of each, and resolutionAction stays null until SetResolutionAction is
        /// called.
        /// </summary>
        public StringResult(DiagnosticActions action)
        {
            this.action = action;
        }
        #endregion

        #region PrivateVar
        /// <summary>
        /// Repair last chosen by SetResolutionAction; a repair method that catches an exception
        /// overwrites it with FAILED.
        /// </summary>
        public DiagnosticRepairActions actionRepair;
        public DiagnosticActions InitialAction;
        public DiagnosticActions action;
        #endregion

        #region Method
        /// <summary>
        /// Message for the last outcome; the repair methods write it and callers read it.
        /// </summary>
        public string result { get; set; }

        public delegate void resolutionActionMethod(params string[] args);
        /// <summary>
        /// Delegate run by ExecuteRepairAction. It is null before SetResolutionAction, for repair
        /// values that have no case in the switch, and after a repair that clears it.
        /// </summary>
        public resolutionActionMethod resolutionAction { get; set; }

        /// <summary>
        /// Invokes resolutionAction with no null check, so a runnable repair must have been chosen
        /// first, or a NullReferenceException results. args is passed through unchanged, and each
        /// repair checks its own argument count.
        /// </summary>
        public void ExecuteRepairAction(string[] args)
        {
            resolutionAction(args);
        }

        /// <summary>
        /// Maps the repair enum to a private method. DisplayError, FAILED and Ignore have no case,
        /// so mAction stays null and resolutionAction is cleared; for example,
        /// SetResolutionAction(Ignore) leaves nothing to execute.
        /// </summary>
        public void SetResolutionAction(DiagnosticRepairActions actionParam)
        {
            resolutionActionMethod mAction = null;
            actionRepair = actionParam;
            switch (actionRepair)
            {
                case DiagnosticRepairActions.ReplaceConfigFile:
                    mAction = ReplaceConfigFile;
                    break;
                case DiagnosticRepairActions.SetDefaultFile:
                    mAction = SetDefaultFile;
                    break;
                case DiagnosticRepairActions.AddManagerUrlKey:
                    mAction = AddManagerUrlKey;
                    break;
                case DiagnosticRepairActions.AddEnrollmentStateKey:
                    mAction = AddEnrollmentStateKey;
                    break;
                case DiagnosticRepairActions.AddIdentityKey:
                    mAction = AddIdentityKey;
                    break;
                case DiagnosticRepairActions.DeleteSavedHashKey:
                    mAction = DeleteSavedHashKey;
                    break;
                case DiagnosticRepairActions.AddProxyKey:
                    mAction = AddProxyKey;
                    break;
                case DiagnosticRepairActions.StartAgentService:
                    mAction = RestartService;
                    break;
                case DiagnosticRepairActions.StartAgentTray:
                    mAction = RestartTray;
                    break;
            }
            resolutionAction = mAction;
        }

        /// <summary>
        /// Finds the tray executable in the bin folder by its file-name pattern, kills every
        /// process whose name is that file name without its extension, then starts the executable
        /// again. Exactly one matching file is required; zero or several matches throw, and the
        /// catch reports a failure.
        /// </summary>
        private void RestartTray(string[] args)
        {
            try
            {
                string[] notificationExeFilesPath = Directory.GetFiles(Utils.GetBinFolderPath(), "*.Notification.Windows.exe");

                if (notificationExeFilesPath.Length != 1)
                {
                    throw new Exception(string.Format("incorrect file number containing Notification.Windows.exe in the bin folder : {0}", notificationExeFilesPath.Length));
                }

                foreach (string s in notificationExeFilesPath)
                {
                    var info = new FileInfo(s);
                    // Process names have no .exe suffix, so the extension is removed from the file
                    // name; for example, X.Notification.Windows.exe becomes the process name
                    // X.Notification.Windows.
                    var processes = Process.GetProcessesByName(info.Name.Replace(info.Extension, string.Empty));
                    if (processes.Length > 0)
                    {
                        foreach (Process p in processes)
                        {
                            p.Kill();
                        }
                    }
                    // Runs whether or not an instance was found, so this also launches a tray that
                    // was not running.
                    Process.Start(s);
                }
                result = "Restart tray successful";
                resolutionAction = null;
            }
            catch (Exception e)
            {
                DiagnosticToolProcess.CurrentException = e;
                result = "Failed to restart the service";
                actionRepair = DiagnosticRepairActions.FAILED;
            }
        }

        /// <summary>
        /// Delegates to Utils.RestartService. Any exception from finding the bin folder, killing
        /// processes or starting the service ends up in the catch.
        /// </summary>
        private void RestartService(string[] args)
        {
            try
            {
                Utils.RestartService();
                result = "Restart service successful";
                resolutionAction = null;
            }
            catch (Exception e)
            {
                DiagnosticToolProcess.CurrentException = e;
                result = "Failed to restart the service";
                actionRepair = DiagnosticRepairActions.FAILED;
            }
        }

        /// <summary>
        /// Expects exactly three arguments, in the order proxy URL, login, password. Any other
        /// count throws an empty exception, which is caught and reported like any other failure.
        /// Each RemoveAndReplaceNodes call saves the document itself, so the file is written once
        /// per key.
        /// </summary>
        private void AddProxyKey(string[] args)
        {
            try
            {
                if (args == null || args.Length != 3)
                {
                    throw new Exception();
                }
                string proxyUrl = args[0];
                string login = args[1];
                string password = args[2];
                XmlDocument doc = DiagnosticToolProcess.configFile;
                Utils.RemoveAndReplaceNodes(doc, "Proxy.Url", proxyUrl);
                Utils.RemoveAndReplaceNodes(doc, "Proxy.Login", login);
                Utils.RemoveAndReplaceNodes(doc, "Proxy.Password", password);
            }
            catch (Exception e)
            {
                DiagnosticToolProcess.CurrentException = e;
                result = "Failed to edit the proxies value";
                actionRepair = DiagnosticRepairActions.FAILED;
            }
        }

        /// <summary>
        /// Removes the saved identity entry from the config file through Utils.RemoveNode;
        /// failures are recorded the same way as in the other key repairs.
        /// </summary>
        private void DeleteSavedHashKey(string[] args)
        {
            try
            {
                Utils.RemoveNode(DiagnosticToolProcess.configFile, "Agent.Last.Identity");
                result = "Last Identity value successfully removed";
                resolutionAction = null;
            }
            catch (Exception e)
            {
                DiagnosticToolProcess.CurrentException = e;
                result = "Failed to remove the Last Identity value";
                actionRepair = DiagnosticRepairActions.FAILED;
            }
        }

        /// <summary>
        /// Takes the new identifier mode as its only argument and replaces every entry under that
        /// key with a single new one.
        /// </summary>
        private void AddIdentityKey(string[] args)
        {
            try
            {
                if (args == null || args.Length != 1)
                {
                    throw new Exception();
                }
                string mode = args[0];
                XmlDocument doc = DiagnosticToolProcess.configFile;
                Utils.RemoveAndReplaceNodes(doc, "Identifier.Mode", mode);
                doc.Save(DiagnosticToolProcess.ConfigFilePath);
            }
            catch (Exception e)
            {
                DiagnosticToolProcess.CurrentException = e;
                result = "Failed to set the new Identifier mode";
                actionRepair = DiagnosticRepairActions.FAILED;
            }
        }

        /// <summary>
        /// Takes the enrollment state as its only argument. Every existing entry with that key is
        /// removed and one new entry holding the value is appended.
        /// </summary>
        private void AddEnrollmentStateKey(string[] args)
        {
            try
            {
                if (args == null || args.Length != 1)
                {
                    throw new Exception();
                }
                string enrollmentState = args[0];
                Utils.RemoveAndReplaceNodes(DiagnosticToolProcess.configFile, "Miletia.Is.Enrolled", enrollmentState);
            }
            catch (Exception e)
            {
                DiagnosticToolProcess.CurrentException = e;
                result = "Failed to set the new Enrollment state";
                actionRepair = DiagnosticRepairActions.FAILED;
            }
        }

        /// <summary>
        /// Takes the manager URL as its only argument and replaces the Communication.Url entries
        /// with one entry holding it.
        /// </summary>
        private void AddManagerUrlKey(string[] args)
        {
            try
            {
                if (args == null || args.Length != 1)
                {
                    throw new Exception();
                }
                string managerUrlKey = args[0];
                Utils.RemoveAndReplaceNodes(DiagnosticToolProcess.configFile, "Communication.Url", managerUrlKey);
            }
            catch (Exception e)
            {
                DiagnosticToolProcess.CurrentException = e;
                result = "Failed to set the new Manager Url Key";
                actionRepair = DiagnosticRepairActions.FAILED;
            }
        }

        /// <summary>
        /// Overwrites the file at ConfigFilePath with the embedded default configuration resource,
        /// or writes Miletia.config in the bin folder when no config file was found.
        /// The shared XmlDocument in memory is not reloaded by this method.
        /// </summary>
        private void SetDefaultFile(string[] args)
        {
            try
            {
                var path = DiagnosticToolProcess.ConfigFilePath ?? Path.Combine(Utils.GetBinFolderPath(), "Miletia.config");
                if (File.Exists(path))
                {
                    File.Delete(path);
                    Thread.Sleep(1000);
                }

                // File.CreateText creates or truncates the file and writes UTF-8, so the resource
                // text is stored as it is.
                using (StreamWriter outfile = File.CreateText(path))
                {
                    outfile.Write(DiagnosticToolEmbedded.Properties.Resources.miletia_config);
                }
                resolutionAction = null;
                result = DiagnosticToolProcess.resultMessageYes;
            }
            catch (Exception e)
            {
                DiagnosticToolProcess.CurrentException = e;
                result = "Failed to set the defaut file";
                actionRepair = DiagnosticRepairActions.FAILED;
            }
        }

        /// <summary>
        /// Restores the config from a .bak copy in the bin folder. When there is no backup, or the
        /// copy throws, it does not mark FAILED. Instead it switches this result's repair to
        /// SetDefaultFile, so the next ExecuteRepairAction writes the default config.
        /// </summary>
        private void ReplaceConfigFile(string[] args)
        {
            try
            {
                var path = Path.Combine(Utils.GetBinFolderPath(), "Miletia.config.bak");
                if (File.Exists(path))
                {
                    // Removing .bak gives the live file name in the same folder. File.Delete does
                    // nothing when that file is absent, and File.Copy without overwrite needs the
                    // target to be gone.
                    string pathConfig = path.Replace(".bak", "");
                    File.Delete(pathConfig);
                    File.Copy(path, pathConfig);
                    result = "Config file successfully replaced";
                    resolutionAction = null;
                }
                else
                {
                    SetResolutionAction(DiagnosticRepairActions.SetDefaultFile);
                    result = "Failed to use the backup config file";
                }
            }
            catch (Exception)
            {
                SetResolutionAction(DiagnosticRepairActions.SetDefaultFile);
                result = "Failed to use the backup config file";
            }
        }
        #endregion
    }

    /// <summary>
    /// Stateless helpers. The config helpers work on an XmlDocument passed in and save it to
    /// DiagnosticToolProcess.ConfigFilePath.
    /// </summary>
    public static class Utils
    {
        #region Method
        /// <summary>
        /// Finds the agent's bin folder. It tries the ImagePath of either of two service registry
        /// keys, accepted only if the agent executable exists there, then fixed install paths, and
        /// last the current directory if it holds the config file. Each fallback applies only while
        /// path is still null, so the first hit wins, and null is returned when nothing matches.
        /// </summary>
        public static string GetBinFolderPath()
        {
            string path = null;
            // Find The Service Image path
            RegistryKey dranoNo = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\Dranono Device Agent Service\", false);
            dranoNo = dranoNo == null ? Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\PrisaRex Device Agent Service\", false) : dranoNo;
            if (dranoNo != null)
            {
                // ImagePath is treated as the executable's full path, and its folder is rebuilt by
                // dropping the last backslash-separated segment.
                string imagePath = dranoNo.GetValue("ImagePath").ToString();
                dranoNo.Close();

                if (!string.IsNullOrEmpty(imagePath))
                {
                    // Keeps every segment except the last, each followed by a backslash; for
                    // example, C:\A\bin\agent.exe yields C:\A\bin\. A value with no backslash
                    // yields an empty folder, so the existence check then looks in the current
                    // directory.
                    int count = 0;
                    string folderPath = string.Empty;
                    string[] splittedImagePath = imagePath.Split('\\');

                    foreach (var s in splittedImagePath)
                    {
                        if (splittedImagePath.Length > 1 && count != splittedImagePath.Length - 1)
                        {
                            folderPath += s + "\\";
                        }
                        count++;
                    }
                    if (File.Exists(Path.Combine(folderPath, "DranoNo.Agent.Windows.exe")))
                    {
                        path = folderPath;
                    }
                }
            }

            path = path == null && File.Exists(@"C:\Program Files\dranoNo\dranoNo Device Agent\Device Agent\bin\DranoNo.Agent.Windows.exe") ? @"C:\Program Files\dranoNo\dranoNo Device Agent\Device Agent\bin\" : path;
            path = path == null && File.Exists(@"C:\Program Files (x86)\dranoNo\dranoNo Device Agent\Device Agent\bin\DranoNo.Agent.Windows.exe") ? @"C:\Program Files (x86)\dranoNo\dranoNo Device Agent\Device Agent\bin\" : path;
            path = path == null && File.Exists(@"C:\Program Files\PrisarexW\PrisarexW Device Agent\Device Agent\bin\PrisarexW.Agent.Windows.exe") ? @"C:\Program Files\calletra\prisarex Device Agent\Device Agent\bin\" : path;
            path = path == null && File.Exists(@"C:\Program Files (x86)\PrisarexW\PrisarexW Device Agent\Device Agent\bin\PrisarexW.agent.windows.exe") ? @"C:\Program Files (x86)\calletra\prisarex Device Agent\Device Agent\bin\" : path;
            // Environment.CurrentDirectory has no trailing backslash, unlike the other results;
            // callers combine it with Path.Combine or Directory.GetFiles, which accept both forms.
            path = path == null && File.Exists(Path.Combine(Environment.CurrentDirectory, "Miletia.config")) ? Environment.CurrentDirectory : path;
            return path;
        }

        /// <summary>
        /// Saves the document, removes every entry whose key attribute equals name from its own
        /// parent, appends one new add element with that key and value to the config's appSettings
        /// element, and saves again. Duplicates collapse to one; for example, two entries with the
        /// same key become a single entry holding the new value.
        /// </summary>
        public static void RemoveAndReplaceNodes(XmlDocument doc, string name, string value)
        {
            doc.Save(DiagnosticToolProcess.ConfigFilePath);
            Utils.RemoveAllNodeValuesFromConfigNode(name, doc);
            XmlElement key = doc.CreateElement("add");
            key.SetAttribute("key", name);
            key.SetAttribute("value", value);
            doc.SelectSingleNode("//appSettings").AppendChild(key);
            doc.Save(DiagnosticToolProcess.ConfigFilePath);
        }

        /// <summary>
        /// Removes every element whose key attribute equals name from its parent, then saves the
        /// document to ConfigFilePath. When nothing matches, nothing is removed.
        /// </summary>
        public static void RemoveNode(XmlDocument doc, string name)
        {
            XmlNodeList elems = doc.SelectNodes("//*[@key='" + name + "']");
            if (elems != null)
            {
                // Count reads the whole list before any node is detached.
                for (int i = elems.Count - 1; i >= 0; i--)
                {
                    elems[i].ParentNode.RemoveChild(elems[i]);
                }
            }
            doc.Save(DiagnosticToolProcess.ConfigFilePath);
        }

        /// <summary>
        /// Accepts six two-digit hex octets joined all by hyphens or all by colons, or twelve hex
        /// digits with no separator. For example, 00-1A-2B-3C-4D-5E and 001A2B3C4D5E match, but
        /// 00-1A:2B-3C-4D-5E does not.
        /// </summary>
        public static Boolean ValidateAddrMac(string addrMac)
        {
            var regex = new Regex(@"^([0-9a-fA-F]{2}(?:(?:-[0-9a-fA-F]{2}){5}|(?::[0-9a-fA-F]{2}){5}|[0-9a-fA-F]{10}))$");
            return regex.IsMatch(addrMac);
        }

        /// <summary>
        /// Returns the adapters that are up, leaving out tunnel and loopback types; the list is
        /// empty when none qualify.
        /// </summary>
        public static IList<NetworkInterface> GetNetworkInterfaces()
        {
            IList<NetworkInterface> result = new List<NetworkInterface>();
            foreach (NetworkInterface card in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (card.OperationalStatus == OperationalStatus.Up && card.NetworkInterfaceType != NetworkInterfaceType.Tunnel && card.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                {
                    result.Add(card);
                }
            }

            return result;
        }

        /// <summary>
        /// Resolves the URI's host and returns the last address in the list as text, or an empty
        /// string if the list is empty. Resolution errors from Dns.GetHostEntry propagate to the
        /// caller.
        /// </summary>
        public static string TryDNSLookup(Uri uri)
        {
            string result = string.Empty;
            // Look up Domain Name
            IPHostEntry ipa = Dns.GetHostEntry(uri.DnsSafeHost);

            foreach (var ip in ipa.AddressList)
            {
                result = ip.ToString();
            }

            return result;
        }

        /// <summary>
        /// Returns true if a TCP connect to the URI's host and port succeeds. Only SocketException
        /// becomes false; other exceptions propagate after the finally closes the client. The port
        /// comes from the URI, so https without an explicit port uses 443.
        /// </summary>
        public static bool TryTCPConnection(Uri uri)
        {
            bool TCPConnectionSucceed = false;
            var testTCPConnection = new TcpClient();
            try
            {
                testTCPConnection.Connect(uri.DnsSafeHost, uri.Port);
                TCPConnectionSucceed = true;
            }
            catch (SocketException)
            {
            }
            finally
            {
                testTCPConnection.Close();
            }

            return TCPConnectionSucceed;
        }

        /// <summary>
        /// Posts a short ASCII body to the URI with /DiagnosticToolCheck appended and treats any
        /// response as success. Failures surface as exceptions from GetRequestStream or
        /// GetResponse, including WebException for HTTP error statuses and for the 30-second
        /// timeout.
        /// </summary>
        public static void TryHttpRequest(Uri uri, WebProxy proxy = null)
        {
            var url = uri + "/DiagnosticToolCheck";

            var postData = "test";
            var data = System.Text.Encoding.ASCII.GetBytes(postData);

            HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(url);

            req.Method = "POST";
            req.ContentType = "application/x-www-form-urlencoded";
            req.Timeout = 30000;
            req.KeepAlive = false;
            req.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
            req.ContentType = "application/x-www-form-urlencoded";

            req.ContentLength = data.Length;

            // Without a proxy argument, the request keeps its default proxy setting.
            if (proxy != null)
            {
                req.Proxy = proxy;
            }

            using (var stream = req.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
            }
            req.ServicePoint.Expect100Continue = false;

            req.GetResponse().GetResponseStream().Close();
        }

        /// <summary>
        /// Scans every element at any depth and collects, in document order, the value attribute of
        /// each element whose key attribute equals configNode. Elements that have the key but no
        /// value are skipped, and no match gives an empty list.
        /// </summary>
        public static List<string> GetAllNodeValuesFromConfigNode(string configNode, XmlDocument doc)
        {
            var nodes = doc.GetElementsByTagName("*");
            var values = new List<string>();
            foreach (XmlNode node in nodes)
            {
                if (node.Attributes != null && node.Attributes["key"] != null && node.Attributes["key"].Value == configNode &&
                node.Attributes["value"] != null)
                {
                    values.Add(node.Attributes["value"].Value);
                }
            }
            return values;
        }

        /// <summary>
        /// Uses the same match as GetAllNodeValuesFromConfigNode but collects the nodes first. The
        /// list from GetElementsByTagName is live, so removing nodes inside the scan would change
        /// it mid-loop.
        /// </summary>
        public static void RemoveAllNodeValuesFromConfigNode(string configNode, XmlDocument doc)
        {
            var nodes = doc.GetElementsByTagName("*");
            var nodesToRemove = new List<XmlNode>();
            foreach (XmlNode node in nodes)
            {
                if (node.Attributes != null && node.Attributes["key"] != null && node.Attributes["key"].Value == configNode &&
                node.Attributes["value"] != null)
                {
                    nodesToRemove.Add(node);
                }
            }
            foreach (XmlNode node in nodesToRemove)
            {
                node.ParentNode.RemoveChild(node);
            }
        }

        /// <summary>
        /// Adds every file under path to the open zip stream, handling a folder's files before
        /// recursing into its subfolders. Entry names are the full paths with the first
        /// folderOffset characters removed, then normalised by ZipEntry.CleanName. For example,
        /// with an offset equal to the length of C:\logs\, the file C:\logs\a\b.txt becomes
        /// a/b.txt; the caller owns zipStream and must finish and close it.
        /// </summary>
        public static void CompressFolder(string path, ZipOutputStream zipStream, int folderOffset)
        {
            string[] files = Directory.GetFiles(path);
            foreach (string filename in files)
            {
                FileInfo fi = new FileInfo(filename);
                ZipEntry entry = new ZipEntry(ZipEntry.CleanName(filename.Substring(folderOffset)));
                entry.DateTime = fi.LastWriteTime;
                entry.Size = fi.Length;
                zipStream.PutNextEntry(entry);
                byte[] buffer = new byte[4096];
                using (FileStream streamReader = File.OpenRead(filename))
                {
                    StreamUtils.Copy(streamReader, zipStream, buffer);
                }
                zipStream.CloseEntry();
            }
            string[] folders = Directory.GetDirectories(path);
            foreach (string folder in folders)
            {
                CompressFolder(folder, zipStream, folderOffset);
            }
        }

        /// <summary>
        /// Picks the service name according to which agent executable is present in the bin folder.
        /// If the first one is absent, the second name is used without checking it, and a null bin
        /// folder makes Path.Combine throw.
        /// </summary>
        public static ServiceController GetService()
        {
            string serviceName;
            if (File.Exists(Path.Combine(Utils.GetBinFolderPath(), "DranoNo.Agent.Windows.exe")))
            {
                serviceName = "DranoNo Device Agent Service";
            }
            else
            {
                serviceName = "Prisarex Device Agent Service";
            }
            return new ServiceController(serviceName);
        }

        /// <summary>
        /// Kills the agent processes by name only when the service reports Running, then waits two
        /// seconds. It starts the service only if it is then Stopped, blocking in WaitForStatus,
        /// which has no timeout, until it reaches Running. In any other state, such as
        /// StartPending, nothing is started and true is still returned.
        /// </summary>
        public static bool RestartService()
        {
            System.Diagnostics.Process[] processes;
            if (File.Exists(Path.Combine(Utils.GetBinFolderPath(), "DranoNo.Agent.Windows.exe")))
            {
                processes = Process.GetProcessesByName("DranoNo.Agent.Windows");
            }
            else
            {
                processes = Process.GetProcessesByName("Prisarex.Agent.Windows");
            }
            ServiceController service = GetService();
            if (service.Status == ServiceControllerStatus.Running)
            {
                foreach (Process process in processes)
                {
                    process.Kill();
                }
            }

            Thread.Sleep(2000);
            // ServiceController caches Status from its first read, so without Refresh the earlier
            // Running value would be seen again.
            service.Refresh();
            if (service.Status == ServiceControllerStatus.Stopped)
            {
                service.Start();
                service.WaitForStatus(ServiceControllerStatus.Running);
            }
            return true;
        }
        #endregion
    }

    #region Enum
    /// <summary>
    /// Each member's numeric position is noted beside it; inserting a member shifts the number of
    /// every later one.
    /// </summary>
    public enum DiagnosticActions
    {
        FindConfigFile, // 0
        OpenConfigFile, // 1
        CheckConfigFile, // 2
        CheckFreeSpace, // 3
        CheckAgentStarted, // 4
        CheckTrayStarted, // 5
        FindManagerUrl, // 6
        CheckManagerUrl, // 7
        FindEnrollmentState, // 8
        CheckEnrollmentState, // 9
        FindPulseState, // 10
        CheckPulseState, // 11
        FindKindOfIdentifier, // 12
        CHeckKindOfIdentifier, // 13
        FindSavedHash, // 14
        CheckSavedHashCorrect, // 15
        FindProxyValues,  // 16
        CheckProxyValueCorrect, // 17
        FindNetworkInterfaceUp, // 18
        CheckNetWorkInterfaceIpAddress, // 19
        CheckNetworkInterfaceDns, // 20
        CheckNetworkInterfaceDhcp, // 21
        CheckServerConnection, // 22
        CheckGoogleDNSPing, // 23
        CheckCertificate, // 24
        None, // 25
    }

    public enum DiagnosticProcessState
    {
        Ok,
        Warning,
        Error,
    }

    /// <summary>
    /// Repair methods set FAILED when they catch an exception. DisplayError, FAILED and Ignore have
    /// no handler in SetResolutionAction.
    /// </summary>
    public enum DiagnosticRepairActions
    {
        ReplaceConfigFile,
        SetDefaultFile,
        AddManagerUrlKey,
        AddEnrollmentStateKey,
        AddIdentityKey,
        DeleteSavedHashKey,
        AddProxyKey,
        StartAgentService,
        StartAgentTray,
        DisplayError,
        FAILED,
        Ignore
    }
    #endregion
}

/*
 * Runs a SUPL location test case as an external Java process and turns its console output into a
 * verdict, with helpers for packet capture, parameter-file editing, configuration readout and log
 * upload around that run. StartTestCase resets the shared static verdict and observation, then
 * starts the process. PrintTTCNLog is called for each output line and updates those fields until
 * the process exits. The caller maps the returned string with DetermineVerdict. ReadContestParams
 * gathers the protocol, SUPL INIT transport and H-SLP address that WriteParamsToPixit writes and
 * PrintSuplParameters logs. Because the state is static, concurrent runs in one process would
 * overwrite each other's verdict.
 */
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.Technologies.Lbs;

namespace VelreFen.Contest.CmxPerf.Lbs.Common
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Net.NetworkInformation;
    using System.Xml;
    using CommonTypes;
    using VelreFen.Contest.CmxPerf.Lbs.Common.HelperInterfaces;
    using VelreFen.Contest.EnvironmentVerificationLib;
    using VelreFen.Mrt.DeviceApi.SharedLib.Logging;

    public static class SuplProcedures

    {
        /// <summary>
        /// Observation text from the most recent non-PASS verdict line. StartTestCase resets it to
        /// empty and hands it back through its out parameter.
        /// </summary>
        private static string lastobservation = string.Empty;
        /// <summary>
        /// Set to PASS at the start of each run, and only a reported verdict other than PASS or an
        /// "unknown ERROR" line changes it.
        /// </summary>
        private static string finalverdict = "PASS";
        /// <summary>
        /// StartTestCase replaces this on each run. PrintTTCNLog uses it to stop asynchronous
        /// reading once the output stream reports its end.
        /// </summary>
        private static Process processTestCase = new Process();

        /// <summary>
        /// Starts SUPL Test Case using ttcn_fw
        /// </summary>
        public static string StartTestCase(string rpcIP, string rpcPort, string TestSystem, string TcModule,
            string TTCNFw, string TcName, string workingDirectory, out string finalobservation)
        {
            string file = "C:\\PROGRAM FILES (X86)\\VELREFEN\\ATE-JRE\\1.7.06\\BIN\\JAVA.EXE";
            // Reset before the launch so that a non-PASS verdict from a previous run cannot carry
            // over into this one.
            finalverdict = "PASS";
            lastobservation = string.Empty;
            // Only the jar path is quoted. TcModule and TcName must contain no spaces, or the Java
            // command line would split them into separate arguments.
            string arguments = "-Xms256m -Xmx256m -XX:MaxPermSize=256m -Djava.security.policy=./config/permission.policy -Dtestmanager.testsystem=\"TS-290\" -Dtestmanager.module=" +
                               TcModule + " -jar \"" + TTCNFw + "\" " + TcName;
            processTestCase = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = file,
                    Arguments = arguments,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    WorkingDirectory = workingDirectory,
                    WindowStyle = ProcessWindowStyle.Hidden
                }
            };

            // The handler is attached before Start. BeginOutputReadLine then delivers each output
            // line to it asynchronously, off the calling thread.
            processTestCase.OutputDataReceived += new DataReceivedEventHandler(PrintTTCNLog);

            // Only ApplicationException and NullReferenceException are caught and logged here. Any
            // other exception from Start propagates to the caller.
            try
            {
                processTestCase.Start();
                processTestCase.BeginOutputReadLine();
            }
            catch (ApplicationException appException)
            {
                DslReport.Warning(string.Format("Exception occurred during StartTestCase: {0} >>>>  {1} ", appException.GetType(), appException.Message));
            }
            catch (NullReferenceException ex)
            {
                DslReport.Error("NulL Ref Exception with StartTestCase: " + ex.Message);
            }

            // Blocks the caller, polling every 100 ms, until the Java process has exited; the wait
            // without a timeout then lets the output reader finish. The verdict is complete only after that.
            do
            {
                processTestCase.WaitForExit(100);
            } while (!processTestCase.HasExited);
            processTestCase.WaitForExit();

            // finalobservation is read only after the process has exited and output reading has
            // finished, so it reflects the last non-PASS line the handler saw.
            processTestCase.Close();
            finalobservation = lastobservation;
            return finalverdict;
        }

        /// <summary>
        /// Starts a background capture that outlives this call. The dumpcap process is not awaited
        /// and keeps running until EndWiresharkCapture kills it. The directory listing sits outside
        /// the try, so a missing log folder throws without the warning.
        /// </summary>
        public static void StartWiresharkCapture(string TcName)
        {
            string[] files = Directory.GetFiles(@"C:\temp\atelog\");

            try
            {
                // deleting the older pcap file in the atelog
                foreach (string f in files)
                {
                    // A substring test, so any path containing ".pcap" is deleted, including names
                    // such as ".pcapng".
                    if (f.Contains(".pcap"))
                    {
                        File.Delete(f);
                    }
                }

                // If no adapter holds the looked-up address, the name is empty. dumpcap is then
                // started with an empty interface, and any failure shows up in dumpcap rather than
                // as an exception here.
                string adapterName = GetContestPCNetworkAdapter("172.22.1.200");
                DslReport.Information("Creating pcap file from interface "+adapterName);
                // With "-b filesize:100000", dumpcap rolls to a new file each time the current one
                // reaches that many kilobytes, so one test case can produce several files named
                // after TcName.
                Process processCmd = new Process
                {
                     StartInfo = new ProcessStartInfo
                     {
                         FileName = "C:\\Program Files\\Wireshark\\dumpcap.exe",
                         Arguments = "-i \""+ adapterName + "\" -b filesize:100000 -w C:\\temp\\atelog\\" + TcName + ".pcap",
                         UseShellExecute = false,
                         CreateNoWindow = true,
                        Verb = "runas",
                        WindowStyle = ProcessWindowStyle.Hidden
                     }
                };
              
                processCmd.Start();
            }
            catch (Exception e)
            {
                DslReport.Warning("Not able to create the pcap file: " + e.Message);
                // Rethrown after the warning so the caller still sees that the capture could not
                // be started.
                throw;
            }
        }

        /// <summary>
        /// Kills every process whose name contains "dumpcap", including captures this class did not
        /// start. The capture files end at the point of the kill.
        /// </summary>
        public static void EndWiresharkCapture()
        {
            Process[] p = Process.GetProcesses();
            foreach (Process process in p)
            {
                if (process.ProcessName.Contains("dumpcap"))
                {
                    process.Kill();
                }
            }
        }

        /// <summary>
        /// Last HandlePreEquipment: POS Protocol + SUPL Init method + H-SLP Address
        /// </summary>
        public static void WriteParamsToPixit(string tspfile, string posprotocol, string suplinitmethod, string hslpaddress)
        {
            // find keywords, print them to tspfile
            var lines = File.ReadAllLines(tspfile);

            // Every line is tested against all three keywords by substring. Each matching line is
            // replaced whole, so its indentation and any other content on it are lost. Every
            // occurrence of a keyword gets the new value.
            for (var i = 0; i < lines.Length; i++)
            {
                if (lines[i].Contains("<ixit_MTTransport"))
                {
                    lines[i] = "<ixit_MTTransport value=\"" + suplinitmethod + "\" />";
                }
                if (lines[i].Contains("<ixit_PositioningProtocol"))
                {
                    lines[i] = "<ixit_PositioningProtocol value=\"" + posprotocol + "\" />";
                }

                if (lines[i].Contains("<ixit_H_SLP_FQDN"))
                {
                    lines[i] = "<ixit_H_SLP_FQDN value=\"" + hslpaddress + "\" />";
                }
            }
            // Written as ASCII, so any non-ASCII character in the values or the rest of the file
            // becomes '?'.
            File.WriteAllLines(tspfile, lines, System.Text.Encoding.ASCII);
        }

        /// <summary>
        /// Builds three strings from different sources: the protocol from the test plan's active
        /// protocol loop, the transport from the DUT capability set, and the H-SLP address from
        /// common parameters. The protocol step throws if neither LPP nor RRLP is active, so no
        /// values are produced in that case.
        /// </summary>
        public static void ReadContestParams(out string posprotocol, out string suplinitmethod, out string hslpAddress,
            IContestPlatformServiceProvider serviceProvider)
        {
            IDutInformationService inf = serviceProvider.GetService<IDutInformationService>();
            Guid propertyKey_STEP3 = new Guid("79B547EB-59E9-429A-A636-E7022B53B2D3"); //UIinformationProperties - Step 3
            Guid DUTCapabilitiesUIINformationKey = new Guid("F25AF60F-D355-4BF6-9CBE-CDB7AA019F17"); //DUTCapabilityProperties

            // Read out Positioning Protocol from Testplan Configuration
            posprotocol = string.Empty;
            var pathsearchService = serviceProvider.GetService<IPathSearchService>();
            var testplanConfig = pathsearchService.GetTestplanConfiguration();
            var currentPosProtocol = testplanConfig.EnumLoop<SignalingProtocolType>().Active;
            if (currentPosProtocol == SignalingProtocolType.Lpp)
            {
                posprotocol = "LPP";
            }
            else if (currentPosProtocol == SignalingProtocolType.Rrlp)
            {
                posprotocol = "RRLP";
            }
            else
            {
                DslReport.Error("No Valid PosProtocol selected in Contest Test Plan Editor.");
                throw new System.Net.ProtocolViolationException("RRC Protocol isn't supported");
            }

            suplinitmethod = string.Empty;

            // Read out Supported SUPL INIT mechanisms from DUT Capabilties
            var Init = inf.Get<CountableSet<SuplDutCapabilities>>(DUTCapabilitiesUIINformationKey).ToList();
            if (Init.Contains(SuplDutCapabilities.CheckWapPush))
            {
                suplinitmethod = "WAP_Push_Connectionless";
            }
            else if (Init.Contains(SuplDutCapabilities.CheckSMS))
            {
                suplinitmethod = "MT_SMS";
            }
            else if (Init.Contains(SuplDutCapabilities.CheckUDP))
            {
                suplinitmethod = "UDP";
            }
            else
            {
                // This branch only logs. suplinitmethod stays empty and the method continues, so a
                // later WriteParamsToPixit call would write an empty value.
                DslReport.Error("No SUPL Init Transport selected, or unknown SUPL Init Transport selected. Supported mechanisms: UDP, WAP Push over Sg, MT-SMS");
            }

            // Read out home SLP Address
            hslpAddress = inf.Parameters.CommonParameters.HomeSlpFqdn;
        }

        /// <summary>
        /// The comparison is exact and case-sensitive. "FAIL" maps to Failed, but "fail", an empty
        /// string or any unlisted verdict falls to the default and maps to Aborted, the same as
        /// "ERROR".
        /// </summary>
        public static LbsVerdict DetermineVerdict(string ttcnverdict)
        {
            switch (ttcnverdict)
            {
                case "PASS":
                    return LbsVerdict.Passed;
                case "FAIL":
                    return LbsVerdict.Failed;
                case "INCONC":
                    return LbsVerdict.Inconclusive;
                case "ERROR":
                    return LbsVerdict.Aborted;
                default:
                    return LbsVerdict.Aborted;
            }
        }

        /// <summary>
        /// After the three values, it reads the taconfig XML and reports the UDP push IP address
        /// configured for the named port and plugin.
        /// </summary>
        public static void PrintSuplParameters(string posprotocol, string suplinitmethod, string hslpaddress, string taconfigPath)
        {
            DslReport.Information("_________________________________________________________________________");
            DslReport.Information("Positioning protocol: " + posprotocol);
            DslReport.Information("SUPL INIT transport method: " + suplinitmethod);
            DslReport.Information("H-SLP address: " + hslpaddress);
            PrintTaconfig(taconfigPath, "SUPL_Configuration.UpuPort", "UDPGeneralPortPlugin");
        }




        /// <summary>
        /// Collects .pcap, .xml, .log and .txt files from the log folder and .tsp files from
        /// suplPath into a temp SUPL folder. It zips that folder and streams the zip into a report
        /// artifact. The finally block removes both the zip and the folder whether or not the
        /// upload succeeded.
        /// </summary>
        public static void RetrieveSUPLLogs(string suplPath, IContestPlatformServiceProvider serviceProvider)
        {
            string zipFile = null;
            string tempDirectoryOutputPath = Path.GetTempPath();
            tempDirectoryOutputPath += @"SUPL\";

            if (!Directory.Exists(tempDirectoryOutputPath))
            {
                Directory.CreateDirectory(tempDirectoryOutputPath);
            }

            try
            {
                var files = Directory.GetFiles(@"C:\temp\atelog\");
                foreach (var file in files)
                {
                    if (file.Contains(".pcap") || file.Contains(".xml") || file.Contains(".log") || file.Contains(".txt"))
                    {
                        // File.Copy does not overwrite. A same-named file already in the temp
                        // folder throws IOException, which is handled by the catch below.
                        File.Copy(file, Path.Combine(tempDirectoryOutputPath, Path.GetFileName(file)));
                    }
                }

                files = Directory.GetFiles(suplPath);
                foreach (var file in files)
                {
                    if (file.Contains(".tsp"))
                    {
                        File.Copy(file, Path.Combine(tempDirectoryOutputPath, Path.GetFileName(file)));
                    }
                }

                if (!string.IsNullOrWhiteSpace(tempDirectoryOutputPath) && Directory.Exists(tempDirectoryOutputPath))
                {
                    if (Directory.EnumerateFileSystemEntries(tempDirectoryOutputPath).Any())
                    {
                        DslTrace.Information("Compressing and uploading SUPL logs into test report", nameof(RetrieveSUPLLogs));

                        // GetTempFileName creates an empty file to reserve a unique name. It is
                        // deleted at once because CreateFromDirectory fails if the destination
                        // already exists.
                        zipFile = Path.GetTempFileName();
                        File.Delete(zipFile);

                        DslTrace.Debug(
                            "Compressing and uploading SUPL logs into test report as '" + zipFile +
                            "' (tempZipFile='" + zipFile + "')", nameof(RetrieveSUPLLogs));

                        // With includeBaseDirectory false, the copied files sit at the root of the
                        // archive rather than under a SUPL folder.
                        ZipFile.CreateFromDirectory(tempDirectoryOutputPath, zipFile, CompressionLevel.Optimal, false);

                        FileInfo fileInfo = new FileInfo(zipFile);

                        DslTrace.Information(string.Format(
                                "Compressed SUPL log size {0} byte (tempZipFile='{1}')", fileInfo.Length,
                                fileInfo.FullName),
                            nameof(RetrieveSUPLLogs));

                        // The second-resolution timestamp gives each upload its own artifact name,
                        // for example SuplLogs/SuplLogs20240101120000.zip.
                        string tsTimestamp = DateTime.Now.ToString("yyyyMMddHHmmss");

                        using (var artifactStream = serviceProvider.GetService<IReporterService>().RegisterReportArtifact(
                            ArtifactTypes.Logcat, "SuplLogs/SuplLogs" + tsTimestamp + ".zip",
                            Enumerable.Empty<KeyValuePair<string, string>>()))
                        {
                            using (var fileReadStream = fileInfo.OpenRead())
                            {
                                fileReadStream.CopyTo(artifactStream);
                            }
                        }

                        DslTrace.Debug(
                            "Compressed SUPL log '" + fileInfo.FullName +
                            "' successfully copied to CONTEST report artifact stream", nameof(RetrieveSUPLLogs));
                    }
                    else
                    {
                        DslReport.Warning("Failed to upload signaling logs: Folder that should be containing it is completely empty");
                    }
                }
                else
                {
                    DslReport.Warning("Failed to upload signaling logs: Temp directory is empty");
                }
            }
            catch (Exception e)
            {
                // Exceptions that fail the CanSwallow check are rethrown. All others are reported
                // as an upload error without stopping the test.
                if (!e.CanSwallow())
                {
                    throw;
                }

                DslReport.Error(
                    "Failed to upload SUPL logs: Caught exception: " + e.Message);
            }
            finally
            {
                // Please clean up any left over artifacts.
                if (!string.IsNullOrWhiteSpace(zipFile) && File.Exists(zipFile))
                {
                    File.Delete(zipFile);
                    DslTrace.Information("Temporary signaling log file '" + zipFile + "' deleted", nameof(RetrieveSUPLLogs));
                }

                if (!string.IsNullOrWhiteSpace(tempDirectoryOutputPath) && Directory.Exists(tempDirectoryOutputPath))
                {
                    Directory.Delete(tempDirectoryOutputPath, true);
                    DslTrace.Information("Signaling log upload folder '" + tempDirectoryOutputPath + "' deleted", nameof(RetrieveSUPLLogs));
                }
            }
        }
        /// <summary>
        /// Returns the Name of the adapter that has a non-loopback IPv4 unicast address whose text
        /// equals ipAddress. If several adapters match, the last one wins. If none match, the
        /// result is empty.
        /// </summary>
        private static string GetContestPCNetworkAdapter(string ipAddress)
        {
            string adapterName = string.Empty;
            NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();

            foreach (NetworkInterface adapter in nics)
            {
                IPInterfaceProperties interfaceProperties = adapter.GetIPProperties();
                UnicastIPAddressInformationCollection uniCast = interfaceProperties.UnicastAddresses;

                foreach (UnicastIPAddressInformation uniCastIp in uniCast)
                {
                    if (!System.Net.IPAddress.IsLoopback(uniCastIp.Address) &&
                        (uniCastIp.Address.AddressFamily != System.Net.Sockets.AddressFamily.InterNetworkV6))
                    {
                        if (uniCastIp.Address.ToString().Equals(ipAddress))
                        {
                            adapterName = adapter.Name;
                        }
                    }
                }
            }
            return adapterName;
        }

        /// <summary>
        /// Runs on the output reader thread for each line. It echoes the line to the report and
        /// folds any reported verdict into the shared static fields that StartTestCase returns.
        /// </summary>
        private static void PrintTTCNLog(object s, DataReceivedEventArgs e)
        {
            if (e.Data != null)
            {
                string logString = e.Data;

                // Lines containing "loading" or "loaded" are kept out of the report but are still
                // checked for errors and verdicts below.
                if (!logString.Contains("loading") && !e.Data.Contains("loaded"))
                {
                    DslReport.Information(logString);
                }

                if (logString.Contains("unknown ERROR"))
                {
                    finalverdict = "ERROR";
                }

                // The lower-case test lets any mention of "verdict" through, but only lines with
                // the exact text "tliSetVerdict" are parsed.
                if (logString.ToLower().Contains("verdict"))
                {
                    if (logString.Contains("tliSetVerdict"))
                    {
                        int incompleteverdictIndex = logString.IndexOf("tliSetVerdict", StringComparison.Ordinal);
                        int ttcnverdict = logString.IndexOf(":", incompleteverdictIndex, StringComparison.Ordinal);
                        if (ttcnverdict < 0)
                        {
                            return;
                        }
                        // Example: `tliSetVerdict(x): FAIL - "timeout"` becomes `: FAIL -
                        // "timeout"`. Splitting at the first '-' gives `: FAIL ` and ` "timeout"`,
                        // which the trims reduce to the verdict FAIL and the observation timeout.
                        string verd = logString.Substring(ttcnverdict);
                        string[] verdictSplit = verd.Split(new char[] { '-' }, 2);
                        string verdict = verdictSplit[0];
                        string observation = string.Empty;

                        verdict = verdict.TrimStart(':', ' ');
                        verdict = verdict.TrimEnd(' ');

                        if (verdictSplit.Length > 1)
                        {
                            observation = verdictSplit[1];
                            observation = observation.TrimStart(' ', '"');
                            observation = observation.TrimEnd('"');
                        }

                        // PASS never overwrites, so the last non-PASS verdict reported in the run
                        // wins, and a later PASS does not restore the result.
                        if (verdict != "PASS")
                        {
                            finalverdict = verdict;
                            lastobservation = observation;
                        }
                    }
                }
            }
            else
            {
                // Null Data marks the end of the output stream, so asynchronous reading is
                // stopped.
                processTestCase.CancelOutputRead();
            }
        }

        /// <summary>
        /// Logs every "value" attribute containing a dot as the UDP push IP address. Values without
        /// a dot are ignored.
        /// </summary>
        private static void ParseTaparamattribs(XmlAttributeCollection taparamattribs)
        {
            if (taparamattribs != null)
            {
                foreach (XmlAttribute attrib in taparamattribs)
                {
                    // takes UDP IP address out of UPU_IP parameter XML attributes
                    if (attrib.Name.Equals("value"))
                    {
                        if (attrib.Value.Contains("."))
                        {
                            DslReport.Information("UDP Push IP address set to: " + attrib.Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only a parameter whose id is exactly "taParams" is expanded. Each of its child nodes'
        /// attributes is then passed to ParseTaparamattribs.
        /// </summary>
        private static void ParseAttribs(XmlAttributeCollection attribs, XmlNode sscNode)
        {
            // Checks if attributes of parameter are taParams
            if (attribs != null)
            {
                foreach (XmlAttribute attrib in attribs)
                {
                    if (attrib.Name.Equals("id"))
                    {
                        if (attrib.Value.Equals("taParams"))
                        {
                            XmlNodeList taparams = sscNode.ChildNodes;
                            foreach (XmlNode taparamNode in taparams)
                            {
                                XmlAttributeCollection taparamattribs = taparamNode.Attributes;
                                ParseTaparamattribs(taparamattribs);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Goes through all ssc port nodes
        /// </summary>
        /// <param name="sscPortNodes"></param>
        private static void ParseSscPortNodes(XmlNodeList sscPortNodes)
        {
            // Only child nodes named "parameter" are examined. Text and comment nodes under the
            // port are skipped.
            if (sscPortNodes != null)
            {
                foreach (XmlNode subnode in sscPortNodes)
                {
                    if (subnode.Name.Equals("parameter"))
                    {
                        XmlAttributeCollection attribs = subnode.Attributes;
                        ParseAttribs(attribs, subnode);
                    }
                }
            }
        }

        /// <summary>
        /// Passes ssc port nodes if node is true, goes one level above from the true node 
        /// </summary>
        private static void PrintTaconfig(string taconfigpath, string port, string plugin)
        {
            XmlDocument doc = new XmlDocument();
            // A null resolver stops the document from fetching external DTDs or entities while
            // loading.
            doc.XmlResolver = null;
            doc.Load(taconfigpath);

            // The absolute path matches only parameter elements directly under port elements under
            // the testadapter root.
            XmlNodeList nodelist = doc.SelectNodes("/testadapter/port/parameter");
            if (nodelist != null)
            {
                foreach (XmlNode paramnode in nodelist)
                {
                    // Each matching parameter triggers a scan of all of its sibling parameters. A
                    // port listed twice would have its addresses reported twice.
                    bool check = CheckforPort(paramnode, true, port, plugin);

                    if (check)
                    {
                        // parent node: ssc element
                        XmlNodeList sscGrandChildNodes = paramnode.ParentNode?.ChildNodes;
                        ParseSscPortNodes(sscGrandChildNodes);
                    }
                }
            }
        }

        /// <summary>
        /// Check if PortnameImplementation matches your portnameimplementation parameter
        /// </summary>
        private static bool CheckPortNameImplementation(ref XmlAttributeCollection pluginattribs, string portname_implementation)
        {
            // The plugin id is matched by substring. For example, "UDPGeneralPortPlugin" also
            // matches an id such as "UDPGeneralPortPlugin2".
            if (pluginattribs != null)
            {
                for (int i = 0; i < pluginattribs.Count; i++)
                {
                    if (pluginattribs[i].Name.Equals("id"))
                    {
                        if (pluginattribs[i].Value.Contains(portname_implementation))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// A parameter matches if its value equals the port name or the port name plus "_deact".
        /// For example, "SUPL_Configuration.UpuPort_deact" also counts, so a deactivated port is
        /// still reported.
        /// </summary>
        private static bool CheckforPort(XmlNode paramNode, bool enableport, string portname_ttcn3, string portname_implementation)
        {
            XmlAttributeCollection paramAttributes = paramNode.Attributes;

            if (paramAttributes != null)
            {
                for (int i = 0; i < paramAttributes.Count; i++)
                {
                    if (paramAttributes[i].Name.Equals("value"))
                    {
                        if (paramAttributes[i].Value.Equals(portname_ttcn3) || paramAttributes[i].Value.Equals(portname_ttcn3 + "_deact"))
                        {
                            // links to Port (one node above) - is used to set up implementation via Check function
                            XmlAttributeCollection pluginattribs = paramNode.ParentNode?.FirstChild.Attributes;
                            // The plugin is taken from the port's first child. If that child is a
                            // text or comment node, its Attributes are null and the check returns
                            // false.
                            return CheckPortNameImplementation(ref pluginattribs, portname_implementation);
                        }
                    }
                }
            }
            return false;
        }
    }
}

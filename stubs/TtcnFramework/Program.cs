// Stand-in for the external TTCN-3 test framework that runs one SUPL test case of an installed test package.
// Started as `java ... -Dtestmanager.module=<module> -jar "<package>\lib\TTCN3Framework.jar" <test case>` with the
// package folder as its working folder; it reads the PIXIT values the test wrote into the package's testsuite.tsp and
// prints its log with one tliSetVerdict line per checked step; the log is also kept in the log folder C:\temp\atelog\.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace VelreFen.Stubs.TtcnFramework
{
    public static class Program
    {
        private static readonly List<string> log = new List<string>();

        public static int Main(string[] args)
        {
            int jar = Array.IndexOf(args, "-jar");
            if (jar < 0 || jar + 2 >= args.Length)
            {
                Print("unknown ERROR: usage: -jar <framework jar> <test case>");
                return 1;
            }

            string module = args.Where(a => a.StartsWith("-Dtestmanager.module=")).Select(a => a.Substring(a.IndexOf('=') + 1)).FirstOrDefault() ?? string.Empty;
            string testCase = args[jar + 2];
            // On this machine the package's Windows path is a plain name: the framework runs in the folder of that name
            // and the files beside it carry the package path in their names.
            string package = args[jar + 1].Replace("\\lib\\TTCN3Framework.jar", string.Empty);
            string pixit = new[] { Path.Combine("..", package + "\\testsuite.tsp"), "testsuite.tsp" }.FirstOrDefault(File.Exists);
            Print($"loading test suite {module} for {testCase}");
            if (pixit == null)
            {
                Print("unknown ERROR: testsuite.tsp not found");
                return 1;
            }

            string text = File.ReadAllText(pixit);
            string transport = Ixit(text, "ixit_MTTransport");
            string protocol = Ixit(text, "ixit_PositioningProtocol");
            string slp = Ixit(text, "ixit_H_SLP_FQDN");
            Print($"loaded {testCase}: MTTransport={transport} PositioningProtocol={protocol} H_SLP_FQDN={slp}");

            Verdict(slp.Length > 0, $"H-SLP {slp} addressed", "no H-SLP FQDN in the PIXIT");
            Verdict(new[] { "WAP_Push_Connectionless", "MT_SMS", "UDP" }.Contains(transport), $"SUPL INIT delivered over {transport}", "no SUPL INIT transport the SET supports");
            if (protocol == "LPP" || protocol == "RRLP")
            {
                Print($"tliSetVerdict: PASS - \"SUPL POS session with {protocol} completed\"");
            }
            else
            {
                Print($"tliSetVerdict: INCONC - \"positioning protocol '{protocol}' not configured\"");
            }

            Print($"{testCase} finished");
            string logFolder = Path.Combine("..", "C:\\temp\\atelog\\");
            if (Directory.Exists(logFolder))
            {
                File.WriteAllLines(Path.Combine(logFolder, testCase + ".log"), log);
            }

            return 0;
        }

        private static void Print(string line)
        {
            log.Add(line);
            Console.WriteLine(line);
        }

        private static string Ixit(string pixit, string name)
        {
            Match m = Regex.Match(pixit, "<" + name + " value=\"([^\"]*)\"");
            return m.Success ? m.Groups[1].Value : string.Empty;
        }

        private static void Verdict(bool pass, string passText, string failText)
        {
            Print(pass ? $"tliSetVerdict: PASS - \"{passText}\"" : $"tliSetVerdict: FAIL - \"{failText}\"");
        }
    }
}

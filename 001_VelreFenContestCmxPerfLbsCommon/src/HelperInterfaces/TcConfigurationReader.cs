/*
 * Loads LbsTcConfiguration.cfg from the assembly's folder once, when the type is first used.
 * Lookups then scan those cached lines for a parameter.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;

namespace VelreFen.Contest.CmxPerf.Lbs.Common.HelperInterfaces
{
    public static class TcConfigurationReader
    {
        private static readonly string AssemblyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        private static readonly string CfgFilePath = Path.Combine(AssemblyPath, "LbsTcConfiguration.cfg");
        /// <summary>
        /// If the file is missing, the cache holds a single message line, so lookups usually return
        /// empty.
        /// </summary>
        private static readonly string[] TcConfiguration = File.Exists(CfgFilePath) ? File.ReadAllLines(CfgFilePath, Encoding.UTF8) : new[] { $"{CfgFilePath} doesn't exist" };

        public static string GetParameterValue(string parameter)
        {
            string result = string.Empty;
            foreach (string configurationLine in TcConfiguration)
            {
                // This is a substring match: the first line that contains the name and has no '#'
                // anywhere wins. For example, "ForceLockGuiNsa=True" gives "True". A matching line
                // without '=' makes IndexOf return -1, so the whole line is returned.
                if (configurationLine.Contains(parameter))
                {
                    if (!configurationLine.Contains("#"))
                    {
                        result = configurationLine.Substring(configurationLine.IndexOf("=", StringComparison.Ordinal) + 1);
                        break;
                    }
                }
            }

            return result;
        }
    }
}

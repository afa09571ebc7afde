/*
 * Loads an XML document by bare file name from a DefaultXMLs folder next to the running assembly.
 * When the assembly directory is unknown or the file does not exist, it logs the problem through
 * DslReport and returns null without throwing.
 */
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using VelreFen.Mrt.DeviceApi.SharedLib.Logging;

namespace VelreFen.Contest.CmxPerf.Lbs.Common.MMF
{
    public static class MmfHelper
    {
        public static XDocument LoadXml(string xmlfile)
        {
            var directoryPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            XDocument xmlDocument = null;
            if (directoryPath != null)
            {
                // The file name is placed under the fixed DefaultXMLs subfolder, so callers pass
                // only a file name, not a path.
                var xmlFilePath = Path.Combine(directoryPath, "DefaultXMLs", xmlfile);
                if (File.Exists(xmlFilePath))
                {
                    xmlDocument = XDocument.Load(xmlFilePath);
                }
                else
                {
                    DslReport.Error(string.Format("{0} file not found at {1}", xmlfile, xmlFilePath));
                }
            }
            else
            {
                DslReport.Error("assembly path null");
            }
            // The result is still null on both error branches, so callers get null rather than an
            // exception.
            return xmlDocument;
        }
    }
}

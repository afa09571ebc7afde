using System;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.Technologies.Lbs;
using MddbEpsNasAll = mddb_eps_nas_all;

namespace VelreFen.Contest.CmxPerf.Lbs.Common.HelperInterfaces
{
    public static class TranslatorExtensions
    {
        #region public methods
        /// <summary>
        /// Decodes an access point name IE into its dotted string form.
        /// </summary>
        /// <param name="accessPointName">The access point name.</param>
        /// <returns>Returns a string containing the APN labels separated by dots</returns>
        public static string ApnFromAccessPointName(this MddbEpsNasAll._AccessPointNameLV._IC_AccessPointNameLV_AccessPointName accessPointName)
        {
            // The element count is the total byte length, including the length prefix of each
            // label.
            int length = (int)accessPointName.getElementCount();

            MddbEpsNasAll.SWIGTYPE_p_unsigned_char rawAddress = accessPointName.getData();
            string apn = string.Empty;
            int i = 0;

            // Each label is a length byte followed by that many characters, and labels are joined
            // with dots. Example: 3,'a','b','c',2,'d','e' gives "abc.de". The loop body runs at
            // least once, even when the length is zero.
            do
            {
                if (i > 0)
                {
                    apn += ".";
                }

                int subLength = MddbEpsNasAll.mddb_eps_nas_all.byteArray_getitem(rawAddress, i);
                i++; // Skip the String Length element
                for (int j = 0; j < subLength; j++)
                {
                    apn += Convert.ToChar(MddbEpsNasAll.mddb_eps_nas_all.byteArray_getitem(rawAddress, j + i)).ToString();
                }

                i += subLength;
            } while (i < length);

            return apn;
        }

        /// <summary>
        /// Decodes and processes an IPv4 address IE.
        /// </summary>
        /// <param name="ipv4">The ipv4.</param>
        /// <returns>Returns a string containing the converted IPv4 address</returns>
        public static string ProcessIPv4(this MddbEpsNasAll._IPv4Address ipv4)
        {
            MddbEpsNasAll.SWIGTYPE_p_unsigned_char rawAddress = ipv4.getData();
            string converted_address = string.Empty;

            // Writes four decimal octets separated by dots, for example 10.0.0.1.
            for (int i = 0; i < 4; ++i) 
            {
                if (i != 0) 
                {
                    converted_address += "."; 
                } 

                converted_address += MddbEpsNasAll.mddb_eps_nas_all.byteArray_getitem(rawAddress, i); 
            }

            return converted_address;
        }

        /// <summary>
        /// Decodes and processes an IPv6 address IE.
        /// </summary>
        /// <param name="ipv6">The ipv6.</param>
        /// <returns>Returns a string containing the converted IPv6 address</returns>
        public static string ProcessIPv6(this MddbEpsNasAll._IPv6Address ipv6)
        {
            MddbEpsNasAll.SWIGTYPE_p_unsigned_char rawAddress = ipv6.getData();
            string converted_address = string.Empty;

            // Reads only the first eight bytes and writes each as a decimal number joined by
            // colons, not as hexadecimal groups.
            for (int i = 0; i < 8; ++i) 
            { 
                if (i != 0) 
                { 
                    converted_address += ":";
                } 

                converted_address += MddbEpsNasAll.mddb_eps_nas_all.byteArray_getitem(rawAddress, i);
            }

            return converted_address;
        }

        /// <summary>
        /// Uses the first character of the value as a 1-based digit and maps it to a 0-based enum
        /// value; for example, "2..." becomes value 1.
        /// </summary>
        public static NetworkDeploymentOptions ToNetworkDeploymentOption(this NetworkArchitectureDeployment architectureDeployment)
        {
            // here we use this strange way of converting from the string object to the enum in order
            // to align with the way RND decided to show the deployment options list in the GUI
            NetworkDeploymentOptions networkDeploymentOptions;
            // substracting 1 from the string casted to an int to align with zero index
            int enumValue = int.Parse(architectureDeployment.Value.Substring(0, 1)) - 1;
            // Enum.TryParse also accepts numbers that are not defined in the enum. int.Parse
            // throws if the first character is not a digit.
            var success  = Enum.TryParse(enumValue.ToString(), true, out networkDeploymentOptions);

            if (success)
            {
                return networkDeploymentOptions;
            }
            else
            {
                throw new ArgumentException(string.Format("Failed conversion of {0} ToNetworkDeploymentOption", architectureDeployment));
            }
        }
        #endregion
    }
}

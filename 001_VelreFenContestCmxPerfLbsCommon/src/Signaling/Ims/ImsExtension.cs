/*
 * Converts the DUT's AKA and IPsec settings into the IMS server's enum values, which
 * ImsSignaling.ConfigureImsService applies to the network configurator. Each method tests known
 * values in turn and falls back to a default.
 */
namespace VelreFen.Contest.CmxPerf.Lbs.Common.Signaling.Ims
{
    #region using directives

    using CommonTypes.Enumerations;
    using Rs.Mrt.Common.Data.Imsservercontrol.Ims;

    #endregion using directives

    public static class ImsExtension
    {
        /// <summary>
        /// Both MD5 AKA variants map to Md5Digest; any other value, including ones not listed here,
        /// gives AkaDigest.
        /// </summary>
        public static ImsAuthenticationScheme.Types.Enum ToImsAuthenticationScheme(this AkaVersion version)
        {
            // Equals(object, object) boxes both enums and compares type and value, so here it
            // behaves like ==.
            if (Equals(version, AkaVersion.AkaV1Md5))
            {
                return ImsAuthenticationScheme.Types.Enum.Md5Digest;
            }
            if (Equals(version, AkaVersion.AkaV2Md5))
            {
                return ImsAuthenticationScheme.Types.Enum.Md5Digest;
            }
            return ImsAuthenticationScheme.Types.Enum.AkaDigest;
        }
        /// <summary>
        /// AES-CBC, 3DES-CBC and no-cipher have direct matches; anything else becomes NotSpecified.
        /// </summary>
        public static ImsIPSecEncryptionAlgorithm.Types.Enum ToImsIpSecEncryptionAlgorithm(
            this IpSecEncryptionAlgorithm ipSecEncryptionAlgorithm)
        {
            if (Equals(ipSecEncryptionAlgorithm, IpSecEncryptionAlgorithm.AesCbc))
            {
                return ImsIPSecEncryptionAlgorithm.Types.Enum.Aes;
            }
            if (Equals(ipSecEncryptionAlgorithm, IpSecEncryptionAlgorithm.DesEde3Cbc))
            {
                return ImsIPSecEncryptionAlgorithm.Types.Enum.DesEde3;
            }
            if (Equals(ipSecEncryptionAlgorithm, IpSecEncryptionAlgorithm.NoCiph))
            {
                return ImsIPSecEncryptionAlgorithm.Types.Enum.Nocip;
            }
            return ImsIPSecEncryptionAlgorithm.Types.Enum.NotSpecified;
        }
        /// <summary>
        /// Only the two HMAC variants map across; every other value yields NullAlg.
        /// </summary>
        public static ImsIPSecIntegrityAlgorithm.Types.Enum ToImsIpSecIntegrityAlgorithm(
            this IpSecIntegrityAlgorithm ipSecIntegrityAlgorithm)
        {
            if (Equals(ipSecIntegrityAlgorithm, IpSecIntegrityAlgorithm.HmacSha196))
            {
                return ImsIPSecIntegrityAlgorithm.Types.Enum.HmacSha196;
            }
            if (Equals(ipSecIntegrityAlgorithm, IpSecIntegrityAlgorithm.HmacMd596))
            {
                return ImsIPSecIntegrityAlgorithm.Types.Enum.HmacMd596;
            }
            return ImsIPSecIntegrityAlgorithm.Types.Enum.NullAlg;
        }
    }
}

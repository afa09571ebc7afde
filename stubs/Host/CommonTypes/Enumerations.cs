// Stand-in for the test platform's enumerations of DUT and cell properties.
namespace VelreFen.Contest.CommonTypes.Enumerations
{
    public enum AntennaSystem
    {
        Siso
    }

    /// <summary>The AKA version the DUT's IMS authentication uses.</summary>
    public enum AkaVersion
    {
        AkaV1,
        AkaV1Md5,
        AkaV2Md5
    }

    public enum IpSecEncryptionAlgorithm
    {
        NoCiph,
        AesCbc,
        DesEde3Cbc
    }

    public enum IpSecIntegrityAlgorithm
    {
        HmacMd596,
        HmacSha196
    }

    /// <summary>The IMS call flow the DUT uses.</summary>
    public enum ImsSignallingType
    {
        WithoutPreconditions,
        Simple
    }
}

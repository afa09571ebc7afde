/*
 * Holds a fixed catalogue of specification descriptors, each giving an issuer, title and version,
 * which test case metadata can reference as the standard a test follows.
 */
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification
{
    public static class Specifications
    {
        /// <summary>
        /// Getter-only static properties are initialized once, so every caller shares the same
        /// instance of each descriptor.
        /// </summary>
        public static ISpecificationTuple Ts37_571_1 { get; } = new SpecificationTuple { Issuer = "3gpp", Title = "TS 37.571-1", Version = "V16.4.0 (2020-03)" };

        public static ISpecificationTuple OMA_ETS_SUPL_2_0_3 { get; } = new SpecificationTuple { Issuer = "OMA", Title = "SUPL ETS v2.0.3", Version = "2017-02" };

        public static ISpecificationTuple IXNOTIA_10776 { get; } = new SpecificationTuple { Issuer = "AT&T", Title = "10776", Version = "V20.2" };

        /// <summary>
        /// This entry and the next share an issuer and an empty version and differ only by title.
        /// </summary>
        public static ISpecificationTuple DRANONO_LBS_Spec { get; } = new SpecificationTuple { Issuer = "DRANONO", Title = "Device Test", Version = string.Empty };

        public static ISpecificationTuple DRANONO_LBS_Spec_1 { get; } = new SpecificationTuple { Issuer = "DRANONO", Title = "Device Control Test", Version = string.Empty };

        public static ISpecificationTuple SYBEVAN_SUPL_Spec_1 { get; } = new SpecificationTuple { Issuer = "SYBEVAN", Title = "OTR-MA-LBS-TestSpec", Version = "2020-04" };
    }
}

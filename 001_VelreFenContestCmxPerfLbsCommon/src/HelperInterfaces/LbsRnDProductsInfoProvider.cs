/*
 * Decides whether the R&D GUI is available for a test case by checking the test case's display
 * license name against static product lists. NSA names are also checked against an option key and
 * a config-file override. Only the two "with RnD GUI" lists are read here.
 */
using System.Collections.ObjectModel;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;

namespace VelreFen.Contest.CmxPerf.Lbs.Common.HelperInterfaces
{
    public sealed class LbsRnDProductsInfoProvider
    {
        /// <summary>
        /// Option index passed to the option key check for NSA products.
        /// </summary>
        private static int kT005OptionIndex = 1452;
        public static Collection<string> NSA_PRODUCTS_WITH_RND_GUI { get; } = new Collection<string>
        {
            "LBS5-KC111",
            "LBS5-KC112",
            "LBS5-KC211",
            "LBS5-KC212",
            "LBS5-KT005"
        };

        public static Collection<string> NSA_PRODUCTS_WITHOUT_RND_GUI { get; } = new Collection<string>
        {
            "LBS5-KN401",
            "LBS5-KN402",
            "LBS5-KN501"
        };

        public static Collection<string> SA_PRODUCTS_WITH_RND_GUI { get; } = new Collection<string>
        {
            "LBS5-KC151",
            "LBS5-KC152"
        };

        public static Collection<string> SA_PRODUCTS_WITHOUT_RND_GUI { get; } = new Collection<string>
        {
            "LBS5-KN403",
            "LBS5-KN503"
        };
        
        /// <summary>
        /// Stored from the constructor. It may be null, which VerifyNsaLicense checks before use.
        /// </summary>
        private readonly IOptionKeyCheckService optionKeyCheckService;
        private readonly ICmxPerformanceTestcase testCase;

        public LbsRnDProductsInfoProvider(ICmxPerformanceTestcase testCase,
            IOptionKeyCheckService keyCheckService)
        {
            optionKeyCheckService = keyCheckService;
            this.testCase = testCase;
        }

        public bool VerifySaLicense()
        {
            return false;
        }

        public bool VerifyNsaLicense()
        {
            // A null service short-circuits to false. A missing ForceLockGuiNsa parameter yields
            // an empty string, so the GUI is not locked. The comparison is case-sensitive, so only
            // the exact text "True" locks the GUI.
            return optionKeyCheckService != null && optionKeyCheckService.VerifyOptionKey(kT005OptionIndex) &&
                   !TcConfigurationReader.GetParameterValue("ForceLockGuiNsa").Equals("True");
        }

        public bool GetRnDAvailabilityForTestCase()
        {
                // Contains compares whole names exactly. Names in the "without" lists, and
                // unlisted names, fall through to false.
                if (NSA_PRODUCTS_WITH_RND_GUI.Contains(testCase.Metadata.RsProductInformation.DisplayLicenseName))
                    return VerifyNsaLicense();
                if (SA_PRODUCTS_WITH_RND_GUI.Contains(testCase.Metadata.RsProductInformation.DisplayLicenseName))
                    return VerifySaLicense();

            return false;
        }
    }
}

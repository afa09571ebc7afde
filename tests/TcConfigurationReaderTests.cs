using VelreFen.Contest.CmxPerf.Lbs.Common.HelperInterfaces;
using Xunit;

namespace VelreFen.Contest.CmxPerf.Lbs.Tests
{
    public class TcConfigurationReaderTests
    {
        [Fact]
        public void UnknownParameterGivesEmptyString()
        {
            Assert.Equal(string.Empty, TcConfigurationReader.GetParameterValue("NoSuchParameterInTheCfg"));
        }
    }
}

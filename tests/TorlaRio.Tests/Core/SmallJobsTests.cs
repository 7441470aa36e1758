/*
 * Checks that SystemSettings keeps the last value added under a name and gives null for an unknown
 * one, and that a flag reads true for "TRUE" but false for "yes" and for a missing name.
 */
using TorlaRio.Core;
using Xunit;

namespace TorlaRio.Tests.Core
{
    [Collection("Core")]
    public class SmallJobsTests
    {
        /// <summary>
        /// Taking the shared install makes xUnit build it before SystemSettings is first used.
        /// </summary>
        public SmallJobsTests(CoreInstall install)
        {
        }

        [Fact]
        public void ReadsSystemSettingsAndFlags()
        {
            var settings = SystemSettings.Instance;
            settings.AddSetting("TestFlagOn", "TRUE");
            settings.AddSetting("TestFlagOdd", "1");
            settings.AddSetting("TestFlagOdd", "yes");

            Assert.Equal("yes", settings.GetSetting("TestFlagOdd"));
            Assert.Null(settings.GetSetting("TestNoSuchSetting"));
            Assert.True(settings.GetSettingFlag("TestFlagOn"));
            Assert.False(settings.GetSettingFlag("TestFlagOdd"));
            Assert.False(settings.GetSettingFlag("TestNoSuchSetting"));
        }
    }
}

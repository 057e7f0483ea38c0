using System;
using System.Collections.Generic;
using Xunit;

namespace Collage.Tests
{
    [Collection("SettingsFiles")]
    public class LicenseCheckTests
    {
        private const string Code = "72baQUJDRA==3cd2";

        [Fact]
        public void FreshInstallIsUnregisteredWithNinetyTrialDays()
        {
            Assert.Equal(PercentageChoice.Choice25, LicenseCheck.GetLicenseRecord());
            Assert.Equal(90, LicenseCheck.GetTrialDaysLeft());
            Assert.False(LicenseCheck.IsTrialExpired());
        }

        [Fact]
        public void CodeThatDoesNotVerifyIsRefusedAndLeavesTheCopyUnregistered()
        {
            // One RSA block (128 bytes, below the modulus) that is no signed text.
            byte[] block = new byte[128];
            new Random(1).NextBytes(block);
            block[0] = 0;
            string badBody = "72ba" + Convert.ToBase64String(block) + "3cd2";
            foreach (string code in new[] { "random text", "72ba not base64 3cd2", badBody })
            {
                Assert.Null(LicenseCheck.CreateLicenseDictionary(code));
                LicenseCheck.SaveRegCode(code);
                Assert.Equal(PercentageChoice.Choice25, LicenseCheck.GetLicenseRecord());
            }
        }

        [Fact]
        public void CheckOnlineWithTheServerUnreachableAnswersFourOrTheStatusCachedForTheCode()
        {
            PreferenceStore.Remove(LicenseCheck.ResultCacheName);
            Assert.Equal("4", LicenseCheck.CheckOnline(Code));
            Assert.Equal("4", PreferenceStore.getValueMap(LicenseCheck.ResultCacheName)[Code]);
            PreferenceStore.putInMap(LicenseCheck.ResultCacheName, new Dictionary<string, string> { [Code] = "3" });
            Assert.Equal("3", LicenseCheck.CheckOnline(" " + Code + " "));
            // RegisterWindow reads the status back from the same map.
            Assert.Equal("3", PreferenceStore.getValueMap(LicenseCheck.ResultCacheName)[Code]);
            PreferenceStore.putInMap(LicenseCheck.ResultCacheName, new Dictionary<string, string> { ["72baOTHER3cd2"] = "2" });
            Assert.Equal("4", LicenseCheck.CheckOnline(Code));
        }

        [Fact]
        public void CheckPiracyOnItsFirstRunForAVersionAnswersValid()
        {
            string firstRunKey = "b732241c6d5647c5a400197456580d15" + AppUtilities.GetVersion();
            PreferenceStore.Remove(firstRunKey);
            Assert.Equal("1", LicenseCheck.CheckPiracy());
            Assert.True(PreferenceStore.containsKey(firstRunKey));
        }

        [Fact]
        public void UnregisteredCopyExportsAtMostTheUnregisteredSize()
        {
            Assert.Equal(4500, PaperSize.GetMaxDimension());
        }
    }
}

using Xunit;

namespace Collage.Tests
{
    [Collection("SettingsFiles")]
    public class AppUtilitiesTests
    {
        [Fact]
        public void TypedActivationCodeBecomesTheCodeTheStoredCodeReaderReturns()
        {
            string typed = " 72ba ABCD-1234\r\n  efgh 3cd2\n";

            LicenseCheck.SaveRegCode(typed);

            Assert.Equal("72baABCD-1234efgh3cd2", AppUtilities.NormalizeCode(typed));
            Assert.Equal(LicenseCheck.LoadStoredRegCode(), AppUtilities.NormalizeCode(typed));
        }
    }
}

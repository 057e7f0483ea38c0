using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using Xunit;

namespace Collage.Tests
{
    [Collection("SettingsFiles")]
    public class AppUtilitiesTests
    {
        // Lays out a design file as SerializeCollage does: header, mode bytes, offset text, 128 free
        // bytes, the hash of bytes 0..170, the hash of the JSON, the JSON at 202.
        private static byte[] DesignFile(string json)
        {
            byte[] header = AppUtilities.GetFileHeader(AppConstants.ApplicationTitle);
            byte[] jsonBytes = Encoding.UTF8.GetBytes(json);
            byte[] file = new byte[202 + jsonBytes.Length];
            header.CopyTo(file, 0);
            file[8] = 11;
            file[9] = 1;
            Encoding.UTF8.GetBytes(("202," + jsonBytes.Length + ",").PadRight(32, '0')).CopyTo(file, 10);
            byte[] first170 = new byte[170];
            System.Array.Copy(file, first170, 170);
            AppUtilities.ComputeHash(first170).CopyTo(file, 170);
            AppUtilities.ComputeHash(jsonBytes).CopyTo(file, 186);
            jsonBytes.CopyTo(file, 202);
            return file;
        }

        // The three checks OpenFile makes, with the offsets it reads.
        private static bool PassesOpenFileChecks(byte[] file)
        {
            byte[] header = AppUtilities.GetFileHeader(AppConstants.ApplicationTitle);
            string[] info = Encoding.UTF8.GetString(file, 10, 32).Split(',');
            int offset = int.Parse(info[0]);
            int length = int.Parse(info[1]);
            return AppUtilities.BytesEqual(header, 0, header.Length, file, 0, 8)
                && AppUtilities.BytesEqual(file, 170, 16, AppUtilities.ComputeHashRange(file, 0, 170), 0, 16)
                && AppUtilities.BytesEqual(file, 186, 16, AppUtilities.ComputeHashRange(file, offset, length), 0, 16);
        }

        [Fact]
        public void DesignFileChecksAcceptAnIntactFileAndRejectAChangedOne()
        {
            Assert.True(PassesOpenFileChecks(DesignFile("{\"cs\":\"grid\"}")));

            byte[] changedJson = DesignFile("{\"cs\":\"grid\"}");
            changedJson[changedJson.Length - 3]++;
            Assert.False(PassesOpenFileChecks(changedJson));

            byte[] changedInfo = DesignFile("{\"cs\":\"grid\"}");
            changedInfo[100] = 1;
            Assert.False(PassesOpenFileChecks(changedInfo));

            byte[] otherHeader = DesignFile("{\"cs\":\"grid\"}");
            otherHeader[0] = (byte)'X';
            Assert.False(PassesOpenFileChecks(otherHeader));
        }

        [Fact]
        public void NewsletterFormAcceptsOnlyAnAddressWithNameDomainAndDot()
        {
            Assert.True(AppUtilities.IsValidEmail("anna.berg@mail.example"));
            Assert.False(AppUtilities.IsValidEmail(""));
            Assert.False(AppUtilities.IsValidEmail("anna.berg"));
            Assert.False(AppUtilities.IsValidEmail("anna@localhost"));
            Assert.False(AppUtilities.IsValidEmail("anna berg@mail.example"));
            Assert.False(AppUtilities.IsValidEmail("anna@@mail.example"));
        }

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

/*
 * Tests how a certificate file name CloudClientCertificate_<user name>.pfx becomes the branch user
 * name and the server URL. The number at the end of the user name selects the instance: 0 gives
 * the demo server and 1 the live one.
 */
using System;
using CloudConnector.Utilities;
using Xunit;

namespace CloudConnector.Tests
{
    public class FindUpdateServiceUtilityTests
    {
        [Fact]
        public void CertificateNameGivesBranchUserNameAndTheServerOfItsInstance()
        {
            // A full path works as well as a bare file name, and an underscore inside the user
            // name stays part of it.
            var demo = FindUpdateServiceUtility.GetBranchUserNameAndCloudServerUrl(@"C:\Cloud\QuataRenCertificate\CloudClientCertificate_MyBranch-0.pfx");
            var live = FindUpdateServiceUtility.GetBranchUserNameAndCloudServerUrl("CloudClientCertificate_My_Branch-1.pfx");

            Assert.Equal(Tuple.Create("MyBranch-0", "demo-cloud.connector.example"), demo);
            Assert.Equal(Tuple.Create("My_Branch-1", "cloud.connector.example"), live);
        }

        [Fact]
        public void CertificateNameWithoutUserNameOrWithUnknownInstanceThrows()
        {
            // A name with no user name part and an instance number of 2 both throw
            // InvalidOperationException, because neither maps to a server.
            Assert.Throws<InvalidOperationException>(() => FindUpdateServiceUtility.GetBranchUserNameAndCloudServerUrl("CloudClientCertificate.pfx"));
            Assert.Throws<InvalidOperationException>(() => FindUpdateServiceUtility.GetBranchUserNameAndCloudServerUrl("CloudClientCertificate_MyBranch-2.pfx"));
        }
    }
}

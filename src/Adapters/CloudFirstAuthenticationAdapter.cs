/*
 * Builds a WCF client for the first-authentication service on port 8008 over HTTPS and forwards
 * each contract call unchanged to the channel. It reuses the static helpers of
 * CloudUpdateServiceAdapter. GetBinding(false) gives the same transport security, timeouts and
 * size limits but sends no client certificate. SetMaxObjectItems lifts each operation's
 * object-graph limit once the endpoint exists.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace CloudConnector.Adapters
{
    public class CloudFirstAuthenticationAdapter : ClientBase<ICloudFirstAuthenticationAdapter>, ICloudFirstAuthenticationAdapter
    {
        private const string CloudFirstAuthenticationPort = "8008";

        private CloudFirstAuthenticationAdapter(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        public CloudFirstAuthenticationAdapter(string cloudServerUrl)
            : this(CloudUpdateServiceAdapter.GetBinding(false), GetEndPointAddress(cloudServerUrl))
        {
            // Called in the constructor body because Endpoint only exists after the base
            // constructor has run, and before Channel is first used.
            CloudUpdateServiceAdapter.SetMaxObjectItems(this.Endpoint);
        }

        private static EndpointAddress GetEndPointAddress(string cloudServerUrl)
        {
            // The server value becomes only the host part of the address; scheme, port and path
            // are fixed here.
            return new EndpointAddress(string.Format("https://{0}:{1}/CloudFirstAuthentication", cloudServerUrl, CloudFirstAuthenticationPort));
        }

        public Tuple<Guid, Guid, string> SendSmsCode(string branchName, string threeFactorUserName, string threeFactorObfuscatedPassword)
        {
            return Channel.SendSmsCode(branchName, threeFactorUserName, threeFactorObfuscatedPassword);
        }

        public Tuple<Guid, Guid, string> SendSmsCodeToQuataRenSupportByEmail(string branchName, string threeFactorUserName, string threeFactorObfuscatedPassword)
        {
            return Channel.SendSmsCodeToQuataRenSupportByEmail(branchName, threeFactorUserName, threeFactorObfuscatedPassword);
        }

        public Tuple<byte[], string> DownloadCertificate(Guid branchId, string threeFactorUserName, string threeFactorObfuscatedPassword, Guid smsCodeId, string obfuscatedSmsCode)
        {
            return Channel.DownloadCertificate(branchId, threeFactorUserName, threeFactorObfuscatedPassword, smsCodeId, obfuscatedSmsCode);
        }
    }
}

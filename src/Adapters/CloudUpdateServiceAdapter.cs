/*
 * Builds a WCF client for the update service on port 8009, using HTTPS with client-certificate
 * transport security, and forwards each contract call to the channel. The constructor passes
 * GetBinding(true) and the endpoint address to ClientBase. It then raises every operation's
 * object-graph limit and loads a certificate file from the local certificate folder. GetBinding
 * and SetMaxObjectItems are public and static, so CloudFirstAuthenticationAdapter builds its
 * client with the same limits but without a certificate.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Security;


namespace CloudConnector.Adapters
{
    public class CloudUpdateServiceAdapter : ClientBase<ICloudUpdateServiceAdapter>, ICloudUpdateServiceAdapter
    {
        private const string CloudUpdateServicePort = "8009";

        private CloudUpdateServiceAdapter(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        public CloudUpdateServiceAdapter(string cloudServerUrl)
            : this(GetBinding(true), GetEndPointAddress(cloudServerUrl))
        {
            // These run after the base constructor so Endpoint and ClientCredentials exist, and
            // before Channel is first used, which is when WCF applies these settings.
            SetMaxObjectItems(this.Endpoint);
            SetCertificate(this.ClientCredentials);
        }

        private static EndpointAddress GetEndPointAddress(string cloudServerUrl)
        {
            return new EndpointAddress(string.Format("https://{0}:{1}/CloudUpdateService", cloudServerUrl, CloudUpdateServicePort));
        }

        /// <summary>
        /// Sets the certificate.
        /// </summary>
        private void SetCertificate(ClientCredentials credentials)
        {
            // Only files matching CloudClientCertificate*.pfx in this folder are considered.
            // Directory.GetFiles throws if the folder does not exist, and with no match the
            // credentials are left unchanged.
            var certificateBasePath = Path.Combine(MainViewModel.GetPathToQuataRenCloudFolder(), "QuataRenCertificate");

            var files = Directory.GetFiles(certificateBasePath, "CloudClientCertificate*.pfx");
            if (!files.Any()) return;

            // When several files match, the first path returned is used; the file is loaded
            // without a password.
            var clientCert = new X509Certificate2(File.ReadAllBytes(files.First()));
            credentials.ClientCertificate.Certificate = clientCert;
            // The server certificate is accepted if it is in the trusted people store or chains to
            // a trusted root, with both looked up in the local machine stores.
            credentials.ServiceCertificate.Authentication.CertificateValidationMode = X509CertificateValidationMode.PeerOrChainTrust;
            credentials.ServiceCertificate.Authentication.TrustedStoreLocation = StoreLocation.LocalMachine;
        }

        public static Binding GetBinding(bool setClientCertificate)
        {
            var binding = new WSHttpBinding(SecurityMode.Transport)
            {
                MaxReceivedMessageSize = int.MaxValue,
                SendTimeout = new TimeSpan(0, 1, 0),
                ReceiveTimeout = new TimeSpan(0, 1, 0)
            };
            // true makes the transport require a client certificate in the handshake; false sends
            // no client credential.
            binding.Security.Transport.ClientCredentialType = setClientCertificate ? HttpClientCredentialType.Certificate : HttpClientCredentialType.None;

            // Message size and reader quotas are raised to int.MaxValue so that large byte arrays,
            // such as those returned by DownloadLatestVersion, are not rejected by the default
            // limits.
            binding.ReaderQuotas.MaxBytesPerRead = int.MaxValue;
            binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            binding.ReaderQuotas.MaxStringContentLength = int.MaxValue;
            return binding;
        }


        public static void SetMaxObjectItems(ServiceEndpoint endpoint)
        {
            foreach (OperationDescription operation in endpoint.Contract.Operations)
            {
                var dataContractBehavior = operation.Behaviors.Find<DataContractSerializerOperationBehavior>();
                if (dataContractBehavior != null)
                {
                    // Operations without a DataContractSerializerOperationBehavior are left as
                    // they are.
                    dataContractBehavior.MaxItemsInObjectGraph = int.MaxValue;
                }
            }
        }


        public Tuple<byte[], string> DownloadLatestVersion(string branchUserName, string moduleIdentifier, string clientVersionNumber, bool isClientX64)
        {
            return Channel.DownloadLatestVersion(branchUserName, moduleIdentifier, clientVersionNumber, isClientX64);
        }

        public Tuple<byte[], bool> RenewCertificateIfNecessary(string branchUserName, byte[] currentCertificateBytes)
        {
            return Channel.RenewCertificateIfNecessary(branchUserName, currentCertificateBytes);
        }

        public Tuple<int, int> GetMiddlewarePorts(string branchUserName)
        {
            return Channel.GetMiddlewarePorts(branchUserName);
        }
    }
}

/*
 * Declares the three operations of the first-authentication WCF service, which
 * CloudFirstAuthenticationAdapter calls through its channel.
 */
using System;
using System.ServiceModel;

namespace CloudConnector.Adapters
{
    /// <summary>
    /// ConfigurationName is the name WCF configuration uses to match this contract; the adapter
    /// itself supplies binding and address in code.
    /// </summary>
    [ServiceContract(ConfigurationName = "CloudFirstAuthenticationAdapter")]
    public interface ICloudFirstAuthenticationAdapter
    {
        [OperationContract]
        Tuple<Guid, Guid, string> SendSmsCode(string branchName, string threeFactorUserName, string threeFactorObfuscatedPassword);

        [OperationContract]
        Tuple<Guid, Guid, string> SendSmsCodeToQuataRenSupportByEmail(string branchName, string threeFactorUserName, string threeFactorObfuscatedPassword);

        [OperationContract]
        Tuple<byte[], string> DownloadCertificate(Guid branchId, string threeFactorUserName, string threeFactorObfuscatedPassword, Guid smsCodeId, string obfuscatedSmsCode);
    }
}

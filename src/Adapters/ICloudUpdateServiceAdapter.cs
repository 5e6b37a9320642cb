/*
 * WCF contract, configured under the name CloudUpdateServiceAdapter, whose three operations each
 * take the branch user name and return their two results together as one Tuple.
 */
using System;
using System.ServiceModel;

namespace CloudConnector.Adapters
{
    [ServiceContract(ConfigurationName = "CloudUpdateServiceAdapter")]
    public interface ICloudUpdateServiceAdapter
    {
        [OperationContract]
        Tuple<byte[], string> DownloadLatestVersion(string branchUserName, string moduleIdentifier, string clientVersionNumber, bool isClientX64);

        [OperationContract]
        Tuple<byte[], bool> RenewCertificateIfNecessary(string branchUserName, byte[] currentCertificateBytes);

        [OperationContract]
        Tuple<int, int> GetMiddlewarePorts(string branchUserName);
    }
}

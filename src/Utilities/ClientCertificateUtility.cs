/*
 * Renews the client certificate file through the cloud update service. The branch user name and
 * server URL are derived from the certificate file itself, and the file's bytes are sent for
 * renewal. A true result means the file on disk is current, whether unchanged or replaced. On an
 * error, the file is kept if the internet seems unreachable and a message is shown. Otherwise the
 * file is deleted, and the method returns false.
 */
using System;
using System.IO;
using CloudConnector.Adapters;
using CloudConnector.Controls;
using CloudConnector.Properties;

namespace CloudConnector.Utilities {
    public static class ClientCertificateUtility {
        public static bool UpdateClientCertificateIfPossible(string pathToClientCertificateFile) {
            try {
                var certificate = File.ReadAllBytes(pathToClientCertificateFile);
                var branchUserNameAndCloudServerUrl = FindUpdateServiceUtility.GetBranchUserNameAndCloudServerUrl(pathToClientCertificateFile);
                var branchUsername = branchUserNameAndCloudServerUrl.Item1;
                var cloudServerUrl = branchUserNameAndCloudServerUrl.Item2;
                
                using (var client = new CloudUpdateServiceAdapter(cloudServerUrl))
                {
                    var renewedCertificate = client.RenewCertificateIfNecessary(branchUsername, certificate);

                    // Item2 tells whether a renewal happened. When it is false, the existing file
                    // is left as it is and counts as success.
                    var certificateWasNotRenewed = renewedCertificate.Item2 == false;
                    if (certificateWasNotRenewed)
                        return true;
                    
                    // The old file is deleted before the new content is checked. A renewal with
                    // null content therefore leaves no certificate file and returns false.
                    File.Delete(pathToClientCertificateFile);

                    var renewedCertificateContent = renewedCertificate.Item1;
                    if (renewedCertificateContent == null)
                    {
                        return false;
                    }

                    File.WriteAllBytes(pathToClientCertificateFile, renewedCertificateContent);
                    
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Tracing, the connection check and the deletion are wrapped again, so that any
                // failure among them still ends in a false return.
                try
                {
                    EDTracing.TraceError("Error while updating client certificates: {0}", ex);

                    // Only when the connection is confirmed is the certificate file deleted.
                    // Offline, the file stays and the user is told the connection could not be
                    // verified.
                    if (!CheckInternetConnectionUtility.IsInternetConnectionAvailable())
                    {
                        EDTracing.TraceWarning("Internet connection could not be verified...");

                        EDMessageBox.Show(GeneralStrings.InternetConnectionCouldNotBeVerified,
                            GeneralStrings.Error, GeneralStrings.Ok);
                    }
                    else
                    {
                        File.Delete(pathToClientCertificateFile);
                    }
                }
                catch (Exception e)
                {
                    EDTracing.TraceError("Could not delete client certificate file: {0}", e);
                }

                return false;
            }
        }
    }
}

/*
 * Downloads the client certificate after a three-factor login: user name, password and SMS code.
 * The branch and the cloud instance come from the user name (for example "MyBranch-1"). The
 * password is sent obfuscated to request the code, which a branch gets by SMS and the support by
 * email; the code entered is then sent obfuscated to download the certificate, which is written as
 * CloudClientCertificate_<user name>.pfx, the name FindUpdateServiceUtility reads back.
 */
using System;
using System.IO;
using CloudConnector.Adapters;
using CloudConnector.Controls;
using CloudConnector.Views;

namespace CloudConnector.Utilities {
    public static class ThreeFactorAuthenticationUtility {
        /// <returns>True if the certificate was written into the folder, false if the login failed or was cancelled.</returns>
        public static bool DownloadCertificate(string pathToClientCertificateFolder) {
            var loginView = new LoginView();
            if (loginView.ShowDialog() != true)
                return false;

            return DownloadCertificate(pathToClientCertificateFolder, loginView.UserName, loginView.Password, false);
        }

        /// <summary>
        /// The support has the branch user name and an access guid as password, so no login dialog is shown.
        /// </summary>
        public static bool DownloadCertificateForSupport(string pathToClientCertificateFolder, string cloudLoginUserName, string cloudLoginPassword) {
            return DownloadCertificate(pathToClientCertificateFolder, cloudLoginUserName, cloudLoginPassword, true);
        }

        private static bool DownloadCertificate(string pathToClientCertificateFolder, string userName, string password, bool isSupport) {
            try {
                // A user name that gives an instance number always gives a branch name too.
                var cloudInstanceNumber = FindUpdateServiceUtility.GetCloudInstanceNumberFromUserName(userName);
                if (!cloudInstanceNumber.HasValue || !FindUpdateServiceUtility.IsValidCloudInstanceNumber(cloudInstanceNumber.Value)) {
                    EDMessageBox.Show(GeneralStrings.WrongUserNameMessage, GeneralStrings.Error, GeneralStrings.Ok);
                    return false;
                }

                var branchName = FindUpdateServiceUtility.GetBranchNameFromUserName(userName);

                var obfuscatedPassword = SecureLiteralsUtility.Obfuscate(password);
                using (var adapter = new CloudFirstAuthenticationAdapter(FindUpdateServiceUtility.GetCloudServerUrl(cloudInstanceNumber.Value))) {
                    // Item1 is the branch id and Item2 the id of the SMS code that was sent.
                    var smsCodeIds = isSupport
                        ? adapter.SendSmsCodeToQuataRenSupportByEmail(branchName, userName, obfuscatedPassword)
                        : adapter.SendSmsCode(branchName, userName, obfuscatedPassword);
                    if (smsCodeIds == null || smsCodeIds.Item1 == Guid.Empty || smsCodeIds.Item2 == Guid.Empty)
                        return AuthenticationFailed();

                    var enterSmsCodeView = new EnterSmsCodeView();
                    if (enterSmsCodeView.ShowDialog() != true)
                        return false;

                    var certificate = adapter.DownloadCertificate(smsCodeIds.Item1, userName, obfuscatedPassword, smsCodeIds.Item2, SecureLiteralsUtility.Obfuscate(enterSmsCodeView.SmsCode));
                    if (certificate == null || certificate.Item1 == null)
                        return AuthenticationFailed();

                    Directory.CreateDirectory(pathToClientCertificateFolder);
                    File.WriteAllBytes(Path.Combine(pathToClientCertificateFolder, string.Format("CloudClientCertificate_{0}.pfx", userName)), certificate.Item1);
                    return true;
                }
            }
            catch (Exception e) {
                EDTracing.TraceError("Error while downloading the client certificate: {0}", e);
                return false;
            }
        }

        private static bool AuthenticationFailed() {
            EDMessageBox.Show(GeneralStrings.AuthenticationFailed, GeneralStrings.Error, GeneralStrings.Ok);
            return false;
        }
    }
}

/*
 * Decides whether the internet is reachable through checks of increasing cost. It first asks
 * whether the OS reports any network, then looks for a live non-virtual interface, then pings a
 * fixed public address, and finally sends an HTTP request. Any exception is traced and yields
 * false.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using CloudConnector.Properties;

namespace CloudConnector.Utilities {
    public static class CheckInternetConnectionUtility {
        public static bool IsInternetConnectionAvailable() {
            try {
                if (!NetworkInterface.GetIsNetworkAvailable())
                    return false;

                var networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
                // An interface counts only if it is Up, is not a tunnel or loopback, and does not
                // contain "virtual" in its name or description, in any letter case.
                if (!networkInterfaces.Any(i => i.NetworkInterfaceType != NetworkInterfaceType.Tunnel &&
                    i.NetworkInterfaceType != NetworkInterfaceType.Loopback && !i.Name.ToLower().Contains("virtual") &&
                    !i.Description.ToLower().Contains("virtual") && i.OperationalStatus == OperationalStatus.Up))
                    return false;

                if (CanPingGoogle())
                    return true;

                //last try
                EDTracing.TraceInformation("Check internet connection by webclient.");
                // This fallback is reached only when the ping fails. It uses a 10-second timeout
                // and no keep-alive. GetResponse throws a WebException on error status codes,
                // which the catch turns into false.
                var webClientRequest = (HttpWebRequest)WebRequest.Create("http://www.google.com");
                webClientRequest.KeepAlive = false;
                webClientRequest.Timeout = 10000;

                using (var webResponse = (HttpWebResponse)webClientRequest.GetResponse())
                    return true;
            }
            catch (Exception ex) {
                EDTracing.TraceError("Error while checking internet connection: {0}", ex);

                return false;
            }
        }

        private static bool CanPingGoogle() {
            try {
                using (var pingSender = new Ping()) {
                    var googlePublicDNS = new IPAddress(new byte[] { 8, 8, 8, 8 });

                    // The ping waits at most 2000 ms. Any status other than Success, or a null reply,
                    // counts as unreachable.
                    var reply = pingSender.Send(googlePublicDNS, 2000);

                    if (reply == null)
                        return false;

                    return reply.Status == IPStatus.Success;
                }
            }
            catch (Exception ex) {
                EDTracing.TraceError("Error while pinging google server: {0}", ex);

                return false;
            }
        }
    }
}

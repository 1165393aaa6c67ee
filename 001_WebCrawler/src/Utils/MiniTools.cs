/*
 * True when any network interface is up, not when a host is reachable.
 */
using System.Net.NetworkInformation;

namespace WC.Utils
{
    public static class MiniTools
    {
        public static bool CheckInternet() => NetworkInterface.GetIsNetworkAvailable();
    }
}

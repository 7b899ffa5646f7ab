// Stand-in for NETWORKLIST, the COM type library of Windows' Network List Manager:
// the PC counts as connected when a network interface other than loopback is up.
using System.Linq;
using System.Net.NetworkInformation;

namespace NETWORKLIST
{
    public class NetworkListManagerClass
    {
        public bool IsConnected
        {
            get
            {
                return NetworkInterface.GetAllNetworkInterfaces().Any(n => n.OperationalStatus == OperationalStatus.Up
                    && n.NetworkInterfaceType != NetworkInterfaceType.Loopback);
            }
        }

        public bool IsConnectedToInternet
        {
            // Unlike Windows' Network List Manager, this stub does not tell internet access apart
            // from local connectivity.
            get { return IsConnected; }
        }
    }
}

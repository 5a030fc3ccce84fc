using System;
using System.Net.NetworkInformation;

namespace GarlaRel.Helper
{
    public static class NetworkHelper
    {
        private const int PingTimeout = 500;    // ms

        /// <summary>
        /// One ping to address. True only for a reply in time; any failure gives false.
        /// </summary>
        public static bool CheckNormalNetworkConnect(string address)
        {
            if (string.IsNullOrEmpty(address))
            {
                return false;
            }

            try
            {
                using (Ping ping = new Ping())
                {
                    PingReply reply = ping.Send(address, PingTimeout);
                    return reply != null && reply.Status == IPStatus.Success;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}

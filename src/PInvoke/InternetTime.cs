using System;
using System.Net;
using System.Net.Sockets;

namespace RALRAREX.Application.PInvoke
{
    /// <summary>
    /// The current time from a network time server (SNTP), independent of the local clock.
    /// </summary>
    static class InternetTime
    {
        private const string HOST = "pool.ntp.org";
        private const int PORT = 123;
        private const int TIMEOUT_MS = 2000;

        /// <summary>
        /// null if the server cannot be reached or gives no usable answer.
        /// </summary>
        public static DateTime? TryGetUtcNow()
        {
            return TryGetUtcNow(HOST, PORT);
        }

        internal static DateTime? TryGetUtcNow(string host, int port)
        {
            try
            {
                var lookup = Dns.GetHostAddressesAsync(host);
                if (!lookup.Wait(TIMEOUT_MS) || lookup.Result.Length == 0)
                {
                    return null;
                }

                var address = lookup.Result[0];
                using (var socket = new Socket(address.AddressFamily, SocketType.Dgram, ProtocolType.Udp))
                {
                    socket.SendTimeout = TIMEOUT_MS;
                    socket.ReceiveTimeout = TIMEOUT_MS;
                    socket.Connect(new IPEndPoint(address, port));

                    var message = new byte[48];
                    message[0] = 0x1B; // version 3, mode 3 (client)
                    socket.Send(message);
                    if (socket.Receive(message) < 48)
                    {
                        return null;
                    }

                    // transmit timestamp: seconds and fraction since the era start, big-endian
                    ulong seconds = (ulong)message[40] << 24 | (ulong)message[41] << 16 | (ulong)message[42] << 8 | message[43];
                    ulong fraction = (ulong)message[44] << 24 | (ulong)message[45] << 16 | (ulong)message[46] << 8 | message[47];
                    if (seconds == 0)
                    {
                        return null;
                    }

                    // values with the top bit clear belong to the era starting in 2036 (RFC 4330)
                    var eraStart = (seconds & 0x80000000) != 0
                        ? new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc)
                        : new DateTime(2036, 2, 7, 6, 28, 16, DateTimeKind.Utc);
                    return eraStart.AddMilliseconds(seconds * 1000 + fraction * 1000 / 0x100000000UL);
                }
            }
            catch
            {
                return null;
            }
        }
    }
}

/*
 * Shared settings for the SignalR tunnel client: the payload limit, the tunnel key sent as
 * tunnelkey, and timeouts.
 */
using System;

namespace JallaTia.Data.Datenrücktransport.SignalrClient {
    public static class Konstanten {
        /// <summary>
        /// 1024 * 1024 * 500 = 524,288,000 bytes. It is settable and is read each time a connection
        /// is built.
        /// </summary>
        public static int MaxPayloadSizeInBytes { get; set; } = 1024 * 1024 * 500;
        public static readonly string AppKey = "YOUR_TUNNEL_APP_KEY";
        public static readonly TimeSpan ReconnectZeitspanne = TimeSpan.FromSeconds(10);
        public static readonly TimeSpan ServerTimeout = TimeSpan.FromMinutes(10);
    }
}

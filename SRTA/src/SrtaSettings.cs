namespace SRTA
{
    /// <summary>
    /// Provides SRTA related settings
    /// </summary>
    public class SrtaSettings
    {
        /// <summary>
        /// Save diagnostic packets received from the embedded device
        /// </summary>
        public bool ActuatorDiagnostics { get; set; }

        /// <summary>
        /// CLIENT IP for the UDP channel
        /// </summary>
        public string ClientIp { get; set; }

        /// <summary>
        /// SERVER IP for the UDP channel
        /// </summary>
        public string ServerIp { get; set; }

        /// <summary>
        /// UDP port of SRTA
        /// </summary>
        public int UdpPort { get; set; }
    }
}

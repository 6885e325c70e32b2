using System.Text;

namespace InSim
{
    /// <summary>
    /// Reads incoming packets.
    /// </summary>
    public class Decoder
    {
        /// <summary>
        /// IS_VER: Version char[8] at offset 4, Product char[6] at 12, InSimVer at 18.
        /// </summary>
        public class VER
        {
            public string Version;
            public string Product;
            public int InSimVersion;

            public VER(byte[] packet)
            {
                Version = Encoding.ASCII.GetString(packet, 4, 8).Split('\0')[0];
                Product = Encoding.ASCII.GetString(packet, 12, 6).Split('\0')[0];
                InSimVersion = packet[18];
            }
        }
    }
}

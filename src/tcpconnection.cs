using System.Net.Sockets;

namespace TcpConnection
{
    /// <summary>
    /// The TCP stream of an InSim session. Packets are framed by their first byte, the size.
    /// </summary>
    public class Connection
    {
        string host;
        int port;
        TcpClient client;
        NetworkStream stream;

        public Connection(string host, int port)
        {
            this.host = host;
            this.port = port;
        }

        // Throws when nothing listens on the port.
        public void Connect()
        {
            client = new TcpClient(host, port);
            stream = client.GetStream();
        }

        public void SendToServer(byte[] data, int length)
        {
            stream.Write(data, 0, length);
        }

        public bool Available
        {
            get { return client.Available > 0; }
        }

        // Blocks until one whole packet has come, however the stream splits or joins packets.
        public byte[] GetPackFromInsimServer()
        {
            byte[] size = new byte[1];
            stream.ReadExactly(size, 0, 1);
            byte[] packet = new byte[size[0]];
            packet[0] = size[0];
            stream.ReadExactly(packet, 1, packet.Length - 1);
            return packet;
        }

        public void Close()
        {
            client.Close();
        }
    }
}

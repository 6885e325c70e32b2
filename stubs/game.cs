// Stand-in for the game (LFS), which cannot run here: plays its InSim side on 127.0.0.1 over TCP
// and UDP, and sends its OutGauge telemetry, as far as this library asks for them. Nothing more.
// dotnet run --project stubs -- [PORT [TELEMETRY_ID]]
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Stub
{
    public class Game
    {
        // The game's own identity, as it answers IS_VER.
        const string Product = "S2";
        const string Version = "0.5Z";
        const byte InSimVersion = 4;

        uint id;
        TcpListener tcp;
        UdpClient udp;
        Stopwatch clock = Stopwatch.StartNew();
        Dictionary<IPEndPoint, Client> udpClients = new Dictionary<IPEndPoint, Client>();
        List<Client> clients = new List<Client>();

        class Client
        {
            public IPAddress address;
            public int udpPort;
            public Timer telemetry;
            public Action<byte[]> reply;
            public Action close;
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 29999;
            uint id = args.Length > 1 ? uint.Parse(args[1]) : 0;
            new Game(port, id);
            Console.WriteLine("Stand-in game on 127.0.0.1:" + port);
            Thread.Sleep(Timeout.Infinite);
        }

        public Game(int port, uint id)
        {
            this.id = id;
            tcp = new TcpListener(IPAddress.Loopback, port);
            tcp.Start();
            udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
            new Thread(AcceptTCP) { IsBackground = true }.Start();
            new Thread(ReceiveUDP) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            tcp.Stop();
            udp.Close();
            lock (clients)
                foreach (Client client in clients.ToArray())
                    Close(client);
        }

        void AcceptTCP()
        {
            try
            {
                for (; ; )
                {
                    TcpClient socket = tcp.AcceptTcpClient();
                    new Thread(() => ServeTCP(socket)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException) { }     // stopped
        }

        void ServeTCP(TcpClient socket)
        {
            NetworkStream stream = socket.GetStream();
            Client client = new Client { address = ((IPEndPoint)socket.Client.RemoteEndPoint).Address };
            client.reply = packet => stream.Write(packet, 0, packet.Length);
            client.close = socket.Close;
            lock (clients)
                clients.Add(client);
            try
            {
                byte[] size = new byte[1];
                for (; ; )
                {
                    stream.ReadExactly(size, 0, 1);
                    byte[] packet = new byte[size[0]];
                    packet[0] = size[0];
                    stream.ReadExactly(packet, 1, packet.Length - 1);
                    Handle("TCP", client, packet);
                }
            }
            catch (Exception) { }           // the client or the stand-in closed the connection
            Close(client);
        }

        void ReceiveUDP()
        {
            IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
            try
            {
                for (; ; )
                {
                    byte[] packet = udp.Receive(ref from);
                    Client client;
                    lock (clients)
                        if (!udpClients.TryGetValue(from, out client))
                        {
                            IPEndPoint sender = from;
                            client = new Client { address = from.Address };
                            // Replies go to the UDP port that the client's IS_ISI named, else back to the sender.
                            client.reply = p => udp.Send(p, p.Length, new IPEndPoint(sender.Address, client.udpPort != 0 ? client.udpPort : sender.Port));
                            udpClients[from] = client;
                            clients.Add(client);
                        }
                    Handle("UDP", client, packet);
                }
            }
            catch (Exception) { }           // stopped
        }

        void Handle(string transport, Client client, byte[] packet)
        {
            Console.WriteLine(transport + " type " + packet[1] + " size " + packet.Length + ": " + BitConverter.ToString(packet));
            if (packet[1] == 1)                                 // IS_ISI
            {
                client.udpPort = packet[4] | packet[5] << 8;
                client.reply(VER(packet[2]));
            }
            else if (packet[1] == 3 && packet[3] == 1)          // IS_TINY, TINY_VER
                client.reply(VER(packet[2]));
            else if (packet[1] == 3 && packet[3] == 2)          // IS_TINY, TINY_CLOSE
                Close(client);
            else if (packet[1] == 4 && packet[3] == 2)          // IS_SMALL, SMALL_SSG
                Telemetry(client, (uint)(packet[4] | packet[5] << 8 | packet[6] << 16 | packet[7] << 24));
        }

        byte[] VER(byte ReqI)
        {
            byte[] packet = new byte[20];
            packet[0] = 20;
            packet[1] = 2;
            packet[2] = ReqI;
            Encoding.ASCII.GetBytes(Version, 0, Version.Length, packet, 4);
            Encoding.ASCII.GetBytes(Product, 0, Product.Length, packet, 12);
            packet[18] = InSimVersion;
            return packet;
        }

        // One OutGauge packet every interval hundredths of a second to the client's UDP port; 0 stops them.
        void Telemetry(Client client, uint interval)
        {
            lock (client)
            {
                client.telemetry?.Dispose();
                client.telemetry = null;
                if (interval == 0 || client.udpPort == 0)
                    return;
                IPEndPoint to = new IPEndPoint(client.address, client.udpPort);
                client.telemetry = new Timer(_ => SendOutGauge(to), null, 0, interval * 10);
            }
        }

        void SendOutGauge(IPEndPoint to)
        {
            byte[] packet = new byte[id != 0 ? 96 : 92];
            uint time = (uint)clock.ElapsedMilliseconds;
            for (int i = 0; i < 4; i++)
            {
                packet[i] = (byte)(time >> 8 * i);              // Time
                if (id != 0)
                    packet[92 + i] = (byte)(id >> 8 * i);       // ID
            }
            Encoding.ASCII.GetBytes("XRT", 0, 3, packet, 4);    // Car
            try
            {
                udp.Send(packet, packet.Length, to);
            }
            catch (ObjectDisposedException) { }                 // stopped
        }

        void Close(Client client)
        {
            Telemetry(client, 0);
            client.close?.Invoke();
            lock (clients)
                clients.Remove(client);
        }
    }
}

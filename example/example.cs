// dotnet run --project example -- tcp|udp HOST PORT RATE "MESSAGE"
using System;
using InSim;

class Example
{
    static void Main(string[] args)
    {
        bool TCPmode = args[0] == "tcp";
        int rate = int.Parse(args[3]);

        Connect insim = new Connect();
        insim.insimConnect(args[1], int.Parse(args[2]), "", "", "example", true, TCPmode, rate);
        Console.WriteLine(insim.Product + " " + insim.Version + ", InSim version " + insim.InSimVersion);

        byte[] packet = Encoder.MST(0, args[4]);
        insim.Send(packet, packet.Length);
        packet = Encoder.BTN(1, 50, 50, 40, 10, 255, 1, 0, 0, "Caption", args[4]);
        insim.Send(packet, packet.Length);
        packet = Encoder.VER();
        insim.Send(packet, packet.Length);
        if (rate > 0)
        {
            packet = Encoder.SSG(rate);
            insim.Send(packet, packet.Length);
        }

        bool version = false;
        int telemetry = 0;
        while (!version || (rate > 0 && telemetry < 3))
        {
            packet = insim.Receive();
            string head = insim.packetHead(packet);
            if (head == "OUTG")
            {
                Console.WriteLine(head + " ID " + insim.verifyID(packet));
                telemetry++;
            }
            else
                Console.WriteLine(head);
            version |= head == "VER";
        }

        packet = Encoder.ISC();
        insim.Send(packet, packet.Length);
        insim.Close();
    }
}

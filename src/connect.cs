/*
 * Opens and runs a session with the game's InSim interface over either TCP or UDP, plus an
 * optional UDP socket that receives OutGauge telemetry. insimConnect records the mode and whether
 * telemetry is on, and then the TCP or UDP routine sends an ISI init packet. That routine reads
 * packets until one headed VER arrives, then fills Product, Version and InSimVersion and sets
 * connected. Send, Receive, Available and Close all branch on TCPmode and enableOutG, which are
 * only settled by insimConnect, so it must run first. packetHead names incoming packets by their
 * length or their type byte.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Sockets;
using System.Net;

namespace InSim
{
    public class Connect
    {
       
	    /// <summary>
	    /// Becomes true only after a VER reply has been decoded.
	    /// </summary>
	    public bool connected = false;
        public string Product;
        public string Version;
        public int InSimVersion;
        /// <summary>
        /// Recreated on every UDP connect attempt, because a failed attempt closes the previous
        /// client.
        /// </summary>
        UdpClient uc;
        /// <summary>
        /// Only created in TCP mode, so the TCP-only methods need it to exist.
        /// </summary>
        TcpConnection.Connection tc;

        bool TCPmode;
        public string host;
        // For outGauge packages
        EndPoint remoteEP;
        /// <summary>
        /// Reset by insimConnect from the sign of outGreplyFreq, so this initial true does not
        /// survive a connect.
        /// </summary>
        bool enableOutG = true;
        /// <summary>
        /// Only bound, and only read from, when telemetry is enabled.
        /// </summary>
        Socket _listener = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
        Socket _sender = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

        /// <summary>
        /// Receives the sender's address on every uc.Receive call.
        /// </summary>
        IPEndPoint remoteEPUDP = new IPEndPoint(IPAddress.Any, 0);



        // constructor
        public Connect()
        {
        }

        /// <summary>
        /// Binds to every local address on the given port; Socket.Bind throws if the port is
        /// already in use.
        /// </summary>
        void createListener(int port)
        {
            
            
            remoteEP = new IPEndPoint(IPAddress.Any, port);
            _listener.Bind(remoteEP);
        }

	    /// <summary>
	    /// Only the sign of outGreplyFreq matters here: any positive value turns on the telemetry
	    /// listener.
	    /// </summary>
	    public void insimConnect(	string host, 
								    int port, 
								    string adminPassword, 
								    string mode,
								    string nameApp,
								    bool isLocal, 
								    bool TCPmode, 
								    int outGreplyFreq)
	    {
            this.host = host;
            this.TCPmode = TCPmode;
            if (outGreplyFreq > 0)
                enableOutG = true;
            else
                enableOutG = false;


	        // Select TCP or UDP mode
	        if (this.TCPmode)
        	    insimConnectTCP(host, port, adminPassword, mode, nameApp, isLocal);
            else
	            insimConnectUDP(host, port, adminPassword, mode, nameApp, isLocal);
    }


        public void insimConnectTCP(	string host, 
									    int port, 
									    string adminPassword, 
									    string mode,
									    string nameApp, 
									    bool isLocal)
        {
       
		    int timeout = 0;
		    int timeoutMax = 40;
		    // The telemetry port sits 1000 below the InSim port, so 29999 gives 28999; 0 means no
		    // telemetry socket.
		    int OutGaugePort = port-1000;
            // Create listener if OutGauge thing is used
            if (enableOutG)
            {
                OutGaugePort = port - 1000;
                createListener(OutGaugePort);
            }
            else
                OutGaugePort = 0;

            //////////////////////////////
            // tcp-ip

            tc = new TcpConnection.Connection(host, port);
            Console.Write("Connecting");
		        

		        // Retries the TCP connect once a second until it succeeds or the attempt limit is
		        // hit.
		        while (true)
		        {
			        try
			        {
        		        tc.Connect();
			        }
			        catch
			        {
				        // Failures are counted before the check, so the 42nd failure (timeout 41 >
				        // 40) rethrows, after about 41 seconds of waiting.
				        if (timeout++ > timeoutMax)
				        {
					        Console.WriteLine("");
					        throw;
				        }
                        System.Threading.Thread.Sleep(1000);
                        Console.Write(".");
				        continue;
			        }
			        break;
    		    
		         }
		         Console.WriteLine("");
		        
		        Console.WriteLine("Connection OK");


		        // Connection successful, send initialise response 
		        byte[] msgInit = Encoder.ISI(1,adminPassword,OutGaugePort,0,nameApp, isLocal);
		        try
		        {
			        // Send goes over TCP here because TCPmode was already set by insimConnect.
			        Send(msgInit,msgInit.Length);
		        }
		        catch
		        {
			        throw;
		        }

		        // Wait until the game answers with its version


                byte[] packet;
                string head;

		        // Discards everything before the VER reply, including telemetry packets, which
		        // packetHead labels OUTG.
		        do
		        {
			        packet = Receive();
			        head = packetHead(packet);
		        }
		        while (head != "VER");


		        Decoder.VER ve = new Decoder.VER(packet);
		        connected = true;
		        this.Product = ve.Product;
		        this.Version = ve.Version;
		        InSimVersion = ve.InSimVersion;
	    }


        #region "UDP methods"
        public void insimConnectUDP(	    string host, 
									        int port, 
									        string adminPassword, 
									        string mode,
									        string nameApp, 
									        bool isLocal)	
        {
		    int timeout = 0;
		    int timeoutMax = 40;
		    int OutGaugePort = port-1000;
            Console.Write("Connecting");

            // Create listener if OutGauge thing is used
            if (enableOutG)
            {
                OutGaugePort = port - 1000;
                createListener(OutGaugePort);
                _listener.ReceiveTimeout = 1000;
            }
            else
                OutGaugePort = 0;

		    byte[] packet = null;
		    string head;

            while (true)
		    {
			    try
			    {
				    // A new client is needed on each pass, because a failed receive below closes
				    // the old one.
				    uc = new UdpClient(host,port);
				    
				    // prevent fragmentation of UDP Packages
				    uc.DontFragment = true;
				    // A receive gives up after a second, so an unanswered init packet is sent again.
				    uc.Client.ReceiveTimeout = 1000;
			    }
			    catch 
			    {
				    throw;
			    }

			    // The Port argument tells LFS where to send UDP packages to.
			    // If it is 0, nothing is sent
			    // to allow OutSim etc packages
			    byte[] msgInit = Encoder.ISI(1,adminPassword,OutGaugePort,0,nameApp,isLocal);
			    try
			    {
				    // The init packet is sent again on every attempt, so an unanswered one is
				    // simply repeated.
				    Send(msgInit,msgInit.Length);
			    }
			    catch
			    {
				    throw;
			    }

			    bool retry = false;

			    // Reads until a VER arrives; if a receive times out, the client is closed and
			    // control drops to the outer loop to resend.
			    do
			    {
				    try
				    {
					    // With telemetry enabled, ReceiveUDP reads from _listener, so the reply is
					    // awaited on that socket rather than on uc.
					    packet = Receive();
				    }
				    catch 
				    {
					    uc.Close();
					    // The same counting as the TCP loop: the 42nd timeout rethrows.
					    if (timeout++ > timeoutMax)
					    {
						    Console.WriteLine("");
						    throw;
					    }
                        System.Threading.Thread.Sleep(1000);
                        Console.Write(".");
                        retry = true;
                        break;
				    }
				    head = packetHead(packet);
                    Console.WriteLine(head);
			    }
			    while (head != "VER");

			    // A retry restarts the outer loop; a VER reply leaves it with packet holding that
			    // reply.
			    if (retry)
				    continue;
			    break;
		    }
		    // Once connected, receives wait as long as it takes again.
		    uc.Client.ReceiveTimeout = 0;
		    if (enableOutG)
			    _listener.ReceiveTimeout = 0;
		    Console.WriteLine("");
		    Console.WriteLine("Connection OK");


		    Decoder.VER ve = new Decoder.VER(packet);
		    connected = true;
		    this.Product = ve.Product;
		    this.Version = ve.Version;
		    InSimVersion = ve.InSimVersion;
	    }

        #endregion


	    public void Send(byte[] outMsg,int Length)
	    {
		    if (TCPmode)
			    SendTCP(outMsg, Length);			
		    else
			    SendUDP(outMsg, Length);	
	    }

	    public void SendTCP(byte[] outMsg,int Length)
	    {
		    tc.SendToServer(outMsg, Length);
	    }

        // SendUDP - Notice - should only be called if UDP is enabled

	    public void SendUDP(byte[] outMsg, int Length)
	    {
		    uc.Send(outMsg,Length);
	    }

	    /// <summary>
	    /// In TCP mode, either source counts. In UDP mode, only the socket that ReceiveUDP would
	    /// read is checked.
	    /// </summary>
	    public bool Available
	    {

		    get {

			    if (TCPmode)			
			    {
				    if (enableOutG && _listener.Available > 0)
				     return true;
				    else
					    return tc.Available;			
			    }
			    else
			    {
				    if (enableOutG)
				    {
					    if (_listener.Available > 0)
						    return true;
					    else
						    return false;
				    }
				    else
				    {
					    if (uc.Available > 0)
						    return true;
					    else
						    return false;
				    }
			    }
            } 
	    }
	    /// <summary>
	    /// In TCP mode, this polls every 50 ms and blocks until data arrives. Waiting telemetry is
	    /// returned before InSim data.
	    /// </summary>
	    public byte [] Receive()
	    {
		    if (TCPmode)
		    {
			    for (; ; )
			    {
				    if (enableOutG && _listener.Available > 0)
				    {
					    return ReceiveUDP();
				    }
				    else if (tc.Available)
				    {
					    return ReceiveTCP();
				    }
				    else
					    System.Threading.Thread.Sleep(50);


			    }
		    }
		    else
			    return ReceiveUDP();
	    }

	    public byte[] ReceiveTCP()
	    {
		    return  tc.GetPackFromInsimServer();
	    }

        // ReceiveUDP 
        //  1) If enableOutG is true - use _listener instead.
        //  2) otherwise just use uc.
        //
        // Notice - _listener has unwanted artifacts - force a resize
	    public byte[] ReceiveUDP()
	    {
		    // Copies the received bytes into an array of exactly the datagram's length, so
		    // packet.Length equals the packet size; packetHead relies on this for its 92/96-byte
		    // test.
		    if (enableOutG)
		    {	
			    byte[] buffer = new byte[512];
			    int recv = _listener.ReceiveFrom(buffer, ref remoteEP);
			    byte[] tmp = new byte[recv];
			    Array.Copy(buffer, 0, tmp, 0, tmp.Length);
			    return tmp; 
		    }
		    else
			    return uc.Receive(ref remoteEPUDP);
	    }

	    /// <summary>
	    /// The telemetry listener is only closed when it was enabled, matching when it was bound.
	    /// </summary>
	    public void Close()
	    {
		    if (TCPmode)
			    CloseTCP();			
		    else
			    CloseUDP();	
		    if (enableOutG)
			    _listener.Close();
		    _sender.Close();

	    }
	    public void CloseTCP()
	    {
		    tc.Close();		    
	    }

	    public void CloseUDP()
	    {		    
		    uc.Close();
	    }



	    // Returns the type of packet. This actually points to the correct structure for the interpretation of the package.
	    public string packetHead(byte [] packet)
	    {


		    string head;

		    // Packets of 92 or 96 bytes are labelled OUTG; any other length is named from its type
		    // byte packet[1].
		    if (packet.Length != 92)
            {
                if (packet.Length != 96)
                {
			        head = Enum.GetName(typeof(TypePack), packet[1]);
			        // A type byte missing from TypePack, e.g. 200, becomes "ISP_200" and then
			        // "200" below.
			        if (head == null)
					    head = "ISP_" + packet[1].ToString(); 
			        // Strips the first four characters, which is the ISP_ prefix that the fallback
			        // above also adds.
			        head = head.Remove(0,4); // this removes the ISP_ at the packet name
                }
                else 
                    head = "OUTG";  // has to be an OutGauge Package
            }
            else
		        head = "OUTG";	// has to be an OutGauge Package


		    return head;
	    }

	    /// <summary>
	    /// Returns 0 for any packet that is not 96 bytes long; trailing bytes 1,0,0,0 give 1.
	    /// </summary>
	    public uint verifyID(byte [] packet)
	    {
		    uint value = 0;
		    // A 96-byte telemetry packet carries its ID in the last four bytes, little-endian.
		    if (packet.Length == 96)
			    value = (uint)(packet[92] | packet[93] << 8 | packet[94] << 16 | packet[95] << 24);
		    return value;
	    }

    }
}

/*
 * Builds outgoing InSim packets as byte arrays. Each builder allocates the array (only BTN's size
 * depends on its input), writes the total size into byte 0 and the packet type into byte 1, then
 * fills its fields at fixed offsets. Multi-byte integers are written low byte first. The message
 * builders come in string and byte-array forms: the string forms encode text through CodePage, and
 * the byte-array forms copy raw bytes. Both forms cap the length so that the last byte of the text
 * field stays zero. The parameterless helpers wrap IS_TINY or IS_SMALL with request id 1 and a
 * fixed subtype.
 */
using System;

namespace InSim
{
    public class Encoder
    {

	    /// <summary>
	    /// A four-byte packet holding only the header fields: size, type, request id and subtype.
	    /// </summary>
	    public  static byte[] IS_TINY(byte Type, byte ReqI, byte SubT)
	    {
		    byte[] msg = new byte[4];
		    msg[0] = 4 ;
		    msg[1] = Type;
		    msg[2] = ReqI;
		    msg[3] = SubT;

		    return msg;
	    }
	    /// <summary>
	    /// Extends the tiny layout with a 32-bit value in bytes 4–7, so 1000 is written as 232, 3,
	    /// 0, 0.
	    /// </summary>
	    public static byte[] IS_SMALL(byte Type, byte ReqI, byte SubT, uint Uval)
	    {
		    byte[] msg = new byte[8];
		    msg[0] = 8 ;
		    msg[1] = Type;
		    msg[2] = ReqI;
		    msg[3] = SubT;
		    msg[4] =  (byte)((Uval)&0xff);
		    msg[5] =  (byte)((Uval>>8)&0xff);
		    msg[6] =  (byte)((Uval>>16)&0xff);
		    msg[7] =  (byte)((Uval>>24)&0xff);

		    return msg;
    		
	    }

        /// <summary>
        /// The 68-byte packet leaves 64 bytes of text from offset 4. Capping at 63 characters keeps
        /// the final byte zero, so a 100-character string is cut to its first 63.
        /// </summary>
        public static byte[] MST(byte ReqI, string msg)
        {
            int length = msg.Length > 63 ? 63 : msg.Length;

            byte[] outMsg = new byte[68];
            outMsg[0] = 68;						// size
            outMsg[1] = (byte)TypePack.ISP_MST;
            outMsg[2] = ReqI;								// ReqI
            outMsg[3] = 0;


            // The count passed is in characters, and bytes the encoding does not fill stay zero
            // from allocation.
            CodePage.GetBytes(msg, 0, length, outMsg, 4);
            return outMsg;		
        }

        public static byte[] MSX(byte ReqI, string msg)
        {
            // Text is capped at 95 characters so the 96-byte text field keeps its last byte zero
            // as a terminator.
            int length = msg.Length > 95 ? 95 : msg.Length;

            byte[] outMsg = new byte[100];
            outMsg[0] = 100;						// size
            outMsg[1] = (byte)TypePack.ISP_MSX;
            outMsg[2] = ReqI;								// ReqI
            outMsg[3] = 0;


            CodePage.GetBytes(msg, 0, length, outMsg, 4);
            return outMsg;
        }

        /// <summary>
        /// Raw bytes are copied unchanged, up to 95 of them, so the caller controls the encoding.
        /// </summary>
        public static byte[] MSX(byte ReqI, byte[] msg)
        {
            byte[] outMsg = new byte[100];
            outMsg[0] = 100;						// size
            outMsg[1] = (byte)TypePack.ISP_MSX;
            outMsg[2] = ReqI;								// ReqI
            outMsg[3] = 0;

            // Copy the bytes, don't use string
            Array.Copy(msg, 0, outMsg, 4, Math.Min(95, msg.Length));


            
            return outMsg;

        }

        /// <summary>
        /// The byte form of MST uses the same 63-byte cap as the string form.
        /// </summary>
        public static byte[] MST(byte ReqI, byte[] msg)
        {

            byte[] outMsg = new byte[68];
            outMsg[0] = 68;						// size
            outMsg[1] = (byte)TypePack.ISP_MST;
            outMsg[2] = ReqI;								// ReqI
            outMsg[3] = 0;

            // Copy the bytes, don't use strings
            Array.Copy(msg, 0, outMsg, 4, Math.Min(63, msg.Length));            
            return outMsg;

        }

        // Message to connection 
        public static byte[] MTC(byte ReqI, int UCID, int PLID, string msg)
        {
            // The header is 8 bytes here, so the 64-byte text field starts at offset 8.
            int length = msg.Length > 63 ? 63 : msg.Length;

            byte[] outMsg = new byte[72];
            outMsg[0] = 72;						// size
            outMsg[1] = (byte)TypePack.ISP_MTC;
            outMsg[2] = ReqI;								// ReqI
            outMsg[3] = 0;					// zero
            // Casting to byte keeps only the low 8 bits, so a UCID of 256 is written as 0.
            outMsg[4] = (byte)UCID;
            outMsg[5] = (byte)PLID;
            outMsg[6] = 0;
            outMsg[7] = 0;



            
            CodePage.GetBytes(msg, 0, length, outMsg, 8);
            return outMsg;
        }

        // Message to connection 
        public static byte[] MTC(byte ReqI, int UCID, int PLID, byte[] msg)
        {
  
            byte[] outMsg = new byte[72];
            outMsg[0] = 72;						// size
            outMsg[1] = (byte)TypePack.ISP_MTC;
            outMsg[2] = ReqI;								// ReqI
            outMsg[3] = 0;					// zero
            outMsg[4] = (byte)UCID;
            outMsg[5] = (byte)PLID;
            outMsg[6] = 0;
            outMsg[7] = 0;

            Array.Copy(msg, 0, outMsg, 8, Math.Min(63, msg.Length));


            return outMsg;
        }




        /// <summary>
        /// Byte 3 carries the sound value instead of a zero. The 128-byte text field is capped at
        /// 127 characters.
        /// </summary>
        public static byte[] MSL(int sound, string msg)
        {
            int length = msg.Length > 127 ? 127 : msg.Length;

            byte[] outMsg = new byte[132];
            outMsg[0] = 132;						// size
            outMsg[1] = (byte)TypePack.ISP_MSL;
            outMsg[2] = 0;						// ReqI
            outMsg[3] = (byte)sound;



            
            CodePage.GetBytes(msg, 0, length, outMsg, 4);
            return outMsg;
        }

        public static byte[] MSL(int sound, byte[] msg)
        {

            byte[] outMsg = new byte[132];
            outMsg[0] = 132;						// size
            outMsg[1] = (byte)TypePack.ISP_MSL;
            outMsg[2] = 0;						// zero
            outMsg[3] = (byte)sound;
            // Copy bytes, don't use string
            Array.Copy(msg, 0, outMsg, 4, Math.Min(127, msg.Length));
            return outMsg;
        }








	    /// <summary>
	    /// Each helper below passes request id 1 along with its own subtype.
	    /// </summary>
	    public static byte[] TINY_NONE()
	    {
		   return IS_TINY((byte)TypePack.ISP_TINY, 1, (byte)SubTypeTiny.TINY_NONE);
	    }
	    public static byte[] VER() 
	    {
		     return IS_TINY((byte)TypePack.ISP_TINY, 1, (byte)SubTypeTiny.TINY_VER);
	    }
	    public static byte[] NCN()	
	    {
		    return IS_TINY((byte)TypePack.ISP_TINY, 1, (byte)SubTypeTiny.TINY_NCN);
	    }
	    public static byte[] RST()
	    {
		    return IS_TINY((byte)TypePack.ISP_TINY, 1, (byte)SubTypeTiny.TINY_RST);
	    }
	    public static byte[] NPL()
	    {
		    return IS_TINY((byte)TypePack.ISP_TINY, 1, (byte)SubTypeTiny.TINY_NPL);
	    }
	    public static byte[] REO()
	    {
		    return IS_TINY((byte)TypePack.ISP_TINY, 1, (byte)SubTypeTiny.TINY_REO);
	    }
	    public static  byte[] SCP()
	    {
		    return IS_TINY((byte)TypePack.ISP_TINY, 1, (byte)SubTypeTiny.TINY_SCP);
	    }
	    /// <summary>
	    /// The frequency becomes the 32-bit value; a negative int wraps when cast to uint, so -1
	    /// becomes 4294967295.
	    /// </summary>
	    public static  byte[] SSG(int outGreplyFreq)
	    {
		    return IS_SMALL((byte)TypePack.ISP_SMALL, 1, (byte)SubTypeSmall.SMALL_SSG, (uint)outGreplyFreq);
	    }
	    public static  byte[] REN()
	    {
		    return IS_TINY((byte)TypePack.ISP_TINY, 1, (byte)SubTypeTiny.TINY_REN);
	    }
	    public static  byte[] SST()
	    {
		    return IS_TINY((byte)TypePack.ISP_TINY, 1, (byte)SubTypeTiny.TINY_SST);
	    }
	    public static  byte[] ISC()
	    {
          return IS_TINY((byte)TypePack.ISP_TINY, 1, (byte)SubTypeTiny.TINY_CLOSE);
	    }
	    /// <summary>
	    /// Uses the same layout as SSG with a different subtype; the interval travels as the 32-bit
	    /// value.
	    /// </summary>
	    public static   byte[] NLI(int interval)
	    {
		    return IS_SMALL((byte)TypePack.ISP_SMALL, 1, (byte)SubTypeSmall.SMALL_NLI, (uint)interval);
	    }

        /// <summary>
        /// The port is split low byte first, e.g. 28999 gives bytes 71 and 113. The admin password
        /// goes at offset 12 and the app name at offset 28, each cut to 15 characters so that its
        /// 16-byte field ends in a zero.
        /// </summary>
        public static byte[] ISI(byte ReqI, string adminPass, int portNum, byte mciSeconds, string nameApp, bool local)
        {
            // A fixed 44-byte init packet, built by both connect routines.
            byte[] p = new byte[44];
            p[0] = 44;
            p[1] = (byte)TypePack.ISP_ISI;
            p[2] = ReqI;
            p[3] = 0;
            p[4] = (byte)(portNum % 256);
            p[5] = (byte)(portNum / 256);
            if (local)
            {
                // Local Multiplayer Connection Flag (positive/negative distance culling)
                p[6] = 32 + 4;
            }
            else
            {
                // Online Multiplayer Connection Flag
                p[6] = 32;
            }
            p[7] = 0;
            p[8] = 0;
            p[9] = 0;
            p[10] = 100; // Interval
            p[11] = 0; 
            // Encoding.ASCII turns any non-ASCII character into '?'. Unfilled bytes stay zero.
            System.Text.Encoding.ASCII.GetBytes(adminPass, 0, Math.Min(adminPass.Length, 15), p, 12);
            System.Text.Encoding.ASCII.GetBytes(nameApp, 0, Math.Min(nameApp.Length, 15), p, 28);



            return p;
        }


        /// <summary>
        /// An eight-byte packet that carries the subtype, connection id and click id, and pads the
        /// rest with zeros.
        /// </summary>
        public static byte[] BFN(byte ReqI, int SubT, int UCID, int ClickID)
        {
            byte[] outMsg = new byte[8];
            outMsg[0] = 8;						// size
            outMsg[1] = (byte)TypePack.ISP_BFN;
            outMsg[2] = ReqI;						// ReqI
            outMsg[3] = (byte)SubT;
            outMsg[4] = (byte)UCID;
            outMsg[5] = (byte)ClickID;
            outMsg[6] = 0;							// reserved
            outMsg[7] = 0;							// reserved
            return outMsg;
        }

        /// <summary>
        /// An eight-byte packet that carries the viewed player id and camera value, each cut to one
        /// byte.
        /// </summary>
        public static byte[] SCC(byte ReqI, int ViewPLID, int InGameCam)
        {
            byte[] outMsg = new byte[8];
            outMsg[0] = 8;						// size
            outMsg[1] = (byte)TypePack.ISP_SCC;
            outMsg[2] = ReqI;						// ReqI
            outMsg[3] = 0;						// reserved
            outMsg[4] = (byte)ViewPLID;
            outMsg[5] = (byte)InGameCam;
            outMsg[6] = 0;							// reserved
            outMsg[7] = 0;							// reserved
            return outMsg;
        }

        /// <summary>
        /// X, Y and Z get four bytes each; H, P, R, Time and Flags keep only their low 16 bits, so
        /// an H of 0x12345 is written as 0x45, 0x23.
        /// </summary>
        public static byte[] CPP(	byte ReqI, 
						        int X, int Y, int Z, 
						        int H, int P, int R, 
						        int ViewPLID, 
						        int InGameCam, 
						        float FOV, 
						        int Time, 
						        int Flags)
        {
            // BitConverter uses the machine's byte order, so FOV is little-endian only on
            // little-endian hosts.
            byte[] FOVBytes = BitConverter.GetBytes(FOV);
            byte[] outMsg = new byte[32];
            outMsg[0] = 32;						// size
            outMsg[1] = (byte)TypePack.ISP_CPP;
            outMsg[2] = ReqI;						// ReqI
            outMsg[3] = 0;							// reserved
            outMsg[4] = (byte)(X & 0xff);
            outMsg[5] = (byte)((X >> 8) & 0xff);
            outMsg[6] = (byte)((X >> 16) & 0xff);
            outMsg[7] = (byte)((X >> 24) & 0xff);
            outMsg[8] = (byte)(Y & 0xff);
            outMsg[9] = (byte)((Y >> 8) & 0xff);
            outMsg[10] = (byte)((Y >> 16) & 0xff);
            outMsg[11] = (byte)((Y >> 24) & 0xff);
            outMsg[12] = (byte)(Z & 0xff);
            outMsg[13] = (byte)((Z >> 8) & 0xff);
            outMsg[14] = (byte)((Z >> 16) & 0xff);
            outMsg[15] = (byte)((Z >> 24) & 0xff);
            outMsg[16] = (byte)(H & 0xff);
            outMsg[17] = (byte)((H >> 8) & 0xff);
            outMsg[18] = (byte)(P & 0xff);
            outMsg[19] = (byte)((P >> 8) & 0xff);
            outMsg[20] = (byte)(R & 0xff);
            outMsg[21] = (byte)((R >> 8) & 0xff);
            outMsg[22] = (byte)ViewPLID;
            outMsg[23] = (byte)InGameCam;
            outMsg[24] = FOVBytes[0];
            outMsg[25] = FOVBytes[1];
            outMsg[26] = FOVBytes[2];
            outMsg[27] = FOVBytes[3];
            outMsg[28] = (byte)(Time & 0xff);
            outMsg[29] = (byte)((Time >> 8) & 0xff);
            outMsg[30] = (byte)(Flags & 0xff);
            outMsg[31] = (byte)((Flags >> 8) & 0xff);
	
            return outMsg;
        }
		
	        // Sound
	        public static byte[] SSH(	byte ReqI, 
				        int Error, 
				        int Sp0, int Sp1, int Sp2, int Sp3, int Sp4
				        )
	        {
                // Only the first eight bytes of the 40-byte array are set; the remaining bytes
                // stay zero.
                byte[] outMsg = new byte[40];
		        outMsg[0] = 40;						// size
		        outMsg[1] = (byte)TypePack.ISP_SSH;
		        outMsg[2] = ReqI;						// ReqI
		        outMsg[3] = (byte)Error;
		        outMsg[4] = (byte)Sp0;
		        outMsg[5] = (byte)Sp1;
		        outMsg[6] = (byte)Sp3;
		        outMsg[7] = (byte)Sp4;
		        return outMsg;
	        }

        // Button
        public static byte[] BTN(byte ReqI, 
                         int L, int T, int W, int H, int UCID, int ClickID, int style, int TypeIn,
                         string Caption, string Text)
        {
            // A non-empty caption is wrapped in spaces ahead of the text; those spaces are later
            // overwritten by the zero markers.
            int LengthCap = Caption.Length;

            string buttonText;

            if (LengthCap > 0)
                buttonText = " "+ Caption + " " + Text;
            else
                buttonText = Text;


            while (buttonText.Length % 4 != 0) buttonText += " ";

            // 240 is a multiple of four, so padding survives the cut, and the size 12 + 240 = 252
            // still fits in byte 0.
            if (buttonText.Length > 240)
                buttonText = buttonText.Substring(0, 240);

            byte[] outMsg = new byte[12 + buttonText.Length];
            outMsg[0] = (byte)(12 + buttonText.Length);						// size
            outMsg[1] = (byte)TypePack.ISP_BTN;
            outMsg[2] = ReqI;						// ReqI
            outMsg[3] = (byte)UCID;
            outMsg[4] = (byte)ClickID;
            outMsg[5] = 0;							// reserved
            outMsg[6] = (byte)style;
            outMsg[7] = (byte)TypeIn;
            outMsg[8] = (byte)L;
            outMsg[9] = (byte)T;
            outMsg[10] = (byte)W;
            outMsg[11] = (byte)H;
            CodePage.GetBytes(buttonText, 0, buttonText.Length, outMsg, 12);

            // Zeros at offset 12 and at 13 + LengthCap mark the caption's start and end. This
            // assumes one byte per character and a caption shorter than the truncated text.
            if (LengthCap != 0)
            {
                outMsg[12] = 0;
                // For caption "Go", zeros land at offsets 12 and 15, replacing the two wrapping
                // spaces around "Go".
                outMsg[13 + LengthCap] = 0;
            }

            return outMsg;
        }


    }
}

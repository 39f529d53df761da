/*
 * Mirrors the I/O image of an emulated controller unit held in a shared-memory block, or drives a
 * native library instead when UseDll is set. Connect claims the block by setting a flag bit and
 * restores the digital and analog inputs from a text file. ReadO and ReadDisplay then copy
 * outputs, channel types, display pixels, LEDs, buzzer and key LEDs out of the block, while WriteI
 * and Pressed push inputs and key state in. Disconnect saves the inputs back to the file and
 * releases the flag. Every block access is bracketed by LockRW and UnLock, and channel arrays are
 * indexed 1 to 32 with slot 0 unused.
 */
using System;
using System.IO;
using System.Collections.Generic;
using MCXSimulator;
using ValraNo;

namespace LanmeRia
{
	public class TEmulationIO
	{
		/// <summary>
		/// Passed to the native library in DLL mode; the shared-memory path does not use it.
		/// </summary>
		public int SessionID=1;
		/// <summary>
		/// Channel values use indexes 1 to 32; every copy loop starts at 1, so index 0 is never
		/// read or written.
		/// </summary>
		public int[] DI=new int[33];
		public int[] DO=new int[33];
		public int[] AI=new int[33];
		public int[] AO=new int[33];

        /// <summary>
        /// Type codes that ReadO reads per channel; when RealInputs is set, WriteI uses AIType to
        /// choose the sensor conversion.
        /// </summary>
        public int[] AIType = new int[33];
        public int[] AOType = new int[33];

        /// <summary>
        /// ReadO sets these when a type code is missing from the channel's allowed list; a channel
        /// with no list is never flagged.
        /// </summary>
        public bool[] AITypeInvalid = new bool[33];
        public bool[] AOTypeInvalid = new bool[33];

		/// <summary>
		/// Channel counts set by ReadDeviceConfig; they only decide which channels get an
		/// allowed-type list.
		/// </summary>
		public int numDI=32;
		public int numDO=32;
		public int numAI=32;
		public int numAO=32;

		public string Keyboard="UDXORL";
		public int Brightness=100;
		public int DisplayW=128;
		public int DisplayH=64;
		/// <summary>
		/// Indexed [row, column]. The second dimension of 256 is also the row stride in shared
		/// memory used by ReadDisplay, so DisplayW may not exceed 256 and DisplayH may not exceed
		/// 128.
		/// </summary>
		public bool [,]DisplayData=new bool[128, 256];
		public bool[]Led=new bool[3];

        public int LastComSize = 0;

        /// <summary>
        /// Text file holding the saved inputs; Connect reads it and Disconnect rewrites it in
        /// place.
        /// </summary>
        public string IOFile;

        /// <summary>
        /// Milliseconds: the seconds value at byte 1 times 1000, plus the field at byte 5.
        /// </summary>
        public long TimerSec = 0;
        public bool Changed=false;
        /// <summary>
        /// When true, WriteI converts each AI value into a raw sensor reading before storing it.
        /// </summary>
        public bool RealInputs=false;
        public bool Buzzer=false;
        public long kbdLeds=0;

        public bool UseDll=false;

        /// <summary>
        /// Per-channel lists of allowed type codes in the form ";0;4;5;", filled by
        /// ReadDeviceConfig; null for channels above the configured count.
        /// </summary>
        private string[] AllowedAIType=new string[33];
        private string[] AllowedAOType=new string[33];

        private MCXSimulatorInterface dll;
        private TSharedMemory MCXStatus = new TSharedMemory();

        /// <summary>
        /// Bit mask of the keys currently held, bit k for key k; it is kept between calls so that
        /// Pressed writes only on a change.
        /// </summary>
        private int kbdStatus = 0;

        public TEmulationIO()
        {
        }

        /// <summary>
        /// Releases the shared-memory claim if the object is collected without an explicit
        /// Disconnect.
        /// </summary>
        ~TEmulationIO()
        { 
            Disconnect();
        }

        /// <summary>
        /// Must run before GetBiosVer can return anything but 0. In DLL mode the shared-memory
        /// object is dropped and the library is reset for SessionID.
        /// </summary>
        public void Init()
        {
            if (UseDll)
            {
                MCXStatus = null;
                dll = new MCXSimulatorInterface(SessionID, null,false);
                dll.InvokeReset();
            }
            else
            {
                dll = new MCXSimulatorInterface(0, null, true);
            }
        }

        /// <summary>
        /// Returns false without taking the block when another connection has already set bit 1 of
        /// byte 0 and bForceConnection is false. Backslashes, colons and spaces are stripped from
        /// the session name before it names the 50 KB block, so "C:\Unit 1" becomes "CUnit1". The
        /// inputs are loaded from IOFile in both modes.
        /// </summary>
        public bool Connect(string cSessionName, bool bForceConnection)
        {
            if (!UseDll)
            {
                cSessionName = cSessionName.Replace("\\", "").Replace(":", "").Replace(" ", "");
    			MCXStatus.CreateSharedMemory(cSessionName, 51200);	// 50Kb
    			MCXStatus.LockRW();
    			if (!bForceConnection && ((MCXStatus.ReadUInt8(0) & 2) != 0))
    			{
                    MCXStatus.Free();
                    return false;
                }
                // Marks the block as taken, so a later Connect without force is refused.
                MCXStatus.WriteUInt8(0, MCXStatus.ReadUInt8(0) | 2);
    			MCXStatus.UnLock();
            }
            ReadI_FromFile();
            return true;
        }

        /// <summary>
        /// Saves the inputs to IOFile before clearing bit 1 of byte 0 (mask 0xfd), which lets
        /// another session connect; in DLL mode it shuts the library down and saves the inputs
        /// only. In shared-memory mode it returns at once if the block is not connected, so a
        /// second call does nothing.
        /// </summary>
        public void Disconnect()
		{
            if (UseDll)
            {
                dll.InvokeDone();
            }
            else
            {
                if (!MCXStatus.isConnected())
                {
                    return;
                }
            }
            WriteI_ToFile();
            if (UseDll)
                return;
			MCXStatus.LockRW();
            MCXStatus.WriteUInt8(0, MCXStatus.ReadUInt8(0) & 0xfd);
			MCXStatus.UnLock();
            MCXStatus.Free();
        }

        public int GetBiosVer()
        {
			if (dll == null)
				return 0;

			return dll.InvokeGetBiosVer();
		}

        /// <summary>
        /// Loads DI and AI from the first line in IOFile that begins with "IO ", in the row layout
        /// written by WriteI_ToFile. That layout is a time field, then '0'/'1' characters for DI
        /// with any other character skipped, then space-separated signed integers for AI, each
        /// section ending with '|'. For example "IO 00000 | 1000 ... | +0000000042 ..." sets
        /// DI[1]=1 and AI[1]=42. Any exception, including a missing file, is swallowed and leaves
        /// the arrays filled only up to that point.
        /// </summary>
        public void ReadI_FromFile()
        {
            try
            {
                int i;
                using (StreamReader f = new StreamReader(IOFile))
                {
                    string line;
                    while ((line = f.ReadLine()) != null)
                    {
                        if (line.StartsWith("IO "))
                        {
                            line = line.Remove(0, 3);
                            // Time
                            while ((line.StartsWith("|") == false))
                                line = line.Remove(0, 1);
                            line = line.Remove(0, 1);
                            // Digital Inputs
                            i = 1;
                            while ((line.StartsWith("|") == false))
                            {
                                if (line.Substring(0, 1) == "0")
                                    DI[i++] = 0;
                                else
                                if (line.Substring(0, 1) == "1")
                                    DI[i++] = 1;
                                line = line.Remove(0, 1);
                            }
                            line = line.Remove(0, 1);

                            // Analog Inputs
                            i = 1;
                            while (line.StartsWith("|") == false)
                            {
                                line = line.Trim();
                                int p = line.IndexOf(" ");
                                // int.Parse accepts the leading '+' that the writer puts on each
                                // value.
                                AI[i++] = int.Parse(line.Substring(0, p));
                                line = line.Remove(0, p);
                                line = line.Trim();
                            }
                            line = line.Remove(0, 1);
                            break;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Copies outputs and channel type codes out of the block: the timer at bytes 1 and 5, DO
        /// bytes from 39, AO int32 values from 199, AI type bytes from 327 and AO type bytes from
        /// 359, one per channel 1 to 32.
        /// </summary>
        public void ReadO()
        {
			int i;
			if (MCXStatus == null || !MCXStatus.isConnected())
				return;
			MCXStatus.LockRW();
            TimerSec=(MCXStatus.ReadUInt32(1)*1000)+MCXStatus.ReadUInt16(5);
			int offset = 327;
			for (i=1; i<AIType.Length; i++)
            {
                AIType[i] = MCXStatus.ReadInt8(offset++);
                // Wrapping the code in ';' makes the search exact: with the list ";0;4;5;8;11;", a
                // code of 1 searches for ";1;" and is flagged invalid, while 11 matches.
                if ((AllowedAIType[i] != null) && (AllowedAIType[i].IndexOf(";" + AIType[i] + ";") < 0))
     				AITypeInvalid[i] = true;
                else
 				    AITypeInvalid[i] = false;
           }
			offset = 359;
			for (i=1; i<AOType.Length; i++)
            {
                AOType[i] = MCXStatus.ReadInt8(offset++);
                if ((AllowedAOType[i] != null) && (AllowedAOType[i].IndexOf(";" + AOType[i] + ";") < 0))
     				AOTypeInvalid[i] = true;
                else
 				    AOTypeInvalid[i] = false;
            }
			offset = 39;
			for (i=1; i<DO.Length; i++)
				DO[i] = MCXStatus.ReadInt8(offset++);
			offset = 199;
			for (i=1; i<AO.Length; i++)
			{
				AO[i]=MCXStatus.ReadInt32(offset);
				offset+=4;
			}
			MCXStatus.UnLock();
		}

		/// <summary>
		/// Stores DI as bytes from offset 7 and AI as int32 values from offset 71, returning -1 if
		/// the block is not connected and 1 otherwise. The conversion uses the AIType values from
		/// the last ReadO, so ReadO must run first for the conversion to match the unit's current
		/// channel types.
		/// </summary>
		public int WriteI()
		{
			int i;
			if (MCXStatus == null || !MCXStatus.isConnected())
				return -1;
			MCXStatus.LockRW();
            TimerSec=(MCXStatus.ReadUInt32(1)*1000)+MCXStatus.ReadUInt16(5);
            int offset = 7;
			for (i=1; i<DI.Length; i++)
				MCXStatus.WriteInt8(offset++, DI[i]);
			offset = 71;
			for (i=1; i<AI.Length; i++)
			{
				int aux=AI[i];

				if (RealInputs==true)
				{
					// Type 6 is linear, 0.385 per unit plus 1000, so an input of 250 becomes 1096.
					if (AIType[i]==6)
					{
						aux=(int)Math.Round(aux*0.385 + 1000);
					} else
						if (AIType[i]==18)
					{
						// Type 18 takes its input in hundredths and applies the same line scaled
						// by 1000: 2500 gives (25*0.385+1000)*1000 = 1009625.
						aux=(int)Math.Round(((aux/100.0)*0.385 + 1000)*1000);
					} else
						if (AIType[i]==1)
					{
						// Type 1 takes its input in tenths of a degree Celsius and converts it to
						// kelvin; the inverse Steinhart-Hart equation with these coefficients then
						// gives the resistance, so 250 (25.0 degrees) yields about 10000.
						double T=aux/10.0+273.15;
                        double a = 8.69574E-4;
                        double b = 2.54451E-4;
                        double c = 1.80714E-7;
                        
                        double z;

                        double res1 = (a - (1.0 / T) ) / c;
                        z = Math.Sqrt(Math.Pow((b / (3 * c)), 3) + Math.Pow(res1,2) / 4.0);
                        aux = (int)Math.Round(Math.Exp(Math.Pow(z - res1 / 2.0, (1.0 / 3.0)) - Math.Pow(z + res1 / 2.0, (1.0 / 3.0))));
					}
				}
				MCXStatus.WriteInt32(offset, aux);
				offset+=4;
			}
			MCXStatus.UnLock();
			return 1;
		}

        /// <summary>
        /// Keeps only the low byte of each character, so only ASCII text comes through unchanged.
        /// </summary>
        public byte[] String2ByteArray(string s)
        {
            byte[] b = new byte[s.Length];
            for (int i=0;i<s.Length;i++)
            {
                b[i]=(byte)s[i];
            }
            return b;
        }


        /// <summary>
        /// Writes the current DI and AI values into the "IO " row of IOFile in place, keeping every
        /// other byte, and returns 1, or -1 on any exception. A file shorter than 1748 bytes first
        /// gets the header and an all-zero row written over its start, so a row with fields of the
        /// right width always exists.
        /// </summary>
        public int WriteI_ToFile()
        {
            string s;
            int i;
            int counter;
            try
            {
            using (FileStream f = new FileStream(IOFile, FileMode.OpenOrCreate))
            {
                if (f.Length<1748)
                {
                    s="\n";
                    byte[] data = String2ByteArray(s);
                    f.Write(data, 0, data.Length);
                    s="-- ------TIME- | --DI----------------------------------- | ------AI1-- ------AI2-- ------AI3-- ------AI4-- ------AI5-- ------AI6-- ------AI7-- ------AI8-- ------AI9-- ------AI10- ------AI11- ------AI12- ------AI13- ------AI14- ------AI15- ------AI16- ------AI17- ------AI18- ------AI19- ------AI20- ------AI21- ------AI22- ------AI23- ------AI24- ------AI25- ------AI26- ------AI27- ------AI28- ------AI29- ------AI30- ------AI31- ------AI32- | --DO----------------------------------- | ------AO1-- ------AO2-- ------AO3-- ------AO4-- ------AO5-- ------AO6-- ------AO7-- ------AO8-- ------AO9-- ------AO10- ------AO11- ------AO12- ------AO13- ------AO14- ------AO15- ------AO16- ------AO17- ------AO18- ------AO19- ------AO20- ------AO21- ------AO22- ------AO23- ------AO24- ------AO25- ------AO26- ------AO27- ------AO28- ------AO29- ------AO30- ------AO31- ------AO32- |\n";
                    data = String2ByteArray(s);
                    f.Write(data, 0, data.Length);
                    s="IO       00000 | 0000 0000 0000 0000 0000 0000 0000 0000 | +0000000000 +0000000000 +0000000000 +0000000000 +0000000000 +0000000000 +0000000000 +0000000000 +0000000000 +0000000000 +0000000000 +0000000000 +0000000000 +0000000000 +0000000000 +0000000000 +0000000000 +0000000000 +0000000000 +0000000000 +0000000000 +0000000000 +0000000000 +0000000000 +0000000000 +0000000000 +0000000000 +0000000000 +0000000000 +0000000000 +0000000000 +0000000000 | 0000 0000 0000 0000 0000 0000 0000 0000 | +0000000000 +0000000000 +0000000000 +0000000000 +0000000000 +0000000000 +0000000000 +0000000000 +0000000000 +0000000000 +0000000000 +0000000000 +0000000000 +0000000000 +0000000000 +0000000000 +0000000000 +0000000000 +0000000000 +0000000000 +0000000000 +0000000000 +0000000000 +0000000000 +0000000000 +0000000000 +0000000000 +0000000000 +0000000000 +0000000000 +0000000000 +0000000000 |\n";
                    data = String2ByteArray(s);
                    f.Write(data, 0, data.Length);
                    s="\n";
                    data = String2ByteArray(s);
                    f.Write(data, 0, data.Length);
                }
                byte[] buf = new byte[50];
                counter = 0;
                for (;;)
                {
                    // Slides a 4-byte window forward one byte at a time, looking for a newline
                    // followed by "IO "; the row must follow a newline, which the template
                    // provides.
                    f.Seek(counter++, SeekOrigin.Begin);
                    if (f.Read(buf, 0, 4) < 4)
                        break;  // Error
                    if ((buf[0] != '\n') || (buf[1] != 'I') || (buf[2] != 'O') || (buf[3] != ' '))
                        continue;// Not found
                    // ReadByte returns -1 at end of file, which the byte cast turns into 0xff, so
                    // every scan below stops at the end of the file.
                    while (buf[0] != 0xff)
                    {
                        buf[0] = (byte)f.ReadByte();
                        if (buf[0] == '|')
                            break;
                    }
                    // Digital Inputs
                    i = 1;
                    while (buf[0] != 0xff)
                    {
                        buf[0] = (byte)f.ReadByte();
                        if (buf[0] == '|')
                            break;
                        else
                            if (buf[0] == ' ')
                        {
                            continue;
                        }
                        else
                        {
                            // Steps back over the character just read and overwrites it, so the
                            // spaces between groups stay where they are.
                            f.Seek(-1, SeekOrigin.Current);
                            if (DI[i++] == 0)
                                f.WriteByte((byte)'0');
                            else
                                f.WriteByte((byte)'1');
                        }
                    }
                    // Analog Inputs
                    i = 1;
                    while (buf[0] != 0xff)
                    {
                        buf[0] = (byte)f.ReadByte();
                        // Skips the single space between values, so the value that follows is
                        // exactly 11 characters, matching the template.
                        if (buf[0] == ' ')
                            buf[0] = (byte)f.ReadByte();
                        if (buf[0] == '|')
                            break;
                        else
                        {
                            f.Seek(-1, SeekOrigin.Current);
                            // Fixed width with a sign: 42 becomes "+0000000042" and -7 becomes
                            // "-0000000007", so the row length never changes.
                            s = AI[i++].ToString("+0000000000;-0000000000");
                            for (int j=0; j<s.Length;j++)
                            {
                                f.WriteByte((byte)s[j]);
                            }
                        }
                    }
                    // Done
                    break;

                }
            }        
            }
            catch (Exception)
            {
                return -1;
            }
            return 1;
        }

		public void WriteCom(string s)
		{
			new TEmulationIO_OnFile().WriteCom(s);
		}

		/// <summary>
		/// Copies the display image, buzzer, three LEDs, keyboard LED word and brightness from the
		/// block. Pixel (row i, column j) is the byte at 811 + 256*i + j, and any nonzero byte
		/// counts as set.
		/// </summary>
		public void ReadDisplay()
		{
			int i, j;
			if (MCXStatus == null || !MCXStatus.isConnected())
				return;
			MCXStatus.LockRW();
			int offset = 811;
			for (i=0; i<DisplayH; i++)
				for (j=0; j<DisplayW; j++)
                    DisplayData[i, j] = !(MCXStatus.ReadUInt8(offset + (DisplayData.GetUpperBound(1) + 1) * i + j) == 0);
            if (MCXStatus.ReadUInt8(810) != 0)
			    Buzzer=true;
            else
                Buzzer=false;
            for (i=0; i<Led.Length; i++)
				Led[i]=MCXStatus.ReadInt8(807+i)!=0;
     		kbdLeds=MCXStatus.ReadInt32(33583);
            Brightness = MCXStatus.ReadInt8(33608);        
			MCXStatus.UnLock();
		}

		/// <summary>
		/// Records key k as held or released in a bit mask. Only when the mask changes does it
		/// publish the mask at 33579 and push it into a five-slot ring at 33588, whose write index
		/// is the byte at 33587. With index 4, the mask goes to 33604 and the index wraps to 0. The
		/// mask is updated before the connection check, so a change made while disconnected is not
		/// sent later.
		/// </summary>
		public void Pressed(byte k, bool pressed)
		{
			int oldkbdstatus=kbdStatus;
			if (pressed)
				kbdStatus |= (1 << k);
			else
                kbdStatus &= ~(1 << k);
			if (oldkbdstatus!=kbdStatus)
			{
				int offset;
				if (MCXStatus == null || !MCXStatus.isConnected())
					return;
				MCXStatus.LockRW();
				offset = 33579;
				int endp = MCXStatus.ReadInt8(offset+8);
				MCXStatus.WriteInt32(offset+9+(4*endp), kbdStatus);
				if (++endp >= 5)
					endp=0;
				MCXStatus.WriteInt8(offset+8, endp);
				MCXStatus.WriteInt32(offset, kbdStatus);
				MCXStatus.UnLock();
			}
		}

        /// <summary>
        /// An empty device name selects all 32 channels with the default type lists. Otherwise the
        /// counts and lists come from the device's INI section, with the same defaults. Each list
        /// is wrapped in ';' for ReadO's search, and channels above the count get null, so ReadO
        /// never flags them.
        /// </summary>
        public void ReadDeviceConfig(TIniFile devices, string device)
        {
            if (device != "")
            {
                this.numDI = devices.GetINIInt(device, "numDI", DI.Length - 1);
                this.numDO = devices.GetINIInt(device, "numDO", DO.Length - 1);
                this.numAI = devices.GetINIInt(device, "numAI", AI.Length - 1);
                this.numAO = devices.GetINIInt(device, "numAO", AO.Length - 1);
                for (int i = 1; i < AllowedAIType.Length;i++ )
                {
                    if (i > this.numAI)
                        AllowedAIType[i] = null;
                    else
                        AllowedAIType[i] = ";" + devices.GetINIString(device, "AI" + i + "Type", "0;1;2;3;6;7;8;9;10;12;13;14;15;16;17;18;19") + ";";
                    if (i > this.numAO)
                        AllowedAOType[i] = null;
                    else
                        AllowedAOType[i] = ";" + devices.GetINIString(device, "AO" + i + "Type", "0;4;5;8;11") + ";";
                }
            }
            else
            {
                this.numDI = DI.Length - 1;
                this.numDO = DO.Length - 1;
                this.numAI = AI.Length - 1;
                this.numAO = AO.Length - 1;
                for (int i = 1; i < AllowedAIType.Length; i++)
                {
                    if (i > this.numAI)
                        AllowedAIType[i] = null;
                    else
                        AllowedAIType[i] = ";0;1;2;3;6;7;8;9;10;12;13;14;15;16;17;18;19;";
                    if (i > this.numAO)
                        AllowedAOType[i] = null;
                    else
                        AllowedAOType[i] = ";0;4;5;8;11;";
                }
            }
        }


    }
}

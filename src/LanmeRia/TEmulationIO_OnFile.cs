/*
 * Exchanges emulated I/O with another process through text files. ReadI reads digital and analog
 * inputs from the first "IO " record of the io file at IOFile, and ReadO reads the timer and the
 * digital and analog outputs from that same record. WriteI overwrites the input fields of that
 * record in place. Pressed appends key changes to a keyboard file, WriteCom appends raw text to
 * comEmulator.dat, and ReadDisplay turns a display file into a pixel grid and a buzzer flag. The
 * keyboard, display and trace paths are built by text replacement on IOFile, so IOFile must be set
 * before any of these methods are used.
 */
using System;
using System.IO;
using ValraNo;

namespace LanmeRia
{
    public class TEmulationIO_OnFile
    {

        /// <summary>
        /// Session number that Connect puts into the io and dsp file names it registers, so change
        /// it before calling Connect.
        /// </summary>
        public int SessionID = 1;

        /// <summary>
        /// Digital inputs. ReadI and WriteI index from 1, so entry 0 is never used and at most 49
        /// values fit before an IndexOutOfRangeException ends the parse.
        /// </summary>
        public int[] DI = new int[50];

        /// <summary>
        /// Digital outputs, filled by ReadO from index 1 in the same way as DI.
        /// </summary>
        public int[] DO = new int[50];

        /// <summary>
        /// Analog inputs in the same 1-based layout; WriteI writes each one as a signed
        /// six-character field.
        /// </summary>
        public int[] AI = new int[50];

        /// <summary>
        /// Analog outputs, filled by ReadO from index 1.
        /// </summary>
        public int[] AO = new int[50];

        public int LastComSize;

        /// <summary>
        /// Change watcher that Connect gives the comEmulator.dat name.
        /// </summary>
        private TCheckUpdateFile CheckUpdateCOMFile = new TCheckUpdateFile();

        /// <summary>
        /// Path of the io file. The kbd and dsp paths replace "ioEmulator_" in it and the trace
        /// path replaces "Emulator_"; without that text the path stays unchanged, and those methods
        /// act on the io file itself.
        /// </summary>
        public string IOFile;

        /// <summary>
        /// Change watcher for the io file; ReadO parses the file again only when its
        /// HaveBeenChanged returns true.
        /// </summary>
        private TCheckUpdateFile CheckUpdateIOFile = new TCheckUpdateFile();

        // Specific of MCX emulator

        public long TimerSec = 0;

        public int DisplayW = 128;

        public int DisplayH = 64;

        public bool Changed = false;

        public bool Buzzer = false;

        /// <summary>
        /// Pixel grid indexed [row, column], 64 rows by 128 columns, matching the DisplayH and
        /// DisplayW defaults.
        /// </summary>
        public bool[,] DisplayData = new bool[64, 128];

        /// <summary>
        /// Bit mask of pressed keys, bit k for key code k; Pressed compares it before and after an
        /// update to decide whether to log.
        /// </summary>
        private long kbdStatus = 0;

        /// <summary>
        /// Change watcher that gates ReadDisplay.
        /// </summary>
        private TCheckUpdateFile CheckUpdateDisplayFile = new TCheckUpdateFile();

        /// <summary>
        /// Runs Disconnect when the object is collected, so the keyboard file is removed.
        /// </summary>
        ~TEmulationIO_OnFile()
        {
            Disconnect();
        }

        /// <summary>
        /// Registers the three watched file names, then reads the inputs once. It returns true
        /// whatever happens, because ReadI swallows its own errors.
        /// </summary>
        public bool Connect(String cSessionName, bool bForceConnection)
        {
            CheckUpdateCOMFile.SetFileName("comEmulator.dat");
            CheckUpdateIOFile.SetFileName("ioEmulator_" + SessionID + ".dat");
            CheckUpdateDisplayFile.SetFileName("dspEmulator_" + SessionID + ".dat");

            // Mirar de leer.
            // Seguramente aún no ha empezado esta sesión

            ReadI();

            // Default state

            return true;
        }

        public void Disconnect()
        {
            // Without an io path there is no keyboard path to derive.
            if (IOFile == null)
                return;
            // E.g. "ioEmulator_1.dat" becomes "kbdEmulator_1.dat"; FileInfo.Delete does nothing if
            // that file does not exist.
            System.IO.FileInfo fileBorrar = new System.IO.FileInfo(IOFile.Replace("ioEmulator_", "kbdEmulator_"));
            fileBorrar.Delete();
        }

        /// <summary>
        /// Copies the first "IO " line of the io file to the trace file with its prefix changed to
        /// "TR ", appending it with CRLF. E.g. "ioEmulator_1.dat" maps to "ioTrace_1.dat". Only one
        /// line is copied per call, and any error is ignored.
        /// </summary>
        public void SaveTrace()
        {
            try
            {
                System.IO.StreamReader sr = new System.IO.StreamReader(IOFile);
                using (sr)
                {
                    string s;
                    while ((s = sr.ReadLine()) != null)
                    {
                        if (s.StartsWith("IO "))
                        {
                            s = s.Remove(0, 3);
                            s = "TR " + s + "\r\n";

                            System.IO.StreamWriter myFile = new System.IO.StreamWriter(IOFile.Replace("Emulator_", "Trace_"), true);
                            using (myFile)
                            {
                                myFile.Write(s);
                                break;
                            }
                        }
                    }
                }
            }
            catch (System.Exception)
            {
            }

        }

        /// <summary>
        /// Parses the first "IO " record, whose fields are separated by '|': timestamp, digital
        /// inputs, then analog inputs. E.g. "IO 00000000012 |1 0 1|+00010 -00005 |" gives DI[1]=1,
        /// DI[2]=0, DI[3]=1, AI[1]=10 and AI[2]=-5. On any error the values parsed so far are kept.
        /// </summary>
        public void ReadI()
        {
            try
            {
                int i;

                System.IO.StreamReader sr = new System.IO.StreamReader(IOFile);
                using (sr)
                {
                    string s;
                    while ((s = sr.ReadLine()) != null)
                    {
                        if (s.StartsWith("IO "))
                        {
                            // The timestamp is dropped by removing characters up to the first '|'.
                            // If a line has no '|', Substring on the emptied string throws and the
                            // parse stops.
                            s = s.Remove(0, 3);

                            // Saltar la fecha
                            for (;
                                (!s.StartsWith("|"));
                                s = s.Remove(0, 1))
                            {
                            }

                            // Saltar |
                            s = s.Remove(0, 1);

                            // Leer Digital In
                            i = 1;
                            // Only '0' and '1' fill DI. Spaces and other characters are skipped
                            // without moving the index.
                            for (;
                                (!s.StartsWith("|"));
                                s = s.Remove(0, 1))
                                if (s.Substring(0, 1) == "0")
                                    DI[i++] = 0;
                                else if (s.Substring(0, 1) == "1")
                                    DI[i++] = 1;

                            // Saltar |
                            s = s.Remove(0, 1);

                            // Leer Analog In
                            i = 1;
                            // Each pass trims the text, takes the text up to the next space as one
                            // number and removes it. E.g. "+00010 -00005 |" yields 10, then -5,
                            // and then stops when only "|" is left.
                            for (;
                                (!s.StartsWith("|"));
                                s = s.Trim())
                            {
                                s = s.Trim();
                                // Each value must be followed by a space. If it is not, IndexOf
                                // returns -1 and Substring throws.
                                int indiceSeparador = s.IndexOf(" ");
                                AI[i++] = int.Parse(s.Substring(0, indiceSeparador));
                                s = s.Remove(0, indiceSeparador);
                            }

                            // Saltar |
                            s = s.Remove(0, 1);
                            // Only the first IO record in the file is parsed.
                            break;
                        }
                    }
                }
            }
            catch (System.Exception)
            {
            }

        }

        /// <summary>
        /// Parses the same record as ReadI, but only after the io file has changed. It skips the
        /// timestamp, the DI field and the AI field, then reads the DO and AO fields with the same
        /// rules as the input fields.
        /// </summary>
        public void ReadO()
        {
            if (this.CheckUpdateIOFile.HaveBeenChanged())
            {
                try
                {
                    int i;

                    System.IO.StreamReader sr = new System.IO.StreamReader(IOFile);
                    using (sr)
                    {
                        string s;
                        while ((s = sr.ReadLine()) != null)
                        {
                            if (s.StartsWith("IO "))
                            {
                                // The 11 characters after the prefix are the timestamp, e.g.
                                // "00000000125" gives TimerSec 125. The value must fit in an int,
                                // or the parse aborts.
                                s = s.Remove(0, 3);
                                // Obtener la fecha
                                this.TimerSec = int.Parse(s.Substring(0, 11));

                                // Saltar la fecha
                                for (;
                                    (!s.StartsWith("|"));
                                    s = s.Remove(0, 1))
                                {
                                }

                                // Saltar |
                                s = s.Remove(0, 1);

                                // Saltar Digital In
                                for (;
                                    (!s.StartsWith("|"));
                                    s = s.Remove(0, 1))
                                {
                                }

                                // Saltar |
                                s = s.Remove(0, 1);

                                // Saltar Analog In
                                for (;
                                    (!s.StartsWith("|"));
                                    s = s.Remove(0, 1))
                                {
                                }

                                // Saltar |
                                s = s.Remove(0, 1);

                                // Leer Digital Out
                                i = 1;
                                // As for DI, only '0' and '1' characters advance the index.
                                for (;
                                    (!s.StartsWith("|"));
                                    s = s.Remove(0, 1))
                                    if (s.Substring(0, 1) == "0")
                                        this.DO[i++] = 0;
                                    else if (s.Substring(0, 1) == "1")
                                        this.DO[i++] = 1;

                                // Saltar |
                                s = s.Remove(0, 1);

                                // Leer Analog Out
                                i = 1;
                                // Each value must end with a space, as in ReadI.
                                for (;
                                    (!s.StartsWith("|"));
                                    s = s.Trim())
                                {
                                    s = s.Trim();
                                    int indiceSeparador = s.IndexOf(" ");
                                    this.AO[i++] = int.Parse(s.Substring(0, indiceSeparador));
                                    s = s.Remove(0, indiceSeparador);
                                }

                                // Saltar |
                                s = s.Remove(0, 1);
                                break;
                            }
                        }
                    }

                }
                catch (System.Exception)
                {
                }
            }
        }

        /// <summary>
        /// Rewrites the DI and AI fields of the first IO record in place, without changing the line
        /// length. It returns -1 on any exception and 1 otherwise, including when no record is
        /// found.
        /// </summary>
        public int WriteI()
        {
            try
            {
                int i, offset;

                // OpenOrCreate does not truncate, so the bytes around the fields are kept.
                System.IO.FileStream fs = new System.IO.FileStream(IOFile, System.IO.FileMode.OpenOrCreate);
                using (fs)
                {
                    Byte[] line = new Byte[50];
                    offset = 0;
                    while (true)
                    {
                        // Moves forward one byte per pass and tests the four bytes there for "\nIO
                        // ". The record must therefore follow a newline, and a record on the
                        // file's first line is not matched.
                        fs.Seek(offset++, SeekOrigin.Begin);
                        // If fewer than four bytes are read, the end was reached without a match,
                        // so control falls through to the break.
                        if (fs.Read(line, 0, 4) >= 4)
                        {
                            if (line[0] != '\n' || line[1] != 'I' || line[2] != 'O' || line[3] != ' ')
                                continue;

                            // Desplazarse el tpo
                            while (line[0] != 0xff)
                            {
                                // ReadByte returns -1 at end of file, which casts to 0xff and ends
                                // each of these loops.
                                line[0] = (Byte)fs.ReadByte();
                                if (line[0] == '|') break;
                            }

                            // Digital In
                            i = 1;
                            while (line[0] != 0xff)
                            {
                                line[0] = (Byte)fs.ReadByte();
                                if (line[0] == '|') break;
                                // Spaces stay where they are; every other character is overwritten
                                // with the DI value as '1' or '0'.
                                if (line[0] != ' ')
                                {
                                    // Steps back over the byte just read so that the write
                                    // replaces it.
                                    fs.Seek(-1, SeekOrigin.Current);
                                    if (DI[i++] != 0)
                                        fs.WriteByte((Byte)'1');
                                    else
                                        fs.WriteByte((Byte)'0');
                                }
                            }

                            // Analog In
                            i = 1;
                            while (line[0] != 0xff)
                            {
                                line[0] = (Byte)fs.ReadByte();
                                // One separating space is skipped before each value.
                                if (line[0] == ' ')
                                    line[0] = (Byte)fs.ReadByte();
                                if (line[0] == '|') break;
                                fs.Seek(-1, SeekOrigin.Current);
                                // E.g. 42 becomes "+00042" and -7 becomes "-00007". These six
                                // characters exactly cover a field of the same width for values
                                // from -99999 to 99999.
                                String cValue = AI[i++].ToString("+00000;-00000");
                                for (int j = 0; j < cValue.Length; j++)
                                {
                                    fs.WriteByte((Byte)cValue[j]);
                                }
                            }
                        }

                        // Reached after a match has been rewritten or when the end is hit, so at
                        // most one record is changed.
                        break;
                    }
                    fs.Close();
                }
            }
            catch (System.Exception)
            {
                return -1;
            }
            return 1;
        }
        
        /// <summary>
        /// Appends s to comEmulator.dat in the working directory, writing one byte per char with
        /// only the low 8 bits of each char kept.
        /// </summary>
        public void WriteCom(String s)
        {
            try
            {
                System.IO.FileStream fs = new System.IO.FileStream("comEmulator.dat", System.IO.FileMode.OpenOrCreate);
                using (fs)
                {
                    fs.Seek(0, System.IO.SeekOrigin.End);
                    for (int i = 0; i < s.Length; i++)
                    {
                        fs.WriteByte((Byte)s[i]);
                    }
                    fs.Close();
                }
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Reloads the buzzer flag and pixel rows from the dsp file, but only when its watcher
        /// reports a change; any error leaves the earlier state in place.
        /// </summary>
        public void ReadDisplay()
        {
            if (this.CheckUpdateDisplayFile.HaveBeenChanged())
            {
                try
                {
                    // E.g. "ioEmulator_1.dat" is read as "dspEmulator_1.dat".
                    string[] lines = System.IO.File.ReadAllLines(IOFile.Replace("ioEmulator_", "dspEmulator_"));

                    int i = 0;
                    String line;
                    int j = 0, numberRow = 0;

                    line = lines[i++];
                    // Any character other than '0' at index 4 of the first line turns the buzzer
                    // on. An empty file, or a first line shorter than five characters, throws and
                    // aborts the reload.
                    if (line[4] != '0') Buzzer = true; else Buzzer = false;

                    while (i < lines.Length)
                    {
                        line = lines[i++];
                        // A cell is true only where the line has '*'. Columns past a short line
                        // are cleared, and characters after column 128 are ignored.
                        for (j = 0; j < 128; j++)
                        {
                            this.DisplayData[numberRow, j] = j < line.Length && line[j] == '*';
                        }
                        // A 65th line overflows DisplayData and the exception ends the loop. Rows
                        // the file does not reach keep their earlier values.
                        numberRow++;
                    }
                }
                catch (System.Exception)
                {
                }
            }
        }

        /// <summary>
        /// Sets or clears bit k of the key mask. The shift count on a long uses only its low six
        /// bits, so k = 64 acts as bit 0.
        /// </summary>
        public void Pressed(Byte k, bool pressed)
        {
            long kStatus = kbdStatus;
            if (pressed)
                kbdStatus |= (1L << k);
            else
                kbdStatus &= ~(1L << k);
            // Logs only on a real change, so pressing or releasing a key that is already in that
            // state writes nothing.
            if (kStatus != kbdStatus)
            {
                try
                {
                    System.IO.FileStream fs = new System.IO.FileStream(IOFile.Replace("ioEmulator_", "kbdEmulator_"), System.IO.FileMode.Append);
                    using (fs)
                    {
                        // The custom format ends with a literal space, e.g. TimerSec 125 gives
                        // "00000000125 ". With key 3 newly pressed, the full line is "00000000125
                        // KBD: +0000000008" followed by CRLF.
                        String cDate = TimerSec.ToString("00000000000 ");
                        for (int i = 0; i < cDate.Length; i++)
                        {
                            fs.WriteByte((Byte)cDate[i]);
                        }
                        cDate = "KBD: ";
                        for (int i = 0; i < cDate.Length; i++)
                        {
                            fs.WriteByte((Byte)cDate[i]);
                        }
                        cDate = kbdStatus.ToString("+0000000000;-0000000000");
                        for (int i = 0; i < cDate.Length; i++)
                        {
                            fs.WriteByte((Byte)cDate[i]);
                        }
                        cDate = "\r\n";
                        for (int i = 0; i < cDate.Length; i++)
                        {
                            fs.WriteByte((Byte)cDate[i]);
                        }
                        fs.Close();
                    }
                }
                catch (System.Exception)
                {
                }
            }
        }
    }
}

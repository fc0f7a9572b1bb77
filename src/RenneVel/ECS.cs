/*
 * ECS_SaveResult gathers a test log in memory through write-only properties, then its WriteLogfile
 * methods rewrite a local log file with a fresh header. They copy that file to upload and backup
 * folders read from a path .cfg file in the current directory, and on a passing run they poll a
 * return folder for a reply containing "OK". CreateShopFloorFile writes the three-line layout
 * those .cfg files must have. The path fields filled by the last write call persist in the object,
 * and UpdateReturnLogfile polls with them. EquCheck holds no state: each method opens and disposes
 * its own NI-DAQmx task, VISA lookup, process or serial port.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;
using NationalInstruments.DAQmx;
using NationalInstruments.VisaNS;
using System.IO.Ports;
using System.Threading;

namespace RenneVel
{
    public class ECS_SaveResult
    {
        /// <summary>
        /// These five values make up the header that every write method puts at the top of the log
        /// file; the constructor sets them to empty strings.
        /// </summary>
        public string PersonalID;
        public string LineID;
        public string FixtureID;
        public string PN;
        public string SN;
        /// <summary>
        /// Local log file that every write method reads, rewrites and copies; the constructor
        /// leaves it empty, so callers set it before writing.
        /// </summary>
        public string FilePath;
        public string ServerFilePath;
        public ERRCODE Error_Code;

        /// <summary>
        /// These three are parsed from the .cfg file on each write call, in order Up, Return,
        /// Backup; until a write call gets that far they stay empty strings.
        /// </summary>
        private string Up_Path;
        private string Return_Path;
        private string Backup_Path;
        /// <summary>
        /// Accumulated test text: setters only append to it, Clean_Content empties it, and the
        /// write methods put it after the header and any earlier text.
        /// </summary>
        private string tmpstr;

        /// <summary>
        /// Appends the value as given, with no line break, so callers supply their own newlines.
        /// </summary>
        public string Content { set { tmpstr += value; } }

        private string _item;
        public string Item {
            get { return _item; }
            // Writes a separator line and "[Test Item] : name" without a trailing newline; the
            // line is ended by whatever comes next, e.g. the leading newline of StartTime.
            set
            {
                tmpstr += "-------------------------------------------------------------" + Environment.NewLine + "[Test Item] : " + value;
                _item = value;
            }
        }

        /// <summary>
        /// Each setter starts on a new line, so it closes an open Item line; EndTime also adds a
        /// blank line to set one item apart from the next.
        /// </summary>
        public DateTime StartTime { set { tmpstr += Environment.NewLine + "Start : " + value.ToString("yyyy-MM-dd HH:mm:ss") + Environment.NewLine; } }
        public DateTime EndTime { set { tmpstr += Environment.NewLine + "End : " + value.ToString("yyyy-MM-dd HH:mm:ss") + Environment.NewLine + Environment.NewLine; } }

        /// <summary>
        /// Six lines: the five fields plus the time the header is read, which is when the log is
        /// written, not the StartTime value. The last line has no newline; WriteLine adds it.
        /// </summary>
        private string fileheader
        {
            get
            {
                return "Personal ID:" + PersonalID + Environment.NewLine
                + "Line:" + LineID + Environment.NewLine
                + "Fixture ID:" + FixtureID + Environment.NewLine
                + "PN:" + PN + Environment.NewLine
                + "SN:" + SN + Environment.NewLine
                + "Time:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            }
        }

        /// <summary>
        /// Order matters here: setting Item appends a separator, which the tmpstr reset then wipes,
        /// and StartTime runs after the reset, so every new log begins with a "Start :" line
        /// stamped at construction.
        /// </summary>
        public ECS_SaveResult()
        {
            PersonalID = String.Empty;
            LineID = String.Empty;
            FixtureID = String.Empty;
            PN = String.Empty;
            SN = String.Empty;
            Error_Code = ERRCODE.NOERR;
            Item = String.Empty;
            tmpstr = String.Empty;
            StartTime = DateTime.Now;
            FilePath = String.Empty;
            Up_Path = "";
            Return_Path = "";
            Backup_Path = "";
        }

        /// <summary>
        /// Writes three key=value lines. PCBATest uses the "Up Path=", "Return Path=" and "Backup
        /// Path=" keys that PCBA_WriteLogfile looks for; any other type uses the "ReadPath=",
        /// "ReturnPath=" and "LogPath=" keys that FG_WriteLogfile parses. Any exception gives
        /// false.
        /// </summary>
        public bool CreateShopFloorFile(string filepath_and_name,TestType _type)
        {
            try
            {
                if (File.Exists(filepath_and_name))
                {
                    File.Delete(filepath_and_name);
                }

                // The old file was deleted just above, so opening in append mode starts an empty
                // file; the last line is written without a newline.
                StreamWriter fws = new StreamWriter(filepath_and_name, true);

                if (_type == TestType.PCBATest)
                {
                    fws.WriteLine("Up Path=\\\\172.16.0.1\\SFISDATA$\\F1TEST\\");
                    fws.WriteLine("Return Path=\\\\172.16.0.1\\SFISDATA$\\F1TEST\\mtechk\\");
                    fws.Write("Backup Path=\\\\172.16.0.1\\sfisdata$\\F1TEST\\Backups\\");
                }
                else
                {
                    fws.WriteLine("ReadPath=\\\\172.16.0.1\\SFISDATA$\\F1TEST\\");
                    fws.WriteLine("ReturnPath=\\\\172.16.0.1\\SFISDATA$\\F1TEST\\mtechk\\");
                    fws.Write("LogPath=\\\\172.16.0.1\\sfisdata$\\F1TEST\\Backups\\");                    
                }
                fws.Flush();
                fws.Close();

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The parameters shadow the fields of the same names, so the fields are left as they were.
        /// The four lines match the first four lines of the log header.
        /// </summary>
        public bool CreateConfigINI(string filepath_and_name,string PersonalID,string LineID,string FixtureID, string PN)
        {
            try
            {
                if (File.Exists(filepath_and_name))
                {
                    File.Delete(filepath_and_name);
                }
                StreamWriter conffw = new StreamWriter(filepath_and_name, true);
                conffw.WriteLine("Personal ID:" + PersonalID);
                conffw.WriteLine("Line:" + LineID);
                conffw.WriteLine("Fixture ID:" + FixtureID);
                conffw.Write("PN:" + PN);
                conffw.Flush();
                conffw.Close();

                return true;
            }
            catch
            {
                return false;
            }        
        }

        /// <summary>
        /// Empties only the test text; header fields and parsed paths stay. Unlike the constructor,
        /// no "Start :" line is added.
        /// </summary>
        public void Clean_Content()
        {
            tmpstr = "";
        }

        /// <summary>
        /// Rewrites the log with a new header and copies it to the shop-floor folders. Returns true
        /// when a NOERR run gets a reply containing "OK", or when an error run's backup copy
        /// succeeds. Returns false for a missing cfg file or key, a reply without "OK", a timeout
        /// or any exception. rev receives the reply text or "timeout".
        /// </summary>
        public bool PCBA_WriteLogfile(string FN,ref string rev, ERRCODE checkshopfloorreturn)
        {
            int pos = 0;
            // Polling window, in seconds, for the reply file.
            long wait_time=5;
            string oldstr = "";
            string cfgpath;
            string buffer;
           
            

            StreamWriter writestream;
            StreamReader readstream;

            try
            {
                // This method writes eight lines ahead of the test text: six header lines, the
                // ERROR CODE line and a blank line. Skipping eight keeps only the earlier test
                // text in oldstr, so it survives under a fresh header.
                if (File.Exists(FilePath))
                {
                    readstream = new StreamReader(FilePath);
                    for (int i = 0; i < 8; i++)
                    {
                        oldstr = readstream.ReadLine();
                    }
                    oldstr = readstream.ReadToEnd();
                    readstream.Close();
                    // Truncates the file, so at this point it holds only the new header and ERROR
                    // CODE line.
                    writestream = new StreamWriter(FilePath, false);
                }
                else
                {
                    writestream = new StreamWriter(FilePath, true);
                }

                writestream.WriteLine(fileheader);
                // On NOERR the line reads just "ERROR CODE:". No newline follows; the later append
                // ends this line.
                if (checkshopfloorreturn == ERRCODE.NOERR) 
                {
                    writestream.Write("ERROR CODE:");
                }
                else
                {
                    writestream.Write("ERROR CODE:" + checkshopfloorreturn.ToString());
                }
                writestream.Flush();
                writestream.Close();
                 
                // The cfg file is looked up in the process's current directory, not next to
                // FilePath. Its first three lines must hold the keys in this order.
                cfgpath = Environment.CurrentDirectory + "\\pcba_path.cfg";

                if (!File.Exists(cfgpath))
                {
                    // Returning here leaves the log holding only the header and ERROR CODE line;
                    // oldstr and tmpstr are not written back.
                    return false;
                }
                else using (readstream = new StreamReader(cfgpath))
                {
                    buffer = readstream.ReadLine();
                    pos = buffer.IndexOf("Up Path=");

                    if (pos < 0)
                    {
                        return false;
                    }
                    else
                    {
                        // 8 is the length of "Up Path="; the key is expected at the start of the
                        // line, as CreateShopFloorFile writes it.
                        Up_Path = buffer.Substring(pos + 8, buffer.Length - 8);
                    }

                    buffer = readstream.ReadLine();
                    pos = buffer.IndexOf("Return Path=");
                    if (pos < 0)
                    {
                        return false;
                    }
                    else
                    {
                        // 12 is the length of "Return Path=", and also of "Backup Path=" below.
                        Return_Path = buffer.Substring(pos + 12, buffer.Length - 12);
                    }

                    buffer = readstream.ReadLine();
                    pos = buffer.IndexOf("Backup Path=");

                    if (pos < 0)
                    {
                        return false;
                    }
                    else
                    {
                        Backup_Path = buffer.Substring(pos + 12, buffer.Length - 12);
                    }
                    readstream.Close();
                }
                

                

                // Only a NOERR run is uploaded, and the file at this point has only the header and
                // ERROR CODE line; the test text is appended afterwards, so the upload copy does
                // not contain it.
                if (checkshopfloorreturn == ERRCODE.NOERR)
                {
                    File.Copy(FilePath, Up_Path + FN, true);
                }
                

                // WriteLine(Environment.NewLine) emits two line breaks: one ends the ERROR CODE
                // line and one leaves the blank eighth line that the next call skips.
                writestream = new StreamWriter(FilePath, true);
                writestream.WriteLine(Environment.NewLine);
                if (oldstr != "")
                {
                    writestream.Write(oldstr);
                }
                writestream.WriteLine(tmpstr);
                writestream.Flush();
                writestream.Close();

                // The backup copy holds the full log and is made for passing and failing runs
                // alike, overwriting any earlier file of that name.
                File.Copy(FilePath, Backup_Path + FN, true);
                if (checkshopfloorreturn == ERRCODE.NOERR)
                {
                    // FN needs at least three characters, or Substring throws and the catch block
                    // runs.
                    FN = FN.Substring(0, FN.Length - 3);
                    FN = FN + "DAT";

                    string returnFile = Return_Path + FN;
                    //================================Check UpdateLogfile
                    DateTime sDT1 = DateTime.Now;
                    // Checks every 10 ms. The first reply file found decides the result: a
                    // case-sensitive "OK" anywhere in it means pass; anything else returns false
                    // with rev holding the reply.
                    do
                    {
                        if (File.Exists(returnFile))
                        {
                            readstream = new StreamReader(returnFile);
                            rev = readstream.ReadToEnd();

                            readstream.Close();

                            if (rev.IndexOf("OK") > -1)
                            {
                                return true;
                            }
                            else
                            {
                                return false;
                            }
                            
                        }
                        System.Threading.Thread.Sleep(10);
                    } while ((DateTime.Now - sDT1).Seconds <= wait_time);

                    if((DateTime.Now - sDT1).Seconds > wait_time)                
                    {
                        // No reply appeared within the window; callers can tell this case apart
                        // from a rejection by rev.
                        rev = "timeout";
                        return false;
                    }
                }
                else
                {
                    return true;
                }
                
            }
            catch
            {
                // Rebuilds the file from scratch with the same layout as the normal path:
                // WriteLine of "ERROR CODE:" plus a newline gives the ERROR CODE line and the
                // blank line, so the next call's eight-line skip still lines up. An exception
                // thrown inside this block reaches the caller.
                writestream = new StreamWriter(FilePath, false);
                writestream.WriteLine(fileheader);
                if (checkshopfloorreturn == ERRCODE.NOERR)
                {
                    writestream.WriteLine("ERROR CODE:" + Environment.NewLine);
                }
                else
                {
                    writestream.WriteLine("ERROR CODE:" + checkshopfloorreturn.ToString() + Environment.NewLine);
                }
                if (oldstr != "")
                {                
                    writestream.Write(oldstr);
                }

                writestream.WriteLine(tmpstr);
                writestream.Flush();
                writestream.Close();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Polls again for the reply to an earlier upload, using Return_Path as the last write call
        /// left it. If no write call has parsed a cfg file, Return_Path is empty and the name
        /// resolves against the current directory.
        /// </summary>
        public bool UpdateReturnLogfile(string FN, ref string rev)
        {
            // One second here, against five in the write methods.
            long wait_time = 1;

            StreamReader readstream;

            // Replaces the last three characters with DAT, as the PCBA write methods do, so FN
            // "SN123.TXT" polls for "SN123.DAT".
            FN = FN.Substring(0, FN.Length - 3);
            FN = FN + "DAT";
            string returnFile = Return_Path + FN;


            DateTime sDT1 = DateTime.Now;
            do
            {
                if (File.Exists(returnFile))
                {
                    readstream = new StreamReader(returnFile);
                    rev = readstream.ReadToEnd();

                    readstream.Close();

                    if (rev.IndexOf("OK") > -1)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }

                }
                System.Threading.Thread.Sleep(10);
            } while ((DateTime.Now - sDT1).Seconds <= wait_time);

            

            if((DateTime.Now - sDT1).Seconds > wait_time)
            {
                rev = "timeout";
                return false;
            }
            

            return false;
        }

        /// <summary>
        /// Same flow as the overload without a dictionary, but each dictionary entry becomes a line
        /// between the header and the ERROR CODE line. The skip count uses this call's dic.Count,
        /// so it matches only when the previous run wrote the same number of entries: with 3
        /// entries, 11 lines are skipped.
        /// </summary>
        public bool PCBA_WriteLogfile(string FN, ref string rev, ERRCODE checkshopfloorreturn,Dictionary<string, string> dic)
        {
            int pos = 0;
            long wait_time = 5;
            string oldstr = "";
            string cfgpath;
            string buffer;

            StreamWriter writestream;
            StreamReader readstream;

            try
            {
                if (File.Exists(FilePath))
                {
                    readstream = new StreamReader(FilePath);
                    // Skips the eight fixed header lines and the dictionary lines an earlier run
                    // with the same dictionary wrote among them.
                    for (int i = 0; i < 8 + dic.Count; i++)
                    {
                        oldstr = readstream.ReadLine();
                    }
                    oldstr = readstream.ReadToEnd();
                    readstream.Close();
                    writestream = new StreamWriter(FilePath, false);
                }
                else
                {
                    writestream = new StreamWriter(FilePath, true);
                }

                writestream.WriteLine(fileheader);

                // Each entry is written as "key:value", e.g. key FW with value 1.2 gives "FW:1.2",
                // in the dictionary's enumeration order.
                foreach (KeyValuePair<string, string> de in dic)
                {
                    writestream.Write(de.Key + ":" + de.Value + Environment.NewLine);
                }

                if (checkshopfloorreturn == ERRCODE.NOERR)
                {
                    writestream.Write("ERROR CODE:");
                }
                else
                {
                    writestream.Write("ERROR CODE:" + checkshopfloorreturn.ToString());
                }
                writestream.Flush();
                writestream.Close();

                // Reads the same pcba_path.cfg keys in the same order as the other PCBA overload.
                cfgpath = Environment.CurrentDirectory + "\\pcba_path.cfg";

                if (!File.Exists(cfgpath))
                {
                    return false;
                }
                else using (readstream = new StreamReader(cfgpath))
                {
                    buffer = readstream.ReadLine();
                    pos = buffer.IndexOf("Up Path=");

                    if (pos < 0)
                    {
                        return false;
                    }
                    else
                    {
                        Up_Path = buffer.Substring(pos + 8, buffer.Length - 8);
                    }

                    buffer = readstream.ReadLine();
                    pos = buffer.IndexOf("Return Path=");
                    if (pos < 0)
                    {
                        return false;
                    }
                    else
                    {
                        Return_Path = buffer.Substring(pos + 12, buffer.Length - 12);
                    }

                    buffer = readstream.ReadLine();
                    pos = buffer.IndexOf("Backup Path=");

                    if (pos < 0)
                    {
                        return false;
                    }
                    else
                    {
                        Backup_Path = buffer.Substring(pos + 12, buffer.Length - 12);
                    }
                    readstream.Close();
                }




                // As in the other overload, the upload copy holds only the header, the dictionary
                // lines and the ERROR CODE line.
                if (checkshopfloorreturn == ERRCODE.NOERR)
                {
                    File.Copy(FilePath, Up_Path + FN, true);
                }


                writestream = new StreamWriter(FilePath, true);
                writestream.WriteLine(Environment.NewLine);
                if (oldstr != "")
                {
                    writestream.Write(oldstr);
                }
                writestream.WriteLine(tmpstr);
                writestream.Flush();
                writestream.Close();

                // The backup copy holds the full log, including the earlier text and tmpstr.
                File.Copy(FilePath, Backup_Path + FN, true);
                if (checkshopfloorreturn == ERRCODE.NOERR)
                {
                    // The reply file name swaps the last three characters of FN for DAT.
                    FN = FN.Substring(0, FN.Length - 3);
                    FN = FN + "DAT";

                    string returnFile = Return_Path + FN;
                    //================================Check UpdateLogfile
                    DateTime sDT1 = DateTime.Now;
                    do
                    {
                        if (File.Exists(returnFile))
                        {
                            readstream = new StreamReader(returnFile);
                            rev = readstream.ReadToEnd();

                            readstream.Close();

                            if (rev.IndexOf("OK") > -1)
                            {
                                return true;
                            }
                            else
                            {
                                return false;
                            }

                        }
                        System.Threading.Thread.Sleep(10);
                    } while ((DateTime.Now - sDT1).Seconds <= wait_time);

                    if ((DateTime.Now - sDT1).Seconds > wait_time)
                    {
                        rev = "timeout";
                        return false;
                    }
                }
                else
                {
                    return true;
                }

            }
            catch
            {
                // The dictionary lines are written here too, so a file rebuilt after an exception
                // still matches the 8 + dic.Count skip of the next call.
                writestream = new StreamWriter(FilePath, false);
                writestream.WriteLine(fileheader);
                foreach (KeyValuePair<string, string> de in dic)
                {
                    writestream.Write(de.Key + ":" + de.Value + Environment.NewLine);
                }


                
                if (checkshopfloorreturn == ERRCODE.NOERR)
                {
                    writestream.WriteLine("ERROR CODE:" + Environment.NewLine);
                }
                else
                {
                    writestream.WriteLine("ERROR CODE:" + checkshopfloorreturn.ToString() + Environment.NewLine);
                }
                
                if (oldstr != "")
                {
                    writestream.Write(oldstr);
                }

                writestream.WriteLine(tmpstr);
                writestream.Flush();
                writestream.Close();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same flow as PCBA_WriteLogfile, but the paths come from fg_path.cfg, using the ReadPath,
        /// ReturnPath and LogPath keys, and the reply is looked for under a TXT extension instead
        /// of DAT.
        /// </summary>
        public bool FG_WriteLogfile(string FN, ref string rev, ERRCODE checkshopfloorreturn)
        {
            int pos = 0;
            long wait_time = 5;
            string oldstr = "";
            string cfgpath;
            string buffer;



            StreamWriter writestream;
            StreamReader readstream;

            try
            {
                if (File.Exists(FilePath))
                {
                    readstream = new StreamReader(FilePath);
                    // Skips the same eight lines this method writes before the test text: six
                    // header lines, the ERROR CODE line and the blank line.
                    for (int i = 0; i < 8; i++)
                    {
                        oldstr = readstream.ReadLine();
                    }
                    oldstr = readstream.ReadToEnd();
                    readstream.Close();
                    writestream = new StreamWriter(FilePath, false);
                }
                else
                {
                    writestream = new StreamWriter(FilePath, true);
                }

                writestream.WriteLine(fileheader);
                
                if (checkshopfloorreturn == ERRCODE.NOERR)
                {
                    writestream.Write("ERROR CODE:");
                }
                else
                {
                    writestream.Write("ERROR CODE:" + checkshopfloorreturn.ToString());
                }
                writestream.Flush();
                writestream.Close();

                // The file must use the key layout that CreateShopFloorFile writes for types other
                // than PCBATest.
                cfgpath = Environment.CurrentDirectory + "\\fg_path.cfg";

                if (!File.Exists(cfgpath))
                {
                    return false;
                }
                else using (readstream = new StreamReader(cfgpath))
                {

                    buffer = readstream.ReadLine();
                    pos = buffer.IndexOf("ReadPath=");

                    if (pos < 0)
                    {
                        return false;
                    }
                    else
                    {
                        // 9 is the length of "ReadPath="; the path read here serves as the upload
                        // folder.
                        Up_Path = buffer.Substring(pos + 9, buffer.Length - 9);
                    }

                    buffer = readstream.ReadLine();
                    pos = buffer.IndexOf("ReturnPath=");

                    if (pos < 0)
                    {
                        return false;
                    }
                    else
                    {
                        // 11 is the length of "ReturnPath=".
                        Return_Path = buffer.Substring(pos + 11, buffer.Length - 11);
                    }

                    buffer = readstream.ReadLine();
                    pos = buffer.IndexOf("LogPath=");

                    if (pos < 0)
                    {
                        return false;
                    }
                    else
                    {
                        // 8 is the length of "LogPath="; this folder receives the full-log copy.
                        Backup_Path = buffer.Substring(pos + 8, buffer.Length - 8);
                    }
                    readstream.Close();
                }




                

                if (checkshopfloorreturn == ERRCODE.NOERR)
                {
                    // As in the PCBA methods, this copy is taken before the test text is appended.
                    File.Copy(FilePath, Up_Path + FN, true);
                }


                writestream = new StreamWriter(FilePath, true);
                writestream.WriteLine(Environment.NewLine);
                if (oldstr != "")
                {
                    writestream.Write(oldstr);
                }
                writestream.WriteLine(tmpstr);
                writestream.Flush();
                writestream.Close();

                File.Copy(FilePath, Backup_Path + FN, true);
                if (checkshopfloorreturn == ERRCODE.NOERR)
                {
                    // With FN "SN1.TXT" the reply looked for is Return_Path + "SN1.TXT", the same
                    // name as the uploaded file.
                    FN = FN.Substring(0, FN.Length - 3);
                    FN = FN + "TXT";

                    string returnFile = Return_Path + FN;
                    //================================Check UpdateLogfile
                    DateTime sDT1 = DateTime.Now;
                    // Checks every 10 ms; any "OK" in the first reply found means pass.
                    do
                    {
                        if (File.Exists(returnFile))
                        {
                            readstream = new StreamReader(returnFile);
                            rev = readstream.ReadToEnd();
                            readstream.Close();

                            if (rev.IndexOf("OK") > -1)
                            {
                                return true;
                            }
                            else
                            {
                                return false;
                            }
                        }
                        System.Threading.Thread.Sleep(10);
                    } while ((DateTime.Now - sDT1).Seconds <= wait_time);

                    if ((DateTime.Now - sDT1).Seconds > wait_time)
                    {
                        rev = "timeout";
                        return false;
                    }
                }
                else
                {
                    return true;
                }
            }
            catch
            {
                // Rebuilds the file so its first eight lines match what the next call skips.
                writestream = new StreamWriter(FilePath, false);
                writestream.WriteLine(fileheader);
                if (checkshopfloorreturn == ERRCODE.NOERR)
                {
                    writestream.WriteLine("ERROR CODE:" + Environment.NewLine);
                }
                else
                {
                    writestream.WriteLine("ERROR CODE:" + checkshopfloorreturn.ToString() + Environment.NewLine);
                }
                if (oldstr != "")
                {
                    writestream.Write(oldstr);
                }
                writestream.WriteLine(tmpstr);
                writestream.Flush();
                writestream.Close();
                return false;
            }

            return true;
        }

        /// <summary>
        /// FG variant with extra "key:value" lines between header and ERROR CODE; like the PCBA
        /// dictionary overload, the skip count depends on the entry count matching the previous
        /// run's.
        /// </summary>
        public bool FG_WriteLogfile(string FN, ref string rev, ERRCODE checkshopfloorreturn,Dictionary<string,string> dic)
        {
            int pos = 0;
            long wait_time = 5;
            string oldstr = "";
            string cfgpath;
            string buffer;



            StreamWriter writestream;
            StreamReader readstream;

            try
            {
                if (File.Exists(FilePath))
                {
                    readstream = new StreamReader(FilePath);
                    // With 2 entries, 10 lines are skipped: six header lines, two entries, the
                    // ERROR CODE line and the blank line.
                    for (int i = 0; i < 8 + dic.Count; i++)
                    {
                        oldstr = readstream.ReadLine();
                    }
                    oldstr = readstream.ReadToEnd();
                    readstream.Close();
                    writestream = new StreamWriter(FilePath, false);
                }
                else
                {
                    writestream = new StreamWriter(FilePath, true);
                }

                writestream.WriteLine(fileheader);
                foreach (KeyValuePair<string, string> de in dic)
                {
                    writestream.Write(de.Key + ":" + de.Value + Environment.NewLine);
                }

                if (checkshopfloorreturn == ERRCODE.NOERR)
                {
                    writestream.Write("ERROR CODE:");
                }
                else
                {
                    writestream.Write("ERROR CODE:" + checkshopfloorreturn.ToString());
                }
                writestream.Flush();
                writestream.Close();
                // Uses the fg_path.cfg keys, in the same order as the other FG overload.
                cfgpath = Environment.CurrentDirectory + "\\fg_path.cfg";

                if (!File.Exists(cfgpath))
                {
                    return false;
                }
                else using (readstream = new StreamReader(cfgpath))
                {

                    buffer = readstream.ReadLine();
                    pos = buffer.IndexOf("ReadPath=");

                    if (pos < 0)
                    {
                        return false;
                    }
                    else
                    {
                        Up_Path = buffer.Substring(pos + 9, buffer.Length - 9);
                    }

                    buffer = readstream.ReadLine();
                    pos = buffer.IndexOf("ReturnPath=");

                    if (pos < 0)
                    {
                        return false;
                    }
                    else
                    {
                        Return_Path = buffer.Substring(pos + 11, buffer.Length - 11);
                    }

                    buffer = readstream.ReadLine();
                    pos = buffer.IndexOf("LogPath=");

                    if (pos < 0)
                    {
                        return false;
                    }
                    else
                    {
                        Backup_Path = buffer.Substring(pos + 8, buffer.Length - 8);
                    }
                    readstream.Close();
                }

                // Only NOERR runs are uploaded, and this copy holds the header, dictionary lines
                // and ERROR CODE line only.
                if (checkshopfloorreturn == ERRCODE.NOERR)
                {
                    File.Copy(FilePath, Up_Path + FN, true);
                }

                writestream = new StreamWriter(FilePath, true);
                writestream.WriteLine(Environment.NewLine);
                if (oldstr != "")
                {
                    writestream.Write(oldstr);
                }
                writestream.WriteLine(tmpstr);
                writestream.Flush();
                writestream.Close();

                // The full log is always copied to the LogPath folder.
                File.Copy(FilePath, Backup_Path + FN, true);
                if (checkshopfloorreturn == ERRCODE.NOERR)
                {
                    // The reply name keeps FN with a TXT extension.
                    FN = FN.Substring(0, FN.Length - 3);
                    FN = FN + "TXT";

                    string returnFile = Return_Path + FN;
                    //================================Check UpdateLogfile
                    DateTime sDT1 = DateTime.Now;
                    do
                    {
                        if (File.Exists(returnFile))
                        {
                            readstream = new StreamReader(returnFile);
                            rev = readstream.ReadToEnd();
                            readstream.Close();

                            if (rev.IndexOf("OK") > -1)
                            {
                                return true;
                            }
                            else
                            {
                                return false;
                            }
                        }
                        System.Threading.Thread.Sleep(10);
                    } while ((DateTime.Now - sDT1).Seconds <= wait_time);

                    if ((DateTime.Now - sDT1).Seconds > wait_time)
                    {
                        rev = "timeout";
                        return false;
                    }
                }
                else
                {
                    return true;
                }
            }
            catch
            {
                // The dictionary lines are written again here, keeping the skip count of the next
                // call in line.
                writestream = new StreamWriter(FilePath, false);
                writestream.WriteLine(fileheader);
                foreach (KeyValuePair<string, string> de in dic)
                {
                    writestream.Write(de.Key + ":" + de.Value + Environment.NewLine);
                }
                if (checkshopfloorreturn == ERRCODE.NOERR)
                {
                    writestream.WriteLine("ERROR CODE:" + Environment.NewLine);
                }
                else
                {
                    writestream.WriteLine("ERROR CODE:" + checkshopfloorreturn.ToString() + Environment.NewLine);
                }
                if (oldstr != "")
                {
                    writestream.Write(oldstr);
                }
                writestream.WriteLine(tmpstr);
                writestream.Flush();
                writestream.Close();
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Each method is independent and opens and releases its own hardware session, so calls may
    /// come in any order.
    /// </summary>
    public class EquCheck
    {
        public EquCheck()
        {       
        }

        /// <summary>
        /// True when the local DAQmx system lists at least one external analog-input physical
        /// channel.
        /// </summary>
        public bool CheckDAQ()
        {
            string[] physicalChannels = DaqSystem.Local.GetPhysicalChannels(PhysicalChannelTypes.AI, PhysicalChannelAccess.External);

            if (physicalChannels.Length == 0)
            {
                return false;
            }
            else
            {
                return true;
            }
             
        }

        /// <summary>
        /// Lists all VISA resources, since any filter other than USB or GPIB maps to "?*", and
        /// looks for an exact, case-sensitive match to devtype. USBtype is set only on a match,
        /// from whether the name contains "USB". A failed lookup yields one empty string, so the
        /// result is false and USBtype is left unchanged.
        /// </summary>
        public bool CheckGPIB(string devtype , ref bool USBtype)
        {
            string[] data = FindResources("?*");

            foreach (string info in data)
            {
                if (info != "" )
                {
                    if (info == devtype)
                    {
                        if (info.IndexOf("USB") > -1)
                        {
                            USBtype = true;
                        }
                        else
                        {
                            USBtype = false;
                        }
                        return true;
                    }
                }
            }

            return false;
        }

        public string[] FindResources()
        {
            return _FindResources("?*");
        }

        public string[] FindResources(string filter)
        {
            return _FindResources(filter);
        }

        /// <summary>
        /// The filter is upper-cased and then reduced to one of three patterns: "usb" becomes
        /// "USB?*", "gpib" becomes "GPIB?*INSTR", and anything else, including a full VISA
        /// expression, becomes "?*". If the lookup throws, the one-element array holding an empty
        /// string is returned.
        /// </summary>
        private string[] _FindResources(string filter)
        {
            string[] reps = new string[] { string.Empty };
            filter = filter.ToUpper();


            if (filter == "USB")
            {
                filter = "USB?*";
            }
            else if (filter == "GPIB")
            {
                filter = "GPIB?*INSTR";
            }
            else
            {
                filter = "?*";
            }

            try
            {
                reps = ResourceManager.GetLocalManager().FindResources(filter);
            }
            catch (VisaException)
            {
            }
            catch (Exception)
            {
            }

            return reps;
        }

        /// <summary>
        /// Reads one single-ended sample from each channel in its own task. There are 8 slots, so
        /// only the first 8 AI channels are read. A read error is thrown to the caller.
        /// </summary>
        public double[] DAQ_GetVoltage(int min_V, int max_V)
        {
            double[] SE_AI = new double[8];

            Task task = null;
            string[] physicalChannels = DaqSystem.Local.GetPhysicalChannels(PhysicalChannelTypes.AI, PhysicalChannelAccess.External);

            try
            {
                // Each channel gets its own task in referenced single-ended (Rse) mode over
                // min_V..max_V volts. It is verified, then read once, and data[0] is kept because
                // the task has one channel. Slots for channels that do not exist stay 0.0.
                for (int i = 0; i < physicalChannels.Length && i < SE_AI.Length; i++)
                {                   
                    using (task = new Task())
                    {                        
                        task.AIChannels.CreateVoltageChannel(physicalChannels[i], "",
                                                           AITerminalConfiguration.Rse, min_V, max_V,
                                                           AIVoltageUnits.Volts);

                        AnalogMultiChannelReader aIReader = new AnalogMultiChannelReader(task.Stream);
                        task.Control(TaskAction.Verify);

                        double[] data = aIReader.ReadSingleSample();

                        SE_AI[i] = data[0];
                    }
                }

            }
            catch
            {
                if (task != null)
                    task.Dispose();
                throw;
            }

            return SE_AI;
        }

        /// <summary>
        /// Reads in differential mode, one task per channel, over the first half of the AI channel
        /// names. With 8 AI channels, channels 0–3 fill DIFF_AI[0..3]. Slots the loop does not
        /// reach stay 0.0, and read errors are rethrown.
        /// </summary>
        public double[] DAQ_GetDiffVoltage(int min_V, int max_V)
        {
            double[] DIFF_AI = new double[4];

            Task task = null;
            string[] physicalChannels = DaqSystem.Local.GetPhysicalChannels(PhysicalChannelTypes.AI, PhysicalChannelAccess.External);

            try
            {
                for (int i = 0; i < physicalChannels.Length/2; i++)
                {                   
                    using (task = new Task())
                    {                       
                        task.AIChannels.CreateVoltageChannel(physicalChannels[i], "",
                                                           AITerminalConfiguration.Differential, min_V, max_V,
                                                           AIVoltageUnits.Volts);

                        AnalogMultiChannelReader aIReader = new AnalogMultiChannelReader(task.Stream);
                        task.Control(TaskAction.Verify);

                        double[] data = aIReader.ReadSingleSample();

                        DIFF_AI[i] = data[0];
                    }
                }
            }
            catch
            {
                if (task != null)
                    task.Dispose();
                throw;
            }

            return DIFF_AI;
        }

        /// <summary>
        /// Reads one byte from DI port portNumber. Any error, including a port index out of range,
        /// is thrown to the caller.
        /// </summary>
        public byte DAQ_GetDigitalPortValue(int portNumber)
        {
            // portNumber indexes the external DI port list; the channel is named "port" plus the
            // index, and grouping all lines into one channel makes the read return the whole port
            // as one byte.
            string[] physicalChannels = DaqSystem.Local.GetPhysicalChannels(PhysicalChannelTypes.DIPort, PhysicalChannelAccess.External);
            using (Task digitalInTask = new Task())
            {
                digitalInTask.DIChannels.CreateChannel(physicalChannels[portNumber], "port" + portNumber.ToString(),
                ChannelLineGrouping.OneChannelForAllLines);
                DigitalSingleChannelReader reader = new DigitalSingleChannelReader(digitalInTask.Stream);
                return reader.ReadSingleSamplePortByte();
            }
        }

        /// <summary>
        /// daq_p indexes the external DO port list, while port is only the name given to the
        /// channel. Writes one sample with auto-start. Errors are shown in a message box, not
        /// thrown, so the caller cannot see a failure, and the task is disposed either way.
        /// </summary>
        public void DAQ_SetDigitalPortValue(int daq_p, string port, byte value)//For DO
        {
            Task digitalWriteTask = new Task();
            string[] digitalPorts = DaqSystem.Local.GetPhysicalChannels(PhysicalChannelTypes.DOPort, PhysicalChannelAccess.External);

            try
            {
                digitalWriteTask.DOChannels.CreateChannel(digitalPorts[daq_p], port,
                                                          ChannelLineGrouping.OneChannelForAllLines);
                DigitalSingleChannelWriter writer = new DigitalSingleChannelWriter(digitalWriteTask.Stream);
                writer.WriteSingleSamplePort(true, value);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
            finally 
            {
                digitalWriteTask.Dispose();
            }                               
        }

        /// <summary>
        /// Writes voltage on AO channel con_AO; the channel range is fixed at 0.0 to 5.0 V, so
        /// values outside it fail, and the error is thrown to the caller.
        /// </summary>
        public void DAQ_SetAOVoltage(int con_AO,double voltage)
        {
            Task analogWriteTask =null;
            string[] physicalChannels = DaqSystem.Local.GetPhysicalChannels(PhysicalChannelTypes.AO, PhysicalChannelAccess.External);

            try 
            {
                using (analogWriteTask = new Task())
                {
                    double[] data = new double[1];
                    // The channel range here is separate from the voltage passed in.
                    analogWriteTask.AOChannels.CreateVoltageChannel(physicalChannels[con_AO], "aoChannel", 0.0, 5.0,
                                                                   AOVoltageUnits.Volts);
                    AnalogMultiChannelWriter writer = new AnalogMultiChannelWriter(analogWriteTask.Stream);


                    data[0] = voltage;
                    // Auto-start is true, so the single value is written at once without a
                    // separate Start call.
                    writer.WriteSingleSample(true, data);
                }
            }
            catch 
            {
                if (analogWriteTask != null)
                    analogWriteTask.Dispose();
                throw;
            }
            finally
            {
                analogWriteTask.Dispose();
            }
        }

        /// <summary>
        /// Creates Log\name under the current directory for each name; CreateDirectory also creates
        /// a missing Log folder. The array is read, not reassigned.
        /// </summary>
        public void CreateLogDirection(ref string[] direction_name)
        {
            foreach (string buf in direction_name)
            {
                if (!Directory.Exists(Environment.CurrentDirectory + "\\Log\\" + buf))
                {
                    Directory.CreateDirectory(Environment.CurrentDirectory + "\\Log\\" + buf);
                }            
            }
        }

        /// <summary>
        /// Keeps at most i*2 LAM2Serve processes, e.g. i = 1 kills until two or fewer remain; the
        /// no-argument form kills all of them.
        /// </summary>
        public bool Close_AVServer(int i)
        {
            return _Close_AVServer(i * 2);
        }

        public bool Close_AVServer()
        {
            return _Close_AVServer(0);
        }

        /// <summary>
        /// Re-lists processes on every pass and kills the first one listed, then waits one second
        /// for it to exit before counting again. Any exception, such as a kill being refused,
        /// returns false.
        /// </summary>
        private bool _Close_AVServer(int i)
        {
            try
            {
                
                Process[] processes;
                do
                {
                    processes = Process.GetProcessesByName("LAM2Serve");
                    if (processes.Length > i)
                    {
                        processes[0].Kill();
                        Thread.Sleep(1000);
                    }
                } while (processes.Length > i);


            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Kills every LAM2Serve, starts a new one minimized, then pumps UI events until LAM2
        /// reports Connected. Returns false if it has not connected within 30 s.
        /// </summary>
        public bool Launch_avserver()
        {

            // A new server is started only after every running LAM2Serve instance has been killed.
            if (!Close_AVServer())
            {
                return false;
            }

            ProcessStartInfo info = new ProcessStartInfo("LAM2Serve.exe");
            info.WindowStyle = ProcessWindowStyle.Minimized;
            Process.Start(info);

            // Connected is polled every 500 ms. DoEvents keeps the window responsive while this
            // thread waits, and one more 500 ms pause follows the connect before returning.
            LAM2Common.LAM2 lam2 = new LAM2Common.LAM2();
            DateTime start = DateTime.Now;
            do
            {
                if ((DateTime.Now - start).TotalSeconds > 30)
                    return false;
                Application.DoEvents();
                Thread.Sleep(500);
            } while (!lam2.Connected);
            Application.DoEvents();
            Thread.Sleep(500);
            return true;
        }

        /// <summary>
        /// Tests whether the named port can be opened with these settings by opening and closing it
        /// at once. An empty name returns false without touching the port. Open throws when the
        /// port is missing or in use, which gives false.
        /// </summary>
        public bool CheckUART(string _comportname, int _baudRate, Parity _Parity, int _dataBits, StopBits _StopBits)
        {
            if ("" == _comportname)
            {
                return false;
            }

            SerialPort _testUART = null;
            try
            {
                _testUART = new System.IO.Ports.SerialPort(_comportname, _baudRate, _Parity, _dataBits, _StopBits);
                if (_testUART.IsOpen)
                {
                    return false;
                }

                _testUART.Open();
                _testUART.Close();
                return true;
            }
            catch
            {
                if (_testUART != null)
                {
                    _testUART.Dispose();
                }
                return false;
            }
        }
    }
}

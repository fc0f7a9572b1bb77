/*
 * Drives a GPIB instrument through NI-VISA message-based sessions. The constructor picks the
 * resource whose name contains the given address, and each method then opens its own session on
 * that resource, sends text commands, reads the replies and disposes the session. Linked tells
 * callers whether a match was found; if none was, the resource string stays empty and every Open
 * call receives that empty name. Numeric replies are parsed with the invariant culture.
 */
using System;
using RenneVel;
using NationalInstruments.VisaNS;
using System.Threading;

namespace PellaVik.RenneVel
{
    public class MT8852 : EquCheck
    {
        public bool Linked;
        private string GPIB_Mt8852_String;

        /// <summary>
        /// Looking for "::" + addr + "::" means address 5 matches "GPIB::5::INSTR" (found at index
        /// 4) but not "GPIB::15::INSTR". The first match wins, and the &gt; 0 test rejects a hit at
        /// index 0.
        /// </summary>
        public MT8852(byte addr)
        {
            var list = FindResources("GPIB");
            Linked = false;
            GPIB_Mt8852_String = string.Empty;
            foreach (var str in list)
            {
                //GPIB::5::INSTR
                if (str.IndexOf("::" + addr.ToString() + "::") > 0)
                {
                    Linked = true;
                    GPIB_Mt8852_String = str;
                    break;
                }
            }
        }

        public string FirmwareVersion()
        {
            string _mt8852_Version = string.Empty;

            int Comma_Index = 0;
            using (MessageBasedSession mbSession = (MessageBasedSession)ResourceManager.GetLocalManager().Open(GPIB_Mt8852_String))
            {
                _mt8852_Version = mbSession.Query("*IDN?");
            }
            _mt8852_Version = _mt8852_Version.Replace("\n", "");
            Comma_Index = _mt8852_Version.LastIndexOf(",");
            // This keeps the text after the last comma minus its final character. For
            // "X,Y,Z,4.10\r" the last comma is at index 5, so Substring(6, 11 - 5 - 2) yields
            // "4.10". With no comma, the index is -1 and the slice starts at 0.
            _mt8852_Version = _mt8852_Version.Substring(Comma_Index + 1, _mt8852_Version.Length - Comma_Index - 2);

            return _mt8852_Version;
        }

        public double BT_power(double freq)
        {
            string val = string.Empty;
            using (MessageBasedSession mbSession = (MessageBasedSession)ResourceManager.GetLocalManager().Open(GPIB_Mt8852_String))
            {
                // The frequency is written with an e6 suffix, so 2402 is sent as 2402e6, and the
                // invariant culture keeps the decimal point. A 3 ms pause comes before the result
                // query.
                mbSession.Write("CWMEAS FREQ," + freq.ToString(System.Globalization.CultureInfo.InvariantCulture) + "e6,3e-3");
                System.Threading.Thread.Sleep(3);
                val = mbSession.Query("CWRESULT POWER");
            }
            // The instrument answers with a decimal point whatever the current culture.
            return Convert.ToDouble(val, System.Globalization.CultureInfo.InvariantCulture);
        }

        public double RF_offset(double freq)
        {
            string val = string.Empty;
            using (MessageBasedSession mbSession = (MessageBasedSession)ResourceManager.GetLocalManager().Open(GPIB_Mt8852_String))
            {
                mbSession.Write("CWMEAS FREQ," + freq.ToString(System.Globalization.CultureInfo.InvariantCulture) + "e6,3e-3");
                System.Threading.Thread.Sleep(3);
                val = mbSession.Query("CWRESULT FREQOFF"); 
            }
            // The reading is divided by 1,000,000, so a reply of 25000 becomes 0.025.
            return Convert.ToDouble(val, System.Globalization.CultureInfo.InvariantCulture) / 1000000;
        }

        /// <summary>
        /// Selects and configures script 3, sets the limits and runs it, then waits a fixed 30
        /// seconds before querying. The raw reply strings go into resultList[0] through [5], so the
        /// array must already have at least six slots. The method returns true whatever the replies
        /// contain.
        /// </summary>
        public bool BLE_test(ref string[] resultList)
        {
            using (MessageBasedSession mySession = (MessageBasedSession)ResourceManager.GetLocalManager().Open(GPIB_Mt8852_String))
            {
                mySession.Write("OPMD SCRIPT");
                mySession.Write("SCPTSEL 3");
                mySession.Write("SYSCFG EUTSRCE,BLE2WIRE");
              
                mySession.Write("LEOPCFG 3,AVGMXLIM,2");
                mySession.Write("LEOPCFG 3,AVGMNLIM,-2");
                mySession.Write("LESSCFG 3,TXPWR,-80.0");
                mySession.Write("Run");
                System.Threading.Thread.Sleep(30000);

                resultList[0] = mySession.Query("ORESULT TEST,0,LEOP");
                resultList[1] = mySession.Query("ORESULT TEST,0,LEICD");
                resultList[2] = mySession.Query("ORESULT TEST,0,LEMI");
                resultList[3] = mySession.Query("ORESULT TEST,0,LESS");
                resultList[4] = mySession.Query("ORESULT TEST,0,LEPRI");
                resultList[5] = mySession.Query("ORESULT TEST,0,LEMP");
            }
            return true;
        }
    }
}

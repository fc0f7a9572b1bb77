// Stand-in for the NI VISA .NET library (NationalInstruments.VisaNS) and the instruments behind it.
// The resources present are those in STUB_VISA_RESOURCES (separated by ';', default
// "GPIB0::27::INSTR"). FindResources matches a VISA pattern against them ('?' any one character,
// '*' any run of the one before, case ignored) and, like VISA, fails when none matches. Opening a
// resource not present fails with VisaException. Every session answers as an MT8852 Bluetooth
// tester for the commands the library sends; replies end in CR LF:
//   *IDN?                      "ANRITSU,MT8852B,0,<STUB_MT8852_FIRMWARE>" (default "4.10.001")
//   CWMEAS ... then CWRESULT POWER / FREQOFF   STUB_MT8852_POWER dBm (default "-3.5") /
//                              STUB_MT8852_FREQOFF Hz (default "15000")
//   the script commands, RUN, then ORESULT TEST,0,<test>   STUB_MT8852_<test> (default "PASS")
// A query with nothing to answer fails with VisaException, as a read timeout does.
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace NationalInstruments.VisaNS
{
    public class VisaException : Exception
    {
        public VisaException(string message) : base(message)
        {
        }
    }

    public class ResourceManager
    {
        public static ResourceManager GetLocalManager()
        {
            return new ResourceManager();
        }

        private static string[] Present()
        {
            return (Environment.GetEnvironmentVariable("STUB_VISA_RESOURCES") ?? "GPIB0::27::INSTR")
                .Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
        }

        public string[] FindResources(string expression)
        {
            StringBuilder pattern = new StringBuilder("^");
            foreach (char c in expression)
            {
                pattern.Append(c == '?' ? "." : c == '*' ? "*" : Regex.Escape(c.ToString()));
            }
            Regex regex = new Regex(pattern.Append("$").ToString(), RegexOptions.IgnoreCase);
            string[] found = Present().Where(r => regex.IsMatch(r)).ToArray();
            if (found.Length == 0)
            {
                throw new VisaException("Insufficient location information or the device or resource is not present in the system.");
            }
            return found;
        }

        public Session Open(string resourceName)
        {
            if (!Present().Contains(resourceName, StringComparer.OrdinalIgnoreCase))
            {
                throw new VisaException("Insufficient location information or the device or resource is not present in the system.");
            }
            return new MessageBasedSession();
        }
    }

    public class Session : IDisposable
    {
        public void Dispose()
        {
        }
    }

    public class MessageBasedSession : Session
    {
        private bool measured;
        private bool scriptRun;

        public void Write(string data)
        {
            string command = data.Trim().ToUpperInvariant();
            if (command.StartsWith("CWMEAS"))
            {
                measured = true;
            }
            else if (command == "RUN")
            {
                scriptRun = true;
            }
        }

        public string Query(string data)
        {
            string command = data.Trim().ToUpperInvariant();
            string reply = null;
            if (command == "*IDN?")
            {
                reply = "ANRITSU,MT8852B,0," + Stub("STUB_MT8852_FIRMWARE", "4.10.001");
            }
            else if (measured && command == "CWRESULT POWER")
            {
                reply = Stub("STUB_MT8852_POWER", "-3.5");
            }
            else if (measured && command == "CWRESULT FREQOFF")
            {
                reply = Stub("STUB_MT8852_FREQOFF", "15000");
            }
            else if (scriptRun && command.StartsWith("ORESULT TEST,0,"))
            {
                reply = Stub("STUB_MT8852_" + command.Substring("ORESULT TEST,0,".Length), "PASS");
            }
            if (reply == null)
            {
                throw new VisaException("Timeout expired before operation completed.");
            }
            return reply + "\r\n";
        }

        private static string Stub(string name, string fallback)
        {
            return Environment.GetEnvironmentVariable(name) ?? fallback;
        }
    }
}

/*
 * Exercises the station's local test log and the shop-floor exchange inside a temporary directory.
 * Config writes the default pcba_path.cfg or fg_path.cfg through CreateShopFloorFile, then
 * rewrites its three values to point at local up, return and backup folders. NewResult builds an
 * ECS_SaveResult with fixed operator, line, fixture and part data. For passing results, Server
 * runs in the background as the other side: it waits for the uploaded file in up, then places a
 * reply in return, which the write methods hand back in rev. The tests check what reaches the
 * upload, local log and backup, plus failures, timeouts and missing or short configs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace RenneVel.Tests
{
    // The station's own test log, and results reported to the shop floor through a
    // pcba_path.cfg / fg_path.cfg that point at local folders; a background task plays the server.
    public class ShopFloorTests : InTempDirectory
    {
        private static readonly string NL = Environment.NewLine;
        /// <summary>
        /// A station entry passed to the write methods; the tests expect it in the header as
        /// "Station:ST1" directly above the error code.
        /// </summary>
        private readonly Dictionary<string, string> dic = new Dictionary<string, string> { { "Station", "ST1" } };

        [Fact]
        public void TestLogGetsPassOrFailAndLogFoldersAreMade()
        {
            string[] names = { "PCBA", "FG" };
            // One Log subfolder is created per name under the current directory, which here is the
            // temporary directory.
            new EquCheck().CreateLogDirection(ref names);
            Assert.True(Directory.Exists(Path.Combine(Dir, "Log", "PCBA")) && Directory.Exists(Path.Combine(Dir, "Log", "FG")));

            SaveResult result = new SaveResult { Item = "AI0", Content = "AI0=1.23V", FilePath = Path.Combine(Dir, "Log", "PCBA", "SN1.txt") };
            Assert.True(result.WriteLogfile());
            result.Item = "Pair";
            result.Content = "";
            // With NOERR the entry ends in PASS; with any other code it ends in FAIL, with the
            // code's name on the line before.
            result.Error_Code = ERRCODE.ERR_Pair;
            Assert.True(result.WriteLogfile());

            // Entries are separated by a blank line, so splitting on two newlines gives one piece
            // per WriteLogfile call.
            string[] entries = File.ReadAllText(result.FilePath).Split(new[] { NL + NL }, StringSplitOptions.None);
            Assert.Equal(2, entries.Length);
            Assert.StartsWith("[Test Item] : AI0" + NL + "Start:\t", entries[0]);
            Assert.Contains("AI0=1.23V" + NL + "NOERR" + NL + "PASS", entries[0]);
            Assert.DoesNotContain("FAIL", entries[0]);
            Assert.Contains("ERR_Pair" + NL + "FAIL" + NL + "End:\t", entries[1]);
            Assert.DoesNotContain("PASS", entries[1]);

            result.FilePath = Path.Combine(Dir, "none", "SN1.txt");
            // The folder "none" does not exist, so the write fails and WriteLogfile returns false
            // rather than throwing.
            Assert.False(result.WriteLogfile());
        }

        [Fact]
        public async Task PassIsUploadedBackedUpAndAnswered()
        {
            string ini = Path.Combine(Dir, "config.ini");
            // The existing "old" content is replaced, not appended to, as the exact-equality check
            // below shows.
            File.WriteAllText(ini, "old");
            Assert.True(new ECS_SaveResult().CreateConfigINI(ini, "OP7", "L2", "FX1", "PN-9"));
            Assert.Equal("Personal ID:OP7" + NL + "Line:L2" + NL + "Fixture ID:FX1" + NL + "PN:PN-9", File.ReadAllText(ini));

            Config("pcba_path.cfg", TestType.PCBATest);
            ECS_SaveResult ecs = NewResult("SN1");
            string rev = "";
            // Started before the write, so the reply can arrive while PCBA_WriteLogfile waits. The
            // reply is SN1.DAT, the upload name with DAT in place of its last three characters.
            Task server = Server("SN1.TXT", "SN1.DAT", "OK");
            Assert.True(ecs.PCBA_WriteLogfile("SN1.TXT", ref rev, ERRCODE.NOERR));
            await server;
            Assert.Equal("OK", rev);
            // The upload holds the header alone; the local log and the backup hold the test too.
            string up = File.ReadAllText(In("up", "SN1.TXT"));
            Assert.StartsWith("Personal ID:OP7" + NL + "Line:L2", up);
            Assert.Contains("SN:SN1" + NL + "Time:", up);
            Assert.EndsWith(NL + "ERROR CODE:", up);
            Assert.DoesNotContain("AI0=1.23V", up);
            // The test starts with the start time taken when the result object was made.
            Assert.Contains("ERROR CODE:" + NL + NL + NL + "Start : ", File.ReadAllText(ecs.FilePath));
            Assert.Equal(File.ReadAllText(ecs.FilePath), File.ReadAllText(In("backup", "SN1.TXT")));

            // A second run on the same log keeps the earlier test under one fresh header.
            File.Delete(In("up", "SN1.TXT"));
            File.Delete(In("return", "SN1.DAT"));
            // Clean_Content runs between tests, before the next item and content are set.
            ecs.Clean_Content();
            ecs.Item = "AI1";
            ecs.Content = "AI1=9.9V";
            server = Server("SN1.TXT", "SN1.DAT", "NG: wrong route");
            // A reply other than OK makes the write return false, while the reply text still comes
            // back in rev.
            Assert.False(ecs.PCBA_WriteLogfile("SN1.TXT", ref rev, ERRCODE.NOERR));
            await server;
            Assert.Equal("NG: wrong route", rev);
            string log = File.ReadAllText(ecs.FilePath);
            Assert.True(log.IndexOf("AI0=1.23V") < log.IndexOf("AI1=9.9V") && log.IndexOf("AI0=1.23V") > 0);
            // Only one header is in the log: the second run replaced it rather than adding
            // another.
            Assert.Equal(log.IndexOf("Personal ID:"), log.LastIndexOf("Personal ID:"));
        }

        [Fact]
        public async Task FinishedGoodsReplyIsAwaitedOrTimesOut()
        {
            Config("fg_path.cfg", TestType.FGTest);
            ECS_SaveResult ecs = NewResult("SN2");
            string rev = "";
            Task server = Server("SN2.LOG", "SN2.TXT", "OK SN2");
            Assert.True(ecs.FG_WriteLogfile("SN2.LOG", ref rev, ERRCODE.NOERR, dic));
            await server;
            Assert.Equal("OK SN2", rev);
            Assert.Contains("Station:ST1" + NL + "ERROR CODE:", File.ReadAllText(In("up", "SN2.LOG")));

            // No reply: "timeout" after about six seconds.
            ecs = NewResult("SN3");
            // No server runs here, so no reply ever appears. The upload and backup are still
            // written before the wait gives up.
            Assert.False(ecs.FG_WriteLogfile("SN3.LOG", ref rev, ERRCODE.NOERR));
            Assert.Equal("timeout", rev);
            Assert.True(File.Exists(In("up", "SN3.LOG")) && File.Exists(In("backup", "SN3.LOG")));
        }

        [Fact]
        public void FailedResultIsOnlyBackedUp()
        {
            Config("pcba_path.cfg", TestType.PCBATest);
            Config("fg_path.cfg", TestType.FGTest);
            string rev = "";
            // With an error code the write returns true but skips the upload; the backup still
            // gets the full header with the code's name.
            Assert.True(NewResult("SN4").PCBA_WriteLogfile("SN4.TXT", ref rev, ERRCODE.ERR_Pair, dic));
            Assert.True(NewResult("SN5").FG_WriteLogfile("SN5.LOG", ref rev, ERRCODE.ERR_Battery, dic));
            Assert.False(File.Exists(In("up", "SN4.TXT")) || File.Exists(In("up", "SN5.LOG")));
            Assert.Contains("Station:ST1" + NL + "ERROR CODE:ERR_Pair" + NL + NL + NL + "Start : ", File.ReadAllText(In("backup", "SN4.TXT")));
            Assert.Contains("Station:ST1" + NL + "ERROR CODE:ERR_Battery" + NL + NL + NL + "Start : ", File.ReadAllText(In("backup", "SN5.LOG")));

            // A config that ends early: false, and the local log is rewritten whole, header first.
            File.WriteAllText("pcba_path.cfg", "Up Path=" + Folder("up"));
            ECS_SaveResult ecs = NewResult("SN6");
            Assert.False(ecs.PCBA_WriteLogfile("SN6.TXT", ref rev, ERRCODE.NOERR, dic));
            string log = File.ReadAllText(ecs.FilePath);
            Assert.StartsWith("Personal ID:OP7", log);
            Assert.Contains("Station:ST1", log);
            Assert.Contains("AI0=1.23V", log);

            File.Delete("pcba_path.cfg");
            // With no config file at all the write returns false.
            Assert.False(NewResult("SN7").PCBA_WriteLogfile("SN7.TXT", ref rev, ERRCODE.NOERR));
        }

        [Fact]
        public void UpdateReturnLogfileWaitsForTheReply()
        {
            Config("pcba_path.cfg", TestType.PCBATest);
            ECS_SaveResult ecs = NewResult("SN8");
            string rev = "";
            Assert.True(ecs.PCBA_WriteLogfile("SN8.TXT", ref rev, ERRCODE.ERR_Pair));
            // It looks in the return folder for FN with DAT in place of its last three characters,
            // after a write that polled as well as after one that did not.
            File.WriteAllText(In("return", "SN8.DAT"), "OK");
            Assert.True(ecs.UpdateReturnLogfile("SN8.TXT", ref rev));
            Assert.Equal("OK", rev);
            Assert.True(ecs.PCBA_WriteLogfile("SN8.TXT", ref rev, ERRCODE.NOERR));
            Assert.True(ecs.UpdateReturnLogfile("SN8.TXT", ref rev));
            // SN9 has no reply in the return folder, so the call waits, then gives "timeout".
            Assert.False(NewResult("SN9").UpdateReturnLogfile("SN9.TXT", ref rev));
            Assert.Equal("timeout", rev);
        }

        private string In(string folder, string name)
        {
            return Path.Combine(Dir, folder, name);
        }

        private string Folder(string folder)
        {
            return Path.Combine(Dir, folder) + Path.DirectorySeparatorChar;
        }

        private ECS_SaveResult NewResult(string sn)
        {
            ECS_SaveResult ecs = new ECS_SaveResult { PersonalID = "OP7", LineID = "L2", FixtureID = "FX1", PN = "PN-9", SN = sn };
            // The local log lives in the temporary directory, named after the serial number.
            ecs.FilePath = Path.Combine(Dir, sn + ".log");
            ecs.Item = "AI0";
            // The log's "Start : " line takes this time, set before the content.
            ecs.StartTime = DateTime.Now;
            ecs.Content = "AI0=1.23V";
            ecs.EndTime = DateTime.Now;
            return ecs;
        }

        /// <summary>
        /// Writes the shop-floor file of the type, then points its three paths at local folders.
        /// </summary>
        private void Config(string name, TestType type)
        {
            Assert.True(new ECS_SaveResult().CreateShopFloorFile(Path.Combine(Dir, name), type));
            string[] lines = File.ReadAllLines(Path.Combine(Dir, name));
            string[] folders = { "up", "return", "backup" };
            // The default file must hold exactly three lines in up, return, backup order, or the
            // rewrite below would put paths under the wrong keys.
            Assert.Equal(3, lines.Length);
            for (int i = 0; i < 3; i++)
            {
                Directory.CreateDirectory(Folder(folders[i]));
                // Each line keeps its key up to and including '=' and gets a new value; "Up
                // Path=..." becomes "Up Path=" followed by the up folder path and a separator.
                lines[i] = lines[i].Substring(0, lines[i].IndexOf('=') + 1) + Folder(folders[i]);
            }
            File.WriteAllLines(Path.Combine(Dir, name), lines);
        }

        /// <summary>
        /// The shop-floor server: once the log is uploaded, it writes its reply in one step.
        /// </summary>
        private Task Server(string upName, string replyName, string reply)
        {
            return Task.Run(() =>
            {
                Stopwatch sw = Stopwatch.StartNew();
                // Polls every 10 ms for up to 10 seconds. It then writes the reply regardless, so
                // a missing upload shows as a failed assertion instead of a hung test.
                while (!File.Exists(In("up", upName)) && sw.ElapsedMilliseconds < 10000)
                {
                    Thread.Sleep(10);
                }
                // Writing under a temporary name and then moving the file means the reply never
                // appears half-written under its real name.
                File.WriteAllText(In("return", "reply.tmp"), reply);
                File.Move(In("return", "reply.tmp"), In("return", replyName));
            });
        }
    }
}

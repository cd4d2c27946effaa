/*
 * Exercises ERTD_Base from both ends, the list parsers its messages feed, and FileLogger. Sending
 * is observed through TxDataEvent, and Loopback hands those bytes straight to an
 * ERTD_Protocol_Processor so a test can check the decoded event. Receiving goes through QueueLink,
 * which opens the protected QueueReceiveErtd. Those tests wait on a ManualResetEventSlim for up to
 * TestWait.Timeout, because received packets reach their handlers on a worker thread and may
 * arrive after Receive returns. The list tests call the parsers directly with edge-case text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Privifen.V7000.ERTD;
using Xunit;

namespace Privifen.V7000.Tests
{
    /// <summary>
    /// ERTD_Base sending and receiving, the list parsers it feeds and the file logger.
    /// </summary>
    public class CoreTests
    {
        /// <summary>Opens the protected receive queue to the tests.</summary>
        private sealed class QueueLink : ERTD_Base
        {
            /// <summary>
            /// Passes the slice through unchanged, so tests can queue a packet that sits inside a
            /// larger buffer.
            /// </summary>
            public void Receive(byte[] buffer, int start, int count, string source)
            {
                QueueReceiveErtd(buffer, start, count, source);
            }
        }

        /// <summary>Feeds every packet the link sends to a new processor.</summary>
        private static ERTD_Protocol_Processor Loopback(ERTD_Base link)
        {
            var processor = new ERTD_Protocol_Processor();
            // Each sent packet is decoded inside the send call. That is why the tests read their
            // captured args right after sending, with no wait.
            link.TxDataEvent += (s, e) => processor.AddRxData(e.Data, "tx");
            return processor;
        }

        #region List data, file and server lists

        [Fact]
        public void IntListDataArrivesAsRecords()
        {
            var link = new ERTD_Base();
            ERTDIntListDataArgs got = null;
            Loopback(link).EventIntListData += (s, e) => got = e;
            var sent = new[]
            {
                new ERTDIntListDataRecord { Number = "7", Name = "Smith", Position = "QB" },
                new ERTDIntListDataRecord { Number = "12" }
            };
            // The records are flattened to tab-separated lines, sent, and parsed back into records
            // by the processor.
            link.SendIntListData("Stats", "Home", ERTDListDataFactory.CreateDataRecordsFlatFile(sent));
            Assert.Equal("Home", got.TeamName);
            // A record's text always has three tab-separated fields, so "12" sent alone comes back
            // as "12\t\t".
            Assert.Equal(new[] { "7\tSmith\tQB", "12\t\t" }, got.DataItems.Select(r => r.ToString()));
        }

        /// <summary>
        /// Worked cases: CRLF and LF both end rows, and fields are trimmed (" 3 " gives "3"). The
        /// blank line between x and 4 becomes an empty record, but the leading and final breaks add
        /// none. A fourth column is dropped, and empty input still gives one record.
        /// </summary>
        [Theory]
        [InlineData("1\tA\tB\r\n2\tC\r\n", "1|A|B;2|C|-")]
        [InlineData("\n 3 \t x \n\n4\n", "3|x|-;|-|-;4|-|-")]
        [InlineData("1\t2\t3\t4", "1|2|3")]
        [InlineData("", "|-|-")]
        public void CreateDataRecordsSplitsRowsAndColumns(string raw, string expected)
        {
            var records = ERTDListDataFactory.CreateDataRecords(raw);
            // A "-" marks a null Name or Position, which keeps null apart from an empty string.
            Assert.Equal(expected, string.Join(";", records.Select(r =>
                r.Number + "|" + (r.Name ?? "-") + "|" + (r.Position ?? "-"))));
        }

        /// <summary>
        /// Position is written only when Name is set, and every line ends in CRLF. With Name null,
        /// "P" is lost.
        /// </summary>
        [Theory]
        [InlineData("5", "N", "P", "5\tN\tP\r\n")]
        [InlineData("5", "N", null, "5\tN\r\n")]
        [InlineData("5", null, "P", "5\r\n")]
        public void FlatFileWritesPositionOnlyAfterName(string number, string name, string position, string expected)
        {
            var record = new ERTDIntListDataRecord { Number = number, Name = name, Position = position };
            Assert.Equal(expected, ERTDListDataFactory.CreateDataRecordsFlatFile(new[] { record }));
        }

        [Fact]
        public void ListParsersThrowOnNull()
        {
            Assert.Throws<ArgumentNullException>(() => ERTDListDataFactory.CreateDataRecords(null));
            // A record with a null Number makes flattening throw NullReferenceException, unlike
            // the ArgumentNullException of the parsers.
            Assert.Throws<NullReferenceException>(() =>
                ERTDListDataFactory.CreateDataRecordsFlatFile(new[] { new ERTDIntListDataRecord() }));
            Assert.Throws<ArgumentNullException>(() => ErtdListFilesArgs.ParseItem(null));
            // Reading Servers before RawData is set throws.
            Assert.Throws<NullReferenceException>(() => new ErtdListServersArgs().Servers);
        }

        [Fact]
        public void ListFilesArriveAsParsedItems()
        {
            var link = new ERTD_Base();
            ErtdListFilesArgs got = null;
            Loopback(link).EventListFiles += (s, e) => got = e;
            // Each file line holds a name, a date, a size and a frame count, separated by tabs.
            // The size "1,024" must lose its grouping comma.
            link.SendListFiles(3, V7_FILE_LIST_TYPE.SequenceList_DTS_Frams, "SRV", "LIB", "???",
                               "A\t2024-05-06 07:08:09\t1,024\t12\nB\t2024-05-07\t5\t1\n");
            Assert.Equal(V7_FILE_LIST_TYPE.SequenceList_DTS_Frams, got.RequestType);
            // A date-only field parses to midnight. Describe prints dates in sortable form, so
            // seconds always show.
            Assert.Equal(new[] { "A 2024-05-06T07:08:09 1024 12", "B 2024-05-07T00:00:00 5 1" },
                         got.Files.Select(f => Describe(ErtdListFilesArgs.ParseItem(f))));
        }

        /// <summary>
        /// Worked cases: with five fields, the unreadable size "x" becomes 0 and the extra field is
        /// ignored. Three fields give a sized record without frames, two give a bare name, and an
        /// unparsable date gives null.
        /// </summary>
        [Theory]
        [InlineData("A\t2024-05-06 07:08\tx\t3\textra", "A 2024-05-06T07:08:00 0 3")]
        [InlineData("A\t2024-05-06\t10", "A 2024-05-06T00:00:00 10")]
        [InlineData("A\tB", "A")]
        [InlineData("A\tnot a date\t1", "null")]
        public void ParseItemPicksRecordByFieldCount(string data, string expected)
        {
            Assert.Equal(expected, Describe(ErtdListFilesArgs.ParseItem(data)));
        }

        private static string Describe(ErtdListName item)
        {
            // Null prints "null", and a record of neither sized type prints only its Name.
            switch (item)
            {
                case null: return "null";
                case ErtdListNameDateTimeSizeFrames f: return $"{f.Name} {f.DateTime:s} {f.Size} {f.Frames}";
                case ErtdListNameDateTimeSize s: return $"{s.Name} {s.DateTime:s} {s.Size}";
                default: return item.Name;
            }
        }

        /// <summary>
        /// Blank lines are dropped, and empty text gives an empty list.
        /// </summary>
        [Theory]
        [InlineData("a\n\nb\n", new[] { "a", "b" })]
        [InlineData("", new string[0])]
        public void ServersDropBlankLines(string raw, string[] expected)
        {
            Assert.Equal(expected, new ErtdListServersArgs { RawData = raw }.Servers);
        }

        #endregion

        #region ERTD_Base send and receive

        /// <summary>
        /// Both send data methods split into chunks of (MaxPacketSize - 24) bytes, each chunk at the
        /// caller's offset plus its character index; only the last chunk keeps the caller's mode.
        /// </summary>
        [Theory]
        [InlineData(false, 25, "004 100 ABCDEFGHIJ 0|004 110 KLMNOPQRST 0|004 120 UVWXY 1")]
        [InlineData(false, 20, "004 100 ABCDEFGHIJ 0|004 110 KLMNOPQRST 1")]
        [InlineData(false, 10, "004 100 ABCDEFGHIJ 1")]
        [InlineData(true, 25, "012 100 ABCDEFGHIJ 0|012 110 KLMNOPQRST 0|012 120 UVWXY 1")]
        [InlineData(true, 10, "012 100 ABCDEFGHIJ 1")]
        public void SendDataSplitsLongDataAndUpdatesOnlyOnLastPacket(bool unicode, int length, string expected)
        {
            // 34 leaves 10 single-byte characters per packet, 44 leaves 10 two-byte characters.
            var link = new ERTD_Base { MaxPacketSize = unicode ? 44u : 34u };
            var processor = new ERTD_Protocol_Processor();
            var packets = new List<string>();
            string command = null;
            link.TxDataEvent += (s, e) =>
            {
                // Bytes 10 to 12 of each packet hold a three-digit ASCII command. It is "004" for
                // SendData and "012" for SendUnicodeData.
                command = Encoding.ASCII.GetString(e.Data, 10, 3);
                processor.AddRxData(e.Data, "tx");
            };
            processor.EventRealTimeData += (s, e) =>
            {
                Assert.Equal(BufferDestinations.CaptureBuffer, e.Dest);
                // The offset, the chunk text and the mode as a number are recorded for each
                // decoded packet. Earlier chunks carry 0, and only the last carries the caller's
                // UpdateDisplays.
                packets.Add($"{command} {e.Offset} {e.Data} {(int)e.Mode}");
            };
            // The length takes a prefix of the alphabet. For example, 25 characters at 10 per
            // packet give chunks at offsets 100, 110 and 120, the last being "UVWXY". 20
            // characters give exactly two packets, with no empty third.
            string data = "ABCDEFGHIJKLMNOPQRSTUVWXYZ".Substring(0, length);
            if (unicode)
                link.SendUnicodeData(BufferDestinations.CaptureBuffer, UpdateMode.UpdateDisplays, 100, data);
            else
                link.SendData(BufferDestinations.CaptureBuffer, UpdateMode.UpdateDisplays, 100, data);
            Assert.Equal(expected, string.Join("|", packets));
        }

        [Fact]
        public void SendRefusesManualDimmingWithoutOptionsAndNullData()
        {
            var link = new ERTD_Base();
            var processor = Loopback(link);
            var got = new List<string>();
            // DimValue prints empty when no options are given, hence the trailing space in "4
            // ManualBright ".
            processor.EventDimming += (s, e) => got.Add($"{e.SignNumber} {e.DimmingMode} {e.Options.DimValue}");
            // The MDP formatter would send Manual without a value, so the refusal is the link's own.
            var mdp = new ERTD_Base { ErtdProtocolFormatter = new Mdp_Protocol_Formatter() };
            mdp.TxDataEvent += (s, e) => got.Add("mdp sent");
            // The throw comes before anything is sent, because "mdp sent" never appears in got.
            Assert.Throws<InvalidOperationException>(() => mdp.SendDimming(4, V7_SIGN_DIM_MODE.Manual));
            Assert.Throws<ArgumentNullException>(() =>
                link.SendData(BufferDestinations.DisplayBuffer, UpdateMode.UpdateDisplays, 0, null));
            Assert.Throws<ArgumentNullException>(() =>
                link.SendUnicodeData(BufferDestinations.DisplayBuffer, UpdateMode.UpdateDisplays, 0, null));
            link.SendDimming(4, V7_SIGN_DIM_MODE.ManualBright);
            // Manual is accepted once options with a DimValue are given.
            link.SendDimming(4, V7_SIGN_DIM_MODE.Manual, new DimmingOptions { DimValue = 40 });
            Assert.Equal(new[] { "4 ManualBright ", "4 Manual 40" }, got);
        }

        [Fact]
        public void SendRaisesActivityThenDataAndDropsEmptyBuffers()
        {
            var link = new ERTD_Base();
            var seen = new List<string>();
            link.TxActivityEvent += (s, e) => seen.Add("activity");
            link.TxDataEvent += (s, e) => seen.Add($"data {e.Data.Length} '{e.Source}'");
            // Null and empty buffers raise neither event, with or without a source.
            link.SendErtd(null);
            link.SendErtd(new byte[0]);
            link.SendErtd(new byte[0], "dest");
            link.SendErtd(new byte[3], "dest");
            link.SendErtd(new byte[2]);
            // Each send raises activity before data. A missing source is reported as an empty
            // string.
            Assert.Equal(new[] { "activity", "data 3 'dest'", "activity", "data 2 ''" }, seen);
        }

        [Fact]
        public void ReceivedSliceRaisesRxEventsAndServerList()
        {
            var sender = new ERTD_Base();
            byte[] packet = null;
            sender.TxDataEvent += (s, e) => packet = e.Data;
            sender.SendListServers(2, V7_FILE_SERVER_TYPE.Local_Only, new[] { "S1", "S2" });
            // The packet sits at offset 5 between 0xFF bytes, so any read outside the slice would
            // corrupt the decode.
            var buffer = Enumerable.Repeat((byte)0xFF, packet.Length + 8).ToArray();
            Buffer.BlockCopy(packet, 0, buffer, 5, packet.Length);

            using (var link = new QueueLink())
            using (var done = new ManualResetEventSlim())
            {
                int activity = 0;
                ErtdRawDataArgs raw = null;
                ErtdListServersArgs got = null;
                // Interlocked is used because the receive handlers run on a worker thread.
                link.RxActivityEvent += (s, e) => Interlocked.Increment(ref activity);
                link.RxDataEvent += (s, e) => raw = e;
                link.ErtdProtocolProcessor.EventListServers += (s, e) => { got = e; done.Set(); };
                link.Receive(buffer, 5, packet.Length, "peer");
                Assert.True(done.Wait(TestWait.Timeout));
                Assert.Equal(1, activity);
                // The raw event must carry exactly the slice, not the padded buffer.
                Assert.Equal(packet, raw.Data);
                Assert.Equal("peer", raw.Source);
                // The list-servers args report the source as "PEER", while the raw event keeps
                // "peer".
                Assert.Equal(("PEER", 2u, V7_FILE_SERVER_TYPE.Local_Only), (got.Source, got.SignNumber, got.RequestType));
                Assert.Equal(new[] { "S1", "S2" }, got.Servers);
            }
        }

        /// <summary>A throwing handler is reported, and the worker goes on to the next packet.</summary>
        [Fact]
        public void ReceiveHandlerExceptionIsReportedAndNextPacketStillArrives()
        {
            var sender = new ERTD_Base();
            var packets = new List<byte[]>();
            sender.TxDataEvent += (s, e) => packets.Add(e.Data);
            sender.SendBlank(1);
            sender.SendBlank(2);

            using (var link = new QueueLink())
            using (var done = new ManualResetEventSlim())
            {
                int calls = 0;
                Exception reported = null;
                // Only the first call throws, so the second packet's handlers run normally.
                link.RxDataEvent += (s, e) => { if (Interlocked.Increment(ref calls) == 1) throw new InvalidOperationException("handler"); };
                link.ThreadPoolExceptionEvent += (s, e) => reported = e.Exception;
                link.ErtdProtocolProcessor.EventBlankSign += (s, e) => done.Set();
                link.Receive(packets[0], 0, packets[0].Length, "peer");
                link.Receive(packets[1], 0, packets[1].Length, "peer");
                Assert.True(done.Wait(TestWait.Timeout));
                // The handler's exception reaches ThreadPoolExceptionEvent rather than escaping
                // the worker.
                Assert.Equal("handler", reported.Message);
            }
        }

        #endregion

        #region Loggers

        [Theory]
        [InlineData(LogTypes.None, "")]
        [InlineData(LogTypes.Error | LogTypes.Trace, "Error e|Trace t")]
        [InlineData(LogTypes.Error | LogTypes.Warning | LogTypes.Info | LogTypes.Trace, "Error e|Warning w|Info i|Trace t")]
        public void FileLoggerAppendsOneLinePerEnabledMessage(LogTypes types, string expected)
        {
            // A unique temporary path keeps parallel or repeated runs from sharing a log file.
            string path = Path.Combine(Path.GetTempPath(), "privifen-log-" + Guid.NewGuid().ToString("N"));
            try
            {
                // The existing line must survive, which shows the logger appends rather than
                // overwrites.
                File.WriteAllText(path, "old" + Environment.NewLine);
                var logger = new FileLogger(path) { LogTypes = types };
                logger.LogError("e");
                logger.LogWarning("w");
                logger.LogInfo("i");
                logger.LogTrace("t");
                var lines = File.ReadAllLines(path);
                Assert.Equal("old", lines[0]);
                Assert.Equal(expected, string.Join("|", lines.Skip(1).Select(l =>
                {
                    // Each line is a timestamp, a type and a message, separated by tabs. Only the
                    // first field has to parse as a date.
                    string[] parts = l.Split('\t');
                    Assert.True(DateTime.TryParse(parts[0], out _));
                    return parts[1] + " " + parts[2];
                })));
            }
            finally
            {
                // The temporary file is deleted even when an assertion fails.
                File.Delete(path);
            }
        }

        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Serialization;
using Privifen.V7000.ERTD;
using Xunit;

namespace Privifen.V7000.Tests
{
    public class LinkTests
    {
        private static int FreeUdpPort()
        {
            using (var s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
            {
                s.Bind(new IPEndPoint(IPAddress.Loopback, 0));
                return ((IPEndPoint)s.LocalEndPoint).Port;
            }
        }

        /// <summary>
        /// Two joined links, in the order they must open; the second sends to the first.
        /// </summary>
        private static ERTD_Base[] Pair(string kind, SocatPair pty)
        {
            int port = kind.StartsWith("tcp") ? FtpServer.FreeTcpPort() : FreeUdpPort();
            switch (kind)
            {
                case "udp":
                    return new ERTD_Base[] { new ERTD_UDP(port) { AddressBind = "127.0.0.1" },
                        new ERTD_UDP(port) { AddressBind = "127.0.0.2", AddressSend = "127.0.0.1" } };
                case "multicast":
                    return new ERTD_Base[] { new ERTD_MulticastClient(port) { AddressMulticast = "239.1.2.3", MulticastTimeToLive = 3 },
                        new ERTD_MulticastHost { Port = port, AddressMulticast = "239.1.2.3" } };
                case "tcp":
                    return new ERTD_Base[] { new ERTD_TCP_Host { AddressBind = "127.0.0.1", Port = port },
                        new ERTD_TCP { Address = "127.0.0.1", Port = port } };
                default:
                    return new ERTD_Base[] { new ERTD_Serial { PortName = pty?.PortB ?? "b", BaudRate = 9600 },
                        new ERTD_Serial { PortName = pty?.PortA ?? "a", BaudRate = 9600 } };
            }
        }

        private static void OpenAll(ERTD_Base[] links)
        {
            foreach (var link in links)
            {
                link.Open();
                Assert.True(link.IsOpen(), link.CurrentErrorMessage);
                Assert.Equal(ErtdPortState.Open, link.CurrentPortState);
            }
        }

        private static void DisposeAll(ERTD_Base[] links)
        {
            foreach (var link in links)
                link.Dispose();
        }

        /// <summary>
        /// Sends a blank and some data from one link and waits for the far end's processor to
        /// parse both.
        /// </summary>
        private static void Carry(ERTD_Base from, ERTD_Base to)
        {
            using (var blank = new ManualResetEventSlim())
            using (var data = new ManualResetEventSlim())
            {
                to.ErtdProtocolProcessor.EventBlankSign += (s, e) => { if (e.SignNumber == 7) blank.Set(); };
                to.ErtdProtocolProcessor.EventRealTimeData += (s, e) => { if (e.Data == "HELLO") data.Set(); };
                from.SendBlank(7);
                from.SendData(BufferDestinations.DisplayBuffer, UpdateMode.UpdateDisplays, 0, "HELLO");
                Assert.True(blank.Wait(TestWait.Timeout), "blank not received");
                Assert.True(data.Wait(TestWait.Timeout), "data not received");
            }
        }

        [Theory]
        [InlineData("udp", false)]
        [InlineData("udp", true)]
        [InlineData("multicast", false)]
        [InlineData("multicast", true)]
        [InlineData("tcp", false)]
        [InlineData("tcp", true)]
        [InlineData("serial", false)]
        [InlineData("serial", true)]
        public void LinkCarriesCommandsToItsFarEnd(string kind, bool clone)
        {
            using (var pty = kind == "serial" ? new SocatPair() : null)
            {
                var links = Pair(kind, pty);
                if (clone)
                {
                    for (int i = 0; i < links.Length; i++)
                    {
                        var copy = (ERTD_Base)links[i].Clone();
                        Assert.IsType(links[i].GetType(), copy);
                        Assert.Equal(links[i], copy);
                        if (copy is ERTD_MulticastClient client)
                            Assert.Equal(3, client.MulticastTimeToLive);
                        links[i] = copy;
                    }
                }
                try
                {
                    OpenAll(links);
                    Carry(links[1], links[0]);
                    // The TCP host answers its client.
                    if (kind == "tcp")
                        Carry(links[0], links[1]);
                }
                finally
                {
                    DisposeAll(links);
                }
            }
        }

        [Fact]
        public void TcpClientToClosedPortReportsError()
        {
            var client = new ERTD_TCP { Address = "127.0.0.1", Port = FtpServer.FreeTcpPort() };
            var events = new List<ErtdPortStateEventArgs>();
            client.PortStateEvent += (s, e) => events.Add(e);

            client.Open();

            Assert.False(client.IsOpen());
            Assert.Equal(ErtdPortState.Error, client.CurrentPortState);
            Assert.False(string.IsNullOrEmpty(client.CurrentErrorMessage));
            Assert.Equal(new[] { ErtdPortState.Opening, ErtdPortState.Error }, events.ConvertAll(e => e.State));
            Assert.Equal(client.CurrentErrorMessage, events[1].ErrorMessage);
        }

        [Fact]
        public void ReceiveAfterErrorReturnsToOpen()
        {
            var links = Pair("udp", null);
            try
            {
                OpenAll(links);
                var receiver = links[0];
                links[1].SendErtd(new byte[] { 1 }, "nowhere");
                Assert.Equal(ErtdPortState.Error, links[1].CurrentPortState);
                Assert.False(string.IsNullOrEmpty(links[1].CurrentErrorMessage));

                var received = new ManualResetEventSlim();
                string source = null;
                var states = new List<ErtdPortState>();
                links[1].PortStateEvent += (s, e) => states.Add(e.State);
                links[1].RxDataEvent += (s, e) => { source = e.Source; received.Set(); };
                receiver.SendErtd(new byte[] { 1 }, "127.0.0.2:" + ((ERTD_UDP)receiver).Port);

                Assert.True(received.Wait(TestWait.Timeout));
                Assert.Equal(new[] { ErtdPortState.Open }, states);
                Assert.Equal(string.Empty, links[1].CurrentErrorMessage);
                Assert.Equal("127.0.0.1:" + ((ERTD_UDP)receiver).Port, source);
            }
            finally
            {
                DisposeAll(links);
            }
        }

        [Fact]
        public void TcpClientClosesWhenHostCloses()
        {
            var links = Pair("tcp", null);
            try
            {
                OpenAll(links);
                var closed = new ManualResetEventSlim();
                links[1].PortStateEvent += (s, e) => { if (e.State == ErtdPortState.Closed) closed.Set(); };
                links[0].Close();
                Assert.True(closed.Wait(TestWait.Timeout));
                Assert.False(links[1].IsOpen());
            }
            finally
            {
                DisposeAll(links);
            }
        }

        [Fact]
        public void TcpHostSendsToTheNamedConnectionOnly()
        {
            var links = Pair("tcp", null);
            var other = new ERTD_TCP { Address = "127.0.0.1", Port = ((ERTD_TCP)links[1]).Port };
            var all = new[] { links[0], links[1], other };
            try
            {
                OpenAll(all);
                // The host learns each client's endpoint from what the client sends.
                string named = null;
                var heard = new ManualResetEventSlim();
                links[0].RxDataEvent += (s, e) => { if (!heard.IsSet) { named = e.Source; heard.Set(); } };
                links[1].SendBlank(1);
                Assert.True(heard.Wait(TestWait.Timeout));
                Carry(other, links[0]);

                var namedSigns = new List<uint>();
                links[1].ErtdProtocolProcessor.EventBlankSign += (s, e) => namedSigns.Add(e.SignNumber);
                var signs = new List<uint>();
                var second = new ManualResetEventSlim();
                other.ErtdProtocolProcessor.EventBlankSign += (s, e) => { signs.Add(e.SignNumber); second.Set(); };
                links[0].SendErtd(links[0].ErtdProtocolFormatter.ERTDBlank(2), named);
                Carry(links[0], links[1]);
                Assert.True(second.Wait(TestWait.Timeout));
                // The other client's first blank is the one sent to every connection.
                Assert.Equal(7u, signs[0]);
                Assert.Equal(new uint[] { 2, 7 }, namedSigns);
            }
            finally
            {
                DisposeAll(all);
            }
        }

        [Theory]
        [InlineData(typeof(ERTD_UDP))]
        [InlineData(typeof(ERTD_TCP))]
        [InlineData(typeof(ERTD_TCP_Host))]
        [InlineData(typeof(ERTD_Serial))]
        public void SendOnClosedLinkIsDropped(Type type)
        {
            var link = (ERTD_Base)Activator.CreateInstance(type);
            bool sent = false;
            link.TxDataEvent += (s, e) => sent = true;
            link.TxActivityEvent += (s, e) => sent = true;
            link.SendBlank(1);
            link.SendErtd(new byte[] { 1 }, "127.0.0.1:1");
            Assert.False(sent);
        }

        [Theory]
        [InlineData("udp")]
        [InlineData("multicast")]
        [InlineData("tcp")]
        [InlineData("serial")]
        public void XmlRoundTripKeepsSettings(string kind)
        {
            foreach (var link in Pair(kind, null))
            {
                link.Description = "sign 3";
                link.Logger = new FileLogger("/tmp/link.log") { LogTypes = LogTypes.Error };
                link.ErtdProtocolProcessor = new ERTD_Protocol_Processor { CheckPacketLength = false };
                link.ErtdProtocolFormatter = new ERTD_Protocol_Formater { CommandLabel = '5' };
                var xs = new XmlSerializer(typeof(ERTD_Base));
                var writer = new StringWriter();
                xs.Serialize(writer, link);
                var copy = (ERTD_Base)xs.Deserialize(new StringReader(writer.ToString()));

                Assert.IsType(link.GetType(), copy);
                Assert.Equal(link, copy);
                Assert.Equal("/tmp/link.log", Assert.IsType<FileLogger>(copy.Logger).FileName);
                Assert.Equal(LogTypes.Error, copy.Logger.LogTypes);
                Assert.False(Assert.IsType<ERTD_Protocol_Processor>(copy.ErtdProtocolProcessor).CheckPacketLength);
                Assert.Equal('5', Assert.IsType<ERTD_Protocol_Formater>(copy.ErtdProtocolFormatter).CommandLabel);
                // Settings outside ConnectionInfo, such as RxBufferSize, are written back the same.
                var again = new StringWriter();
                xs.Serialize(again, copy);
                Assert.Equal(writer.ToString(), again.ToString());
            }
        }
    }
}

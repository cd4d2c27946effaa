using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using Privifen.V7000.ERTD;
using Privifen.V7000.GPIO;
using Privifen.V7000.Protocols;
using Xunit;

namespace Privifen.V7000.Tests
{
    public class GpioTests
    {
        private const int InputAddress = 5;
        private const int OutputMask = 0x00020300;

        #region Frames and helpers

        internal static byte[] V1500(V1500Command command, string text) =>
            Mdp_Protocol_Formatter.FormatMdpData(0, 0, new byte[] { (byte)command, 0 }.Concat(Encoding.ASCII.GetBytes(text)).ToArray());

        internal static byte[] Trigger(int mask, int function) =>
            Mdp_Protocol_Formatter.FormatMdpData(0, 0x54, new[] { (byte)(mask >> 24), (byte)(mask >> 16), (byte)(mask >> 8), (byte)mask, (byte)function });

        internal static byte[] Query(int address) => Mdp_Protocol_Formatter.FormatMdpData((byte)address, 0x51, null);

        private static byte[] Response(string name) => Mdp_Protocol_Formatter.FormatMdpData(0, 0x52, Encoding.ASCII.GetBytes(name));

        internal static byte[] Flip(byte[] frame, int index)
        {
            frame[index < 0 ? frame.Length + index : index] ^= 0x01;
            return frame;
        }

        /// <summary>Records every input change of the port as "name=state".</summary>
        private static List<string> Watch(IGeneralPurposeIOPort port)
        {
            var seen = new List<string>();
            foreach (IGeneralPurposeInput input in port.Inputs)
                input.Triggered += (s, e) => { lock (seen) seen.Add(((IGeneralPurposeInput)s).Name + "=" + e.State); };
            return seen;
        }

        private static void WaitFor(List<string> seen, string entry) =>
            TestWait.Until(() => { lock (seen) return seen.Contains(entry); }, "never saw " + entry);

        private static T RoundTrip<T>(T value)
        {
            var formatter = new BinaryFormatter();
            using var stream = new MemoryStream();
            formatter.Serialize(stream, value);
            stream.Position = 0;
            return (T)formatter.Deserialize(stream);
        }

        private static byte[] ReadFrame(Stream stream)
        {
            byte[] head = new byte[6];
            stream.ReadExactly(head);
            byte[] rest = new byte[head[3] == 0 ? 0 : head[3] + 1];
            stream.ReadExactly(rest);
            return head.Concat(rest).ToArray();
        }

        private static int FreeUdpPort()
        {
            using var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            return ((IPEndPoint)udp.Client.LocalEndPoint).Port;
        }

        /// <summary>A GpiSI32Port on one end of a pty pair and a plain SerialPort on the other.</summary>
        private sealed class Si32Rig : IDisposable
        {
            private readonly SocatPair pair = new SocatPair();
            private readonly SerialPort far;
            public readonly GpiSI32Port Port;
            public readonly List<string> Seen;

            public Si32Rig(bool roundTrip = false)
            {
                var port = new GpiSI32Port { Name = pair.PortA, BaudRate = 9600, Parity = Parity.Even };
                Port = roundTrip ? RoundTrip(port) : port;
                Seen = Watch(Port);
                Assert.True(Port.Open());
                far = new SerialPort(pair.PortB, 9600, Parity.Even);
                far.Open();
            }

            public void Send(byte[] frame, int start, int count) => far.Write(frame, start, count);
            public void Send(byte[] frame) => Send(frame, 0, frame.Length);

            public void Dispose()
            {
                Port.Dispose();
                far.Dispose();
                pair.Dispose();
            }
        }

        /// <summary>An open GpioPBus and a far end that writes and reads raw frames.</summary>
        private sealed class PBusRig : IDisposable
        {
            private readonly List<IDisposable> parts = new List<IDisposable>();
            public readonly GpioPBus Bus;
            public readonly List<string> Seen;
            public readonly int TcpPort;
            public readonly Action<byte[]> Send;
            public readonly Func<byte[]> Read;

            public PBusRig(string kind, bool roundTrip = false)
            {
                SocatPair pair = null;
                int port = kind == "udp" ? FreeUdpPort() : FtpServer.FreeTcpPort();
                if (kind == "serial")
                    parts.Add(pair = new SocatPair());
                GpioPBus bus = kind == "serial" ? GpioPBus.CreateSerialPBus("sign-7", pair.PortA, 9600, Parity.None, StopBits.One)
                    : kind == "udp" ? GpioPBus.CreateUdpPBus("sign-7", port) : GpioPBus.CreateTcpPBus("sign-7", port);
                bus.InputAddress = InputAddress;
                bus.OutputAddressMask = OutputMask;
                Bus = roundTrip ? RoundTrip(bus) : bus;
                Seen = Watch(Bus);
                Assert.True(Bus.Open());

                if (kind == "serial")
                {
                    var serial = new SerialPort(pair.PortB, 9600) { ReadTimeout = 10000 };
                    serial.Open();
                    parts.Add(serial);
                    Send = f => serial.Write(f, 0, f.Length);
                    Read = () => ReadFrame(serial.BaseStream);
                }
                else if (kind == "udp")
                {
                    var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
                    udp.Client.ReceiveTimeout = 10000;
                    parts.Add(udp);
                    Send = f => udp.Send(f, f.Length, new IPEndPoint(IPAddress.Loopback, port));
                    Read = () => { var from = new IPEndPoint(IPAddress.Any, 0); return udp.Receive(ref from); };
                }
                else
                {
                    TcpPort = port;
                    var tcp = new TcpClient();
                    tcp.Connect(IPAddress.Loopback, port);
                    parts.Add(tcp);
                    NetworkStream stream = tcp.GetStream();
                    stream.ReadTimeout = 10000;
                    Send = f => stream.Write(f, 0, f.Length);
                    Read = () => ReadFrame(stream);
                }
            }

            public void Dispose()
            {
                Bus.Dispose();
                foreach (IDisposable part in Enumerable.Reverse(parts))
                    part.Dispose();
            }
        }

        #endregion

        #region GpiSI32Port

        [Fact]
        public void Si32_RunMessageSetsAndStopMessageClearsTheNamedInput()
        {
            using var rig = new Si32Rig();
            rig.Send(V1500(V1500Command.RUN_MSG, "Title\\Input7"));
            WaitFor(rig.Seen, "Input7=Set");
            rig.Send(V1500(V1500Command.STOP_MSG, "Title\\Input7"));
            WaitFor(rig.Seen, "Input7=Cleared");
            Assert.Equal(new[] { "Input7=Set", "Input7=Cleared" }, rig.Seen);
        }

        [Fact]
        public void Si32_FrameSplitAcrossReadsStillCounts()
        {
            using var rig = new Si32Rig();
            FieldInfo received = typeof(GpiSI32Port).GetField("dataRecieved", BindingFlags.NonPublic | BindingFlags.Instance);
            byte[] frame = V1500(V1500Command.RUN_MSG, "Title\\Input32");
            rig.Send(frame, 0, 9);
            TestWait.Until(() => (int)received.GetValue(rig.Port) == 9, "the first part was not read");
            rig.Send(frame, 9, frame.Length - 9);
            WaitFor(rig.Seen, "Input32=Set");
        }

        [Theory]
        [InlineData("header checksum")]
        [InlineData("payload checksum")]
        [InlineData("unknown command")]
        [InlineData("Input0")]
        [InlineData("Input33")]
        public void Si32_BadFrameRaisesNothing(string fault)
        {
            using var rig = new Si32Rig();
            rig.Send(fault switch
            {
                "header checksum" => Flip(V1500(V1500Command.RUN_MSG, "Title\\Input2"), 5),
                "payload checksum" => Flip(V1500(V1500Command.RUN_MSG, "Title\\Input2"), -1),
                "unknown command" => V1500((V1500Command)3, "Title\\Input2"),
                _ => V1500(V1500Command.RUN_MSG, "Title\\" + fault),
            });
            rig.Send(V1500(V1500Command.RUN_MSG, "Title\\Input1"));
            WaitFor(rig.Seen, "Input1=Set");
            Assert.Equal(new[] { "Input1=Set" }, rig.Seen);
        }

        [Fact]
        public void PortsWithEqualSettingsAreOneSetEntry()
        {
            var ports = new HashSet<GpiSI32Port> { new GpiSI32Port { Name = "COM3" }, new GpiSI32Port { Name = "COM3" } };
            Assert.Single(ports);
            // A bus's transport plays no part in equality.
            using (var a = GpioPBus.CreateUdpPBus("sign-7", FtpServer.FreeTcpPort()))
            using (var b = GpioPBus.CreateUdpPBus("sign-7", FtpServer.FreeTcpPort()))
                Assert.Single(new HashSet<GpioPBus> { a, b });
        }

        [Fact]
        public void Input_KeepsTheTriggeredStateWithNoHandler()
        {
            var input = new GeneralPurposeInput();
            input.Trigger(GpiState.Set);
            Assert.Equal(GpiState.Set, input.CurrentState);
        }

        #endregion

        #region GpioPBus

        [Theory]
        [InlineData("serial")]
        [InlineData("udp")]
        [InlineData("tcp")]
        public void PBus_TriggerForItsAddressSetsTheInputOfTheFunction(string kind)
        {
            using var rig = new PBusRig(kind);
            rig.Send(Trigger(~(1 << InputAddress), 1));
            rig.Send(Trigger(1 << InputAddress, 16));
            rig.Send(Trigger(1 << InputAddress, 4));
            WaitFor(rig.Seen, "PBusInput4=Set");
            Assert.Equal(new[] { "PBusInput4=Set" }, rig.Seen);
        }

        [Theory]
        [InlineData("serial")]
        [InlineData("udp")]
        [InlineData("tcp")]
        public void PBus_AnswersQueryForItsAddressAndSendsOutputsThatAreSet(string kind)
        {
            using var rig = new PBusRig(kind);
            rig.Send(Query(InputAddress + 1));
            rig.Send(Query(InputAddress));
            rig.Send(Trigger(1 << InputAddress, 0));
            WaitFor(rig.Seen, "PBusInput0=Set");
            Assert.Equal(Response("sign-7"), rig.Read());

            var outputs = ((IGeneralPurposeIOPort)rig.Bus).Outputs;
            outputs[2].CurrentState = GpiState.Cleared;
            outputs[3].CurrentState = GpiState.Set;
            Assert.Equal(Trigger(OutputMask, 3), rig.Read());
        }

        [Fact]
        public void PBusUdp_SendsToBroadcastBeforeHearingAnyone()
        {
            int port = FreeUdpPort();
            using var bus = GpioPBus.CreateUdpPBus("sign-7", port);
            bus.OutputAddressMask = OutputMask;
            using var far = new UdpClient();
            far.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            far.Client.Bind(new IPEndPoint(IPAddress.Any, port));
            far.Client.ReceiveTimeout = 10000;
            Assert.True(bus.Open());

            ((IGeneralPurposeIOPort)bus).Outputs[3].CurrentState = GpiState.Set;
            var from = new IPEndPoint(IPAddress.Any, 0);
            Assert.Equal(Trigger(OutputMask, 3), far.Receive(ref from));
        }

        [Fact]
        public void PBusTcp_ReadsAnyPeerAndSendsToEveryPeer()
        {
            using var rig = new PBusRig("tcp");
            using var second = new TcpClient();
            second.Connect(IPAddress.Loopback, rig.TcpPort);
            NetworkStream stream = second.GetStream();
            stream.ReadTimeout = 10000;

            stream.Write(Query(InputAddress));
            Assert.Equal(Response("sign-7"), ReadFrame(stream));
            Assert.Equal(Response("sign-7"), rig.Read());
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void PBus_AfterCloseOrDisposeTheBusIsGoneAndOpenFails(bool dispose)
        {
            using var rig = new PBusRig("tcp");
            rig.Send(Query(InputAddress));
            rig.Read();

            if (dispose)
                rig.Bus.Dispose();
            else
                rig.Bus.Close();

            Assert.Throws<EndOfStreamException>(() => rig.Read());
            Assert.Throws<SocketException>(() => new TcpClient().Connect(IPAddress.Loopback, rig.TcpPort));
            Assert.False(rig.Bus.Open());
        }

        #endregion

        [Fact]
        public void BinaryFormatterCopiesKeepTheirSettingsAndWork()
        {
            using var si32 = new Si32Rig(roundTrip: true);
            using var pbus = new PBusRig("serial", roundTrip: true);
            Assert.Equal((9600, Parity.Even, StopBits.One, 8), (si32.Port.BaudRate, si32.Port.Parity, si32.Port.StopBits, si32.Port.DataBits));
            Assert.Equal(("sign-7", InputAddress, OutputMask), (pbus.Bus.Name, pbus.Bus.InputAddress, pbus.Bus.OutputAddressMask));

            si32.Send(V1500(V1500Command.RUN_MSG, "Title\\Input3"));
            pbus.Send(Trigger(1 << InputAddress, 3));
            WaitFor(si32.Seen, "Input3=Set");
            WaitFor(pbus.Seen, "PBusInput3=Set");
        }
    }
}

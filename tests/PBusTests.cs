using System.Collections.Generic;
using System.Linq;
using Privifen.V7000.ERTD;
using Privifen.V7000.PBus;
using Xunit;

namespace Privifen.V7000.Tests
{
    public class PBusTests
    {
        private static List<string> Watch(PBus_Protocol_Processor processor)
        {
            var events = new List<string>();
            processor.TriggerEvent += (s, e) => events.Add($"T {e.AddressMask:X8} {e.Function}");
            processor.QueryEvent += (s, e) => events.Add($"Q {e.Address}");
            return events;
        }

        [Theory]
        [InlineData(int.MinValue, 31, true)]
        [InlineData(int.MaxValue, 31, false)]
        [InlineData(-1, 32, false)]
        [InlineData(-1, -1, false)]
        public void DoesAddressMatchMask_TestsBitAddressForAddresses0To31(int mask, int address, bool expected)
        {
            Assert.Equal(expected, new PBusTriggerArgs { AddressMask = mask }.DoesAddressMatchMask(address));
        }

        [Fact]
        public void Processor_ReadsFramesSplitAcrossCalls()
        {
            var processor = new PBus_Protocol_Processor();
            List<string> events = Watch(processor);
            byte[] data = GpioTests.Trigger(0x12345678, 200).Concat(GpioTests.Query(9)).ToArray();
            for (int i = 0; i < data.Length; i++)
                processor.AddRxData(data, i, 1);
            Assert.Equal(new[] { "T 12345678 200", "Q 9" }, events);
        }

        [Theory]
        [InlineData("header checksum")]
        [InlineData("payload checksum")]
        [InlineData("unknown tag")]
        [InlineData("short trigger")]
        public void Processor_BadFrameRaisesNothing(string fault)
        {
            var processor = new PBus_Protocol_Processor();
            List<string> events = Watch(processor);
            byte[] frame = fault switch
            {
                "header checksum" => GpioTests.Flip(GpioTests.Trigger(1, 2), 5),
                "payload checksum" => GpioTests.Flip(GpioTests.Trigger(1, 2), -1),
                "unknown tag" => Mdp_Protocol_Formatter.FormatMdpData(0, 0x58, new byte[] { 0, 0, 0, 1, 2 }),
                _ => Mdp_Protocol_Formatter.FormatMdpData(0, 0x54, new byte[] { 0, 0, 1, 2 }),
            };
            byte[] data = frame.Concat(GpioTests.Query(9)).ToArray();
            processor.AddRxData(data, 0, data.Length);
            Assert.Equal(new[] { "Q 9" }, events);
        }
    }
}

/*
 * Runs a loopback check of the TCP link. Each handler on the host's protocol processor prints one
 * command type and counts down a shared latch. The client then sends one command of each type, and
 * Main waits for all four events before closing both ends. The process exit code reports whether
 * every command arrived in time.
 */
using System;
using System.Threading;
using Privifen.V7000.ERTD;
using DimmingControl = Privifen.V7000.V7_SIGN_DIM_MODE;

namespace Privifen.V7000.Example
{
    /// <summary>
    /// Opens an ERTD host and a client on 127.0.0.1, sends four commands from the client and prints
    /// each event that the host's protocol processor raises.
    /// </summary>
    public static class Program
    {
        private const int Port = 7000;

        public static int Main()
        {
            // There is one count per command sent below, and each handler signals once, so the
            // wait ends early only when all four events have been raised.
            var received = new CountdownEvent(4);
            using (var host = new ERTD_TCP_Host() { AddressBind = "127.0.0.1", Port = Port })
            using (var client = new ERTD_TCP() { Address = "127.0.0.1", Port = Port })
            {
                Base_Protocol_Processor processor = host.ErtdProtocolProcessor;
                processor.EventBlankSign += (s, e) => Print("Blank", e.Source, "sign " + e.SignNumber, received);
                processor.EventDimming += (s, e) => Print("Dimming", e.Source, "sign " + e.SignNumber + " " + e.DimmingMode, received);
                processor.EventPlayFile += (s, e) => Print("Start sequence", e.Source, "sign " + e.SignNumber + " " + e.DriveLetter + ":" + e.Library + "\\" + e.Filename, received);
                processor.EventRealTimeData += (s, e) => Print("Data", e.Source, "offset " + e.Offset + " \"" + e.Data + "\"", received);

                // The host must be listening before the client connects, because ERTD_TCP.Open
                // connects at once and only logs and reports a failure.
                host.Open();
                client.Open();

                client.SendBlank(1);
                client.SendDimming(1, DimmingControl.ManualBright);
                client.SendStartSequence(1, DisplayModes.Continuous, 1, 'C', "LIBRARY", "SEQUENCE");
                client.SendData(BufferDestinations.DisplayBuffer, UpdateMode.UpdateDisplays, 0, "Hello, sign");

                // Blocks until all four handlers have signalled or ten seconds pass; false gives
                // exit code 1.
                bool all = received.Wait(TimeSpan.FromSeconds(10));
                client.Close();
                host.Close();
                Console.WriteLine(all ? "All four commands arrived." : "Not every command arrived.");
                return all ? 0 : 1;
            }
        }

        private static void Print(string command, string source, string values, CountdownEvent received)
        {
            Console.WriteLine("{0} from {1}: {2}", command, source, values);
            received.Signal();
        }
    }
}

// Stand-in for the gateway device (door intercom gateway) the app talks to: starts its REST API,
// SIP registrar and door station, MQTT broker and SSDP responder on 127.0.0.1, and takes console
// commands one a line (`help` lists them). Settings: see Settings.cs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using IPClient.Model;

namespace Gateway
{
    public static class Program
    {
        private static readonly object LogLock = new object();
        private static string _logFile;

        private const string Help =
            "commands:\n" +
            "  ring [camera] [user]  door call: INVITE to the registered app(s), push, call log entry\n" +
            "  hangup                end the door call (or the live view) from the door\n" +
            "  floorbell [text]      floor-bell push\n" +
            "  deliver [delivererId] a parcel is put into the box: shipment and push\n" +
            "  news [title]          a new message and a status push\n" +
            "  set <topic> <value>   change a smart-home value (topic path, e.g. house/kitchen/light ON)\n" +
            "  state                 registrations, calls, shipments, smart-home values\n" +
            "  quit";

        public static void Main(string[] args)
        {
            var settings = Settings.Load(args);
            _logFile = Path.Combine(settings.DataDir, "gateway.log");
            var state = new State(settings);
            var push = new Push(settings, state);
            var sip = new Sip(settings, state, push);
            var mqtt = new Mqtt(settings, state);
            var ssdp = new Ssdp(settings);
            var rest = new Rest(settings, state, push, sip, ssdp);

            rest.Start();
            sip.Start();
            mqtt.Start().Wait();
            ssdp.Start();
            Log($"gateway on 127.0.0.1: REST http://127.0.0.1:{settings.HttpPort}/api/v1 and https port {settings.HttpsPort}, SIP tcp {settings.SipPort}, " +
                $"MQTT {settings.MqttPort}, SSDP udp {settings.SsdpPort}, data {settings.DataDir}");
            Console.WriteLine("settings (options, or GATEWAY_* variables): " + settings.Describe());
            Console.WriteLine(Help);

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0) continue;
                var rest1 = words.Length > 1 ? string.Join(' ', words.Skip(1)) : null;
                try
                {
                    switch (words[0].ToLowerInvariant())
                    {
                        case "ring":
                            sip.Ring(words.Length > 1 ? words[1] : null, words.Length > 2 ? words[2] : null);
                            break;
                        case "hangup":
                            sip.Hangup();
                            break;
                        case "floorbell":
                            Log("floor bell rung");
                            push.Send("FLOOR_BELL", new Dictionary<string, string> { ["info-text"] = rest1 ?? "Someone is at your apartment door" });
                            break;
                        case "deliver":
                            int? delivererId = int.TryParse(rest1, out var d) ? d : null;
                            lock (state.Lock) delivererId ??= state.Deliverers.FirstOrDefault()?.Id;
                            rest.Deliver(delivererId, (Shipment.BoxSizeEnum)Random.Shared.Next(1, 6));
                            break;
                        case "news":
                            var message = state.AddMessage(rest1 ?? "News from your gateway", "Something new at " + DateTime.Now.ToString("HH:mm"), "info");
                            Log($"message {message.Id} added: {message.Title}");
                            push.SendStatus();
                            break;
                        case "set" when words.Length >= 3:
                            if (!mqtt.Set(words[1], string.Join(' ', words.Skip(2))).Result)
                                Log($"no component {words[1]}; known: {string.Join(", ", state.Components.Keys)}");
                            break;
                        case "state":
                            Console.WriteLine(sip.Registrations());
                            lock (state.Lock)
                            {
                                foreach (var call in state.CallLog)
                                    Console.WriteLine($"call {call.Id} {call.DateTime:HH:mm:ss} {call.Name} {call.Status} {call.AcceptedBy} {call.MediaPath}");
                                foreach (var shipment in state.Shipments)
                                    Console.WriteLine($"shipment {shipment.Id} {shipment.Status} box {shipment.BoxSize} PIN {shipment.RemovalPin}");
                                foreach (var component in state.Components)
                                    Console.WriteLine($"{component.Key} = {component.Value}");
                            }
                            break;
                        case "quit":
                        case "exit":
                            return;
                        default:
                            Console.WriteLine(Help);
                            break;
                    }
                }
                catch (Exception e)
                {
                    Log($"{words[0]} failed: {e.Message}");
                }
            }

            // Without a console (stdin closed) the gateway keeps serving until it is stopped.
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Prints a line on the console and keeps it in the log that /ipclient/log serves.</summary>
        public static void Log(string text)
        {
            var line = $"{DateTime.Now:HH:mm:ss.fff} {text}";
            lock (LogLock)
            {
                Console.WriteLine(line);
                if (_logFile != null) File.AppendAllText(_logFile, line + "\n");
            }
        }

        public static byte[] LogBytes()
        {
            lock (LogLock)
                return File.Exists(_logFile) ? File.ReadAllBytes(_logFile) : Array.Empty<byte>();
        }
    }
}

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
            "  news [title]          a news item on the news feed, a new message and a status push\n" +
            "  set <topic> <value>   change a smart-home value (topic path, e.g. house/kitchen/light ON)\n" +
            "  state                 registrations, calls, shipments, smart-home values\n" +
            "  quit";

        public static void Main(string[] args)
        {
            var settings = Settings.Load(args);
            var device = new Device(settings);
            var (state, push, sip, mqtt, rest) = (device.State, device.Push, device.Sip, device.Mqtt, device.Rest);
            Log($"gateway on 127.0.0.1: REST http://127.0.0.1:{settings.HttpPort}/api/v1 and https port {settings.HttpsPort}, SIP tcp {settings.SipPort} and TLS {settings.SipTlsPort}, " +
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
                            state.AddNews(rest1 ?? "News", "Something new at " + DateTime.Now.ToString("HH:mm"));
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

        /// <summary>Each line logged, as it is logged (the console of a gateway run in another program's process).</summary>
        public static event Action<string> Logged;

        /// <summary>Prints a line on the console and keeps it in the log that /ipclient/log serves.</summary>
        public static void Log(string text)
        {
            var line = $"{DateTime.Now:HH:mm:ss.fff} {text}";
            lock (LogLock)
            {
                Console.WriteLine(line);
                if (_logFile != null) File.AppendAllText(_logFile, line + "\n");
            }
            Logged?.Invoke(text);
        }

        internal static void LogTo(string file) => _logFile = file;

        public static byte[] LogBytes()
        {
            lock (LogLock)
                return File.Exists(_logFile) ? File.ReadAllBytes(_logFile) : Array.Empty<byte>();
        }
    }

    /// <summary>
    /// The gateway's parts, started on 127.0.0.1 as Main starts them (without the console);
    /// Dispose stops them, so another program can run the gateway in its own process.
    /// </summary>
    public sealed class Device : IDisposable
    {
        public Settings Settings { get; }
        public State State { get; }
        public Push Push { get; }
        public Sip Sip { get; }
        public Mqtt Mqtt { get; }
        public Ssdp Ssdp { get; }
        public Rest Rest { get; }

        public Device(Settings settings)
        {
            Settings = settings;
            Program.LogTo(Path.Combine(settings.DataDir, "gateway.log"));
            State = new State(settings);
            Push = new Push(settings, State);
            Sip = new Sip(settings, State, Push);
            Mqtt = new Mqtt(settings, State);
            Ssdp = new Ssdp(settings);
            Rest = new Rest(settings, State, Push, Sip, Ssdp);

            Rest.Start();
            Sip.Start();
            Mqtt.Start().Wait();
            Ssdp.Start();
        }

        public void Dispose()
        {
            Rest.Stop();
            Sip.Stop();
            Mqtt.Stop();
            Ssdp.Stop();
        }
    }
}

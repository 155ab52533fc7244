/*
 * Runs either as the host, which publishes a LicenceRemoteObject on a loopback TcpChannel and
 * answers its events from an in-memory dictionary, or as a plugin, which connects to that object
 * by port and invokes one LicenceRemoteObjectWrapper method, printing the result. The host
 * attaches a closure to each event, and the closures share the licences dictionary and an alarm
 * counter. It then marshals the object under a fixed URI, prints its URL and stays alive until a
 * line is read. The plugin side needs a host already running on the same port.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;

namespace Lorvolin.Bus.Asx.Logic.LicenceRemoteObject
{
    /// <summary>
    /// "host PORT [asr500]" publishes a LicenceRemoteObject over one dictionary of licence name to
    /// value; "PORT METHOD ARGS..." calls LicenceRemoteObjectWrapper.METHOD on it as a plugin does.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Both modes use this name: the host marshals under it and the plugin builds its URL from
        /// it, so the two must match.
        /// </summary>
        private const string _URI = "LicenceRemoteObject";
        public static void Main(string[] args)
        {
            // Any first argument other than host is taken as the port of a running host.
            if (args[0] == "host")
            {
                // int.Parse throws on a non-numeric port, and the ASR500 answer is true only when
                // a third argument is exactly asr500.
                Host(int.Parse(args[1]), args.Length > 2 && args[2] == "asr500");
            }
            else
            {
                Plugin(args[0], args[1], args.Skip(2).ToArray());
            }
        }
        private static void Host(int port, bool asr500)
        {
            IDictionary properties = new Hashtable { { "port", port }, { "bindTo", "127.0.0.1" }, { "machineName", "127.0.0.1" } };
            TcpChannel channel = new TcpChannel(properties, null, null);
            ChannelServices.RegisterChannel(channel, false);
            Dictionary<string, string> licences = new Dictionary<string, string>();
            int alarmRequests = 0;
            LicenceRemoteObject host = new LicenceRemoteObject();
            host.licenceReg += (pass, name, value, key, selectKey) =>
            {
                licences[name] = value;
                return true;
            };
            // TryGetValue sets value to null and returns false for a name that was never
            // registered.
            host.licenceRead += (string pass, string name, string key, ref string value, bool selectKey) => licences.TryGetValue(name, out value);
            host.licenceDelete += (pass, name, selectKey) => licences.Remove(name);
            host.licenceDeleteAll += (passC, passM, passI, keyI, passB) =>
            {
                licences.Clear();
                return true;
            };
            // The size is the sum of the value lengths, names not counted: values "ab" and "cde"
            // give 5.
            host.getTotalMemory += () => licences.Values.Sum(value => (long)value.Length);
            host.isUseASR500 += () => asr500;
            // Each request raises the counter and returns the new count boxed as object, so the
            // first call prints 1.
            host.requestUpdateAlarmLog += () => ++alarmRequests;
            // All plugin calls reach this one instance, so they all see the same dictionary.
            RemotingServices.Marshal(host, _URI);
            Console.WriteLine(channel.GetUrlsForUri(_URI)[0]);
            // Blocks so the process, and with it the published object, stays alive until Enter.
            Console.ReadLine();
        }
        private static void Plugin(string port, string method, string[] a)
        {
            ChannelServices.RegisterChannel(new TcpClientChannel(), false);
            // GetObject only builds a proxy, so a wrong port surfaces at the first wrapper call,
            // not here.
            LicenceRemoteObject msg = (LicenceRemoteObject)Activator.GetObject(typeof(LicenceRemoteObject), "tcp://127.0.0.1:" + port + "/" + _URI);
            switch (method)
            {
                case "Call":
                    Console.WriteLine(LicenceRemoteObjectWrapper.Call(msg, a[0], a[1], a[2], a[3], bool.Parse(a[4])));
                    break;
                case "ReadKey":
                    string value = null;
                    // value starts null and comes back holding what the host handler assigned,
                    // printed after the bool.
                    bool read = LicenceRemoteObjectWrapper.ReadKey(msg, a[0], a[1], a[2], ref value, bool.Parse(a[3]));
                    Console.WriteLine(read + " " + value);
                    break;
                case "DeleteKey":
                    Console.WriteLine(LicenceRemoteObjectWrapper.DeleteKey(msg, a[0], a[1], bool.Parse(a[2])));
                    break;
                case "DeleteKeyAll":
                    Console.WriteLine(LicenceRemoteObjectWrapper.DeleteKeyAll(msg, a[0], a[1], a[2], a[3], a[4]));
                    break;
                case "GetTotalMemory":
                    Console.WriteLine(LicenceRemoteObjectWrapper.GetTotalMemory(msg));
                    break;
                case "IsUseASR500":
                    Console.WriteLine(LicenceRemoteObjectWrapper.IsUseASR500(msg));
                    break;
                case "RequestUpdateAlarmLog":
                    Console.WriteLine(LicenceRemoteObjectWrapper.RequestUpdateAlarmLog(msg));
                    break;
                default:
                    throw new ArgumentException("unknown method: " + method);
            }
        }
    }
}

/*
 * Exercises LicenceRemoteObjectWrapper end to end across .NET Remoting. One TcpChannel on a
 * system-chosen loopback port is registered when the class is first used; each test builds a host
 * object, attaches handlers to its events, publishes it under a fresh URI and calls the wrapper on
 * the returned proxy. Handler closures record what arrived on the host side, so the assertions
 * check both argument passing and return values, including by-ref values, null results, retries
 * and the lease.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Remoting.Lifetime;
using Xunit;

namespace Lorvolin.Bus.Asx.Logic.LicenceRemoteObject
{
    /// <summary>
    /// Each test plays the host, publishing a LicenceRemoteObject on a TcpChannel, and the plugin,
    /// calling it through a remoting proxy and LicenceRemoteObjectWrapper only.
    /// </summary>
    public class LicenceRemoteObjectTests
    {
        /// <summary>
        /// A static field registers the channel once for every test in the class, rather than once
        /// per test instance.
        /// </summary>
        private static readonly TcpChannel _channel = Register();

        private static TcpChannel Register()
        {
            // Port 0 lets the system pick a free port; GetUrlsForUri later reports the port
            // actually used.
            IDictionary properties = new Hashtable { { "port", 0 }, { "bindTo", "127.0.0.1" }, { "machineName", "127.0.0.1" } };
            TcpChannel channel = new TcpChannel(properties, null, null);
            ChannelServices.RegisterChannel(channel, false);
            return channel;
        }

        private static LicenceRemoteObject Publish(LicenceRemoteObject host)
        {
            // A fresh GUID per publication keeps tests on the shared channel from reaching or
            // replacing each other's objects.
            string uri = Guid.NewGuid().ToString("N");
            RemotingServices.Marshal(host, uri);
            // The test gets a proxy through the channel rather than the host itself, so every call
            // crosses remoting as a plugin's would.
            return (LicenceRemoteObject)Activator.GetObject(typeof(LicenceRemoteObject), _channel.GetUrlsForUri(uri)[0]);
        }

        [Fact]
        public void CallPassesItsArgumentsAndReturnsTheHandlersResult()
        {
            LicenceRemoteObject host = new LicenceRemoteObject();
            string seen = null;
            host.licenceReg += (pass, name, value, key, selectKey) =>
            {
                seen = pass + "," + name + "," + value + "," + key + "," + selectKey;
                return true;
            };
            Assert.True(LicenceRemoteObjectWrapper.Call(Publish(host), "p", "n", "v", "k", true));
            // The order of the recorded fields shows each argument reached its matching parameter,
            // and the bool formats as True.
            Assert.Equal("p,n,v,k,True", seen);
        }

        [Fact]
        public void ReadKeyReturnsTheValueTheHandlerSets()
        {
            LicenceRemoteObject host = new LicenceRemoteObject();
            host.licenceRead += (string pass, string name, string key, ref string value, bool selectKey) =>
            {
                // Appending the incoming value shows the by-ref argument travels to the host as
                // well as back: "p", "n", "k", "v" and False give pnkvFalse.
                value = pass + name + key + value + selectKey;
                return true;
            };
            string read = "v";
            Assert.True(LicenceRemoteObjectWrapper.ReadKey(Publish(host), "p", "n", "k", ref read, false));
            Assert.Equal("pnkvFalse", read);
        }

        [Fact]
        public void DeleteKeyReturnsTheHandlersResult()
        {
            LicenceRemoteObject host = new LicenceRemoteObject();
            // Returns true only when all three arguments arrive as sent, so one assertion checks
            // both passing and the result.
            host.licenceDelete += (pass, name, selectKey) => pass == "p" && name == "n" && selectKey;
            Assert.True(LicenceRemoteObjectWrapper.DeleteKey(Publish(host), "p", "n", true));
        }

        [Fact]
        public void DeleteKeyAllPassesAllFivePasswordsAndKeys()
        {
            LicenceRemoteObject host = new LicenceRemoteObject();
            string seen = null;
            host.licenceDeleteAll += (passC, passM, passI, keyI, passB) =>
            {
                seen = passC + passM + passI + keyI + passB;
                return true;
            };
            Assert.True(LicenceRemoteObjectWrapper.DeleteKeyAll(Publish(host), "c", "m", "i", "k", "b"));
            Assert.Equal("cmikb", seen);
        }

        [Fact]
        public void GetTotalMemoryReturnsTheHandlersSize()
        {
            LicenceRemoteObject host = new LicenceRemoteObject();
            // Five billion exceeds the int range, so this checks the size survives as a full long.
            host.getTotalMemory += () => 5000000000L;
            Assert.Equal(5000000000L, LicenceRemoteObjectWrapper.GetTotalMemory(Publish(host)));
        }

        [Fact]
        public void IsUseASR500ReturnsTheHandlersAnswer()
        {
            LicenceRemoteObject host = new LicenceRemoteObject();
            host.isUseASR500 += () => true;
            Assert.True(LicenceRemoteObjectWrapper.IsUseASR500(Publish(host)));
        }

        [Fact]
        public void RequestUpdateAlarmLogReturnsTheHandlersObjectNullIncluded()
        {
            LicenceRemoteObject host = new LicenceRemoteObject();
            object answer = "log";
            // The lambda reads answer on each call, so setting it to null later changes the next
            // result without republishing.
            host.requestUpdateAlarmLog += () => answer;
            LicenceRemoteObject plugin = Publish(host);
            Assert.Equal("log", LicenceRemoteObjectWrapper.RequestUpdateAlarmLog(plugin));
            answer = null;
            Assert.Null(LicenceRemoteObjectWrapper.RequestUpdateAlarmLog(plugin));
        }

        [Fact]
        public void FailuresAreRetriedAndTheTenthIsRethrown()
        {
            LicenceRemoteObject host = new LicenceRemoteObject();
            int calls = 0;
            host.isUseASR500 += () =>
            {
                // Throws on calls 1 and 2 and succeeds on call 3; calls equal to 3 shows the
                // wrapper retried instead of failing at once.
                if (++calls < 3)
                {
                    throw new InvalidOperationException("transient");
                }
                return true;
            };
            LicenceRemoteObject plugin = Publish(host);
            Assert.True(LicenceRemoteObjectWrapper.IsUseASR500(plugin));
            Assert.Equal(3, calls);

            // No handler on getTotalMemory: ten attempts, nine sleeps of 100 ms, then the rethrow.
            Stopwatch watch = Stopwatch.StartNew();
            // With no subscriber, the test expects a NullReferenceException to come back to the
            // caller.
            Assert.Throws<NullReferenceException>(() => LicenceRemoteObjectWrapper.GetTotalMemory(plugin));
            // The 900 ms lower bound follows from those sleeps; 10000 only caps a hang on a slow
            // machine.
            Assert.InRange(watch.ElapsedMilliseconds, 900, 10000);
        }

        [Fact]
        public void TheLeaseIsInfinite()
        {
            // Called directly on a new object, without remoting, to inspect the lease it would
            // get.
            ILease lease = (ILease)new LicenceRemoteObject().InitializeLifetimeService();
            // In .NET Remoting a zero InitialLeaseTime means the lease never expires, so an idle
            // published host is not disconnected.
            Assert.Equal(TimeSpan.Zero, lease.InitialLeaseTime);
        }
    }
}

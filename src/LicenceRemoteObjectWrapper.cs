/*
 * Gives each LicenceRemoteObject method a static counterpart that calls it with retries. Every
 * method runs the same loop: up to ten attempts, each made under one lock shared by all methods,
 * so at most one remote call from this process is in flight at a time. After a failed attempt, the
 * exception is logged and the method waits before retrying. The tenth failure is rethrown to the
 * caller.
 */
using ASM300PluginSDK.ApLogLib;
using System;
using System.Runtime.Remoting;
using System.Threading;

namespace Lorvolin.Bus.Asx.Logic.LicenceRemoteObject
{
    public static class LicenceRemoteObjectWrapper
    {
        /// <summary>
        /// A single lock object for all seven methods, so a ReadKey call and a DeleteKey call from
        /// different threads also run one after the other.
        /// </summary>
        private static object _lock = new object();
        /// <summary>
        /// The pause in milliseconds between attempts. With nine pauses before the final try, a
        /// call that keeps failing spends about 900 ms sleeping before it throws.
        /// </summary>
        private const int _WAIT = 100;
        public static bool Call(LicenceRemoteObject msg, string pass, string name, string value, string key, bool selectKey)
        {
            // Attempts run with i = 0 to 9. A successful return leaves the loop at once; only
            // exceptions lead to another pass.
            for (int i = 0; i < 10; i++)
            {
                try
                {
                    // The lock is released when the exception leaves this block. That means the
                    // Sleep below runs without holding it, and other threads can get through while
                    // this one waits.
                    lock (_lock)
                    {
                        return msg.Call(pass, name, value, key, selectKey);
                    }
                }
                catch (Exception ex)
                {
                    APLog.PrintEx("ASM300", APLog.LogLevel.Error, "ex=" + ex);
                    // On the last attempt (i = 9), the exception goes to the caller instead of
                    // being retried.
                    if (i >= 9 ) throw ex; // 最終施行
                    Thread.Sleep(_WAIT);
                }

            }
            return false;
        }
        /// <summary>
        /// The ref value is passed through to the remote ReadKey, so the caller sees the value from
        /// whichever attempt succeeded.
        /// </summary>
        public static bool ReadKey(LicenceRemoteObject msg, string pass, string name, string key, ref String value, bool selectKey)
        {
            for (int i = 0; i < 10; i++)
            {
                try
                {
                    lock (_lock)
                    {
                        return msg.ReadKey(pass, name, key, ref value, selectKey);
                    }
                }
                catch (Exception ex)
                {
                    // Failures of this method are logged at Info level, while the other methods
                    // use Error.
                    APLog.PrintEx("ASM300", APLog.LogLevel.Info, "ex=" + ex);
                    if (i >= 9) throw ex; // 最終施行
                    Thread.Sleep(_WAIT);
                }

            }
            return false;
        }
        public static bool DeleteKey(LicenceRemoteObject msg, string pass, string name, bool selectKey)
        {
            for (int i = 0; i < 10; i++)
            {
                try
                {
                    lock (_lock)
                    {
                        return msg.DeleteKey(pass, name, selectKey);
                    }
                }
                catch (Exception ex)
                {
                    APLog.PrintEx("ASM300", APLog.LogLevel.Error, "ex=" + ex);
                    if (i >= 9) throw ex; // 最終施行
                    Thread.Sleep(_WAIT);
                }

            }
            return false;
        }
        /// <summary>
        /// Passes all five arguments in order to the remote DeleteKeyAll, with the same retry and
        /// locking behaviour as the single-key methods.
        /// </summary>
        public static bool DeleteKeyAll(LicenceRemoteObject msg, string passC, string passM, string passI, string keyI, string passB)
        {
            for (int i = 0; i < 10; i++)
            {
                try
                {
                    lock (_lock)
                    {
                        return msg.DeleteKeyAll(passC, passM, passI, keyI, passB);
                    }
                }
                catch (Exception ex)
                {
                    APLog.PrintEx("ASM300", APLog.LogLevel.Error, "ex=" + ex);
                    if (i >= 9) throw ex; // 最終施行
                    Thread.Sleep(_WAIT);
                }

            }
            return false;
        }
        /// <summary>
        /// Returns the remote total size unchanged. The -1 after the loop is only a fallback value
        /// typed to match the long return.
        /// </summary>
        public static long GetTotalMemory(LicenceRemoteObject msg)
        {
            for (int i = 0; i < 10; i++)
            {
                try
                {
                    lock (_lock)
                    {
                        return msg.GetTotalMemory();
                    }
                }
                catch (Exception ex)
                {
                    APLog.PrintEx("ASM300", APLog.LogLevel.Error, "ex=" + ex);
                    if (i >= 9) throw ex; // 最終施行
                    Thread.Sleep(_WAIT);
                }

            }
            return -1;
        }
        public static bool IsUseASR500(LicenceRemoteObject msg)
        {
            for (int i = 0; i < 10; i++)
            {
                try
                {
                    lock (_lock)
                    {
                        return msg.IsUseASR500();
                    }
                }
                catch (Exception ex)
                {
                    APLog.PrintEx("ASM300", APLog.LogLevel.Error, "ex=" + ex);
                    if (i >= 9) throw ex; // 最終施行
                    Thread.Sleep(_WAIT);
                }

            }
            return false;
        }
        /// <summary>
        /// Returns the handler's object as is. The null after the loop is the fallback counterpart
        /// of false and -1 in the other methods.
        /// </summary>
        public static object RequestUpdateAlarmLog(LicenceRemoteObject msg)
        {
            for (int i = 0; i < 10; i++)
            {
                try
                {
                    lock (_lock)
                    {
                        return msg.RequestUpdateAlarmLog();
                    }
                }
                catch (Exception ex)
                {
                    APLog.PrintEx("ASM300", APLog.LogLevel.Error, "ex=" + ex);
                    if (i >= 9) throw ex; // 最終施行
                    Thread.Sleep(_WAIT);
                }

            }
            return null;
        }
    }
}

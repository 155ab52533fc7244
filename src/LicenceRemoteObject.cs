/*
 * Exposes license register, read and delete operations, a shared-area size query, an ASR500 check
 * and an alarm-log update request as a remotable object, but does none of the work itself. Each
 * public method just raises its matching event, so the process that hosts the object must
 * subscribe handlers first. The caller gets back whatever value the handler returns.
 */
using System;
using System.Runtime.Remoting.Lifetime;
namespace Lorvolin.Bus.Asx.Logic.LicenceRemoteObject
{
    public class LicenceRemoteObject : MarshalByRefObject
    {
        /// <summary>
        /// Setting the initial lease time to zero gives the object an infinite lease. Without it,
        /// the remoting infrastructure would disconnect the object once the default lease expired,
        /// and later remote calls would fail.
        /// </summary>
        public override Object InitializeLifetimeService()
        {
            ILease lease = (ILease)base.InitializeLifetimeService();
            // Lease properties can only be changed while the lease is still in its Initial state;
            // once it is active, setting them throws.
            if (lease.CurrentState == LeaseState.Initial)
            {
                lease.InitialLeaseTime = TimeSpan.Zero;
            }
            return lease;
        }
        #region "ライセンス登録メソッド"
        public delegate bool CallHandler(string pass, string name, string value, string key, bool selectKey);
        public event CallHandler licenceReg;
        /// <summary>
        /// Invokes the licenceReg event directly. If no handler is attached, the event is null and
        /// this throws NullReferenceException. If several handlers are attached, only the last
        /// one's return value comes back.
        /// </summary>
        public bool Call(string pass, string name, string value, string key, bool selectKey)
        {
            return this.licenceReg(pass, name, value, key, selectKey);
        }
        #endregion
        #region "ライセンス参照メソッド"
        public delegate bool ReadHandler(string pass, string name, string key, ref string value, bool selectKey);
        public event ReadHandler licenceRead;
        /// <summary>
        /// The ref parameter lets the licenceRead handler write the value it reads back into the
        /// caller's variable.
        /// </summary>
        public bool ReadKey(string pass, string name, string key, ref string value, bool selectKey)
        {
            return this.licenceRead(pass, name, key, ref value, selectKey);
        }
        #endregion
        #region "ライセンス削除メソッド"
        public delegate bool DeleteHandler(string pass, string name, bool selectKey);
        public event DeleteHandler licenceDelete;
        public bool DeleteKey(string pass, string name, bool selectKey)
        {
            return this.licenceDelete(pass, name, selectKey);
        }
        #endregion
        #region "ライセンス削除メソッド(一括)"
        public delegate bool DeleteAllHandler(string passC, string passM, string passI, string keyI, string passB);
        public event DeleteAllHandler licenceDeleteAll;
        public bool DeleteKeyAll(string passC, string passM, string passI, string keyI, string passB)
        {
            return this.licenceDeleteAll(passC, passM, passI, keyI, passB);
        }
        #endregion
        #region "Data共有エリアのトータルサイズ取得メソッド"
        public delegate long GetTotalMemoryHandler();
        public event GetTotalMemoryHandler getTotalMemory;
        public long GetTotalMemory()
        {
            return this.getTotalMemory();
        }
        #endregion
        #region "ASR500判定メソッド"
        public delegate bool IsUseASR500Handler();
        public event IsUseASR500Handler isUseASR500;
        public bool IsUseASR500()
        {
            return this.isUseASR500();
        }
        #endregion
        #region "アラーム記憶更新メソッド"
        public delegate object RequestUpdateAlarmLogHandler();
        public event RequestUpdateAlarmLogHandler requestUpdateAlarmLog;
        public object RequestUpdateAlarmLog()
        {
            return this.requestUpdateAlarmLog();
        }
        #endregion
    }
}

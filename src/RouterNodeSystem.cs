/*
 * Manages a router node's per-second limit on outer messages, and resets its connection state on
 * awake and on destroy.
 */
using System.Collections.Concurrent;
using MongoDB.Bson;

namespace ET.Server
{
    [FriendOf(typeof(RouterNode))]
    public static class RouterNodeSystem 
	{
        /// <summary>
        /// Allows up to 1000 calls per window, and the window restarts only when more than 1000 ms
        /// have passed since LastCheckTime. So with the window opened at t=0, the 1001st call
        /// returns false, and at t=1001 the count restarts at 1.
        /// </summary>
        public static bool CheckOuterCount(this RouterNode self, long timeNow)
        {
            // A zero LastCheckTime marks the first call, which opens the window at timeNow.
            if (self.LastCheckTime == 0)
            {
                self.LastCheckTime = timeNow;
            }

            if (timeNow - self.LastCheckTime > 1000)
            {
                self.LimitCountPerSecond = 0;
                self.LastCheckTime = timeNow;
            }

            if (++self.LimitCountPerSecond > 1000)
            {
                return false;
            }

            return true;
        }
        
		[ObjectSystem]
		public class RouterNodeAwakeSystem : AwakeSystem<RouterNode>
		{
			protected override void Awake(RouterNode self)
            {
                // Both receive times start at the awake time, and the endpoints and counters start
                // empty.
                long timeNow = TimeHelper.ServerNow();
                self.LastRecvInnerTime = timeNow;
                self.LastRecvOuterTime = timeNow;
                self.OuterIpEndPoint = null;
                self.InnerIpEndPoint = null;
                self.RouterSyncCount = 0;
                self.OuterConn = 0;
                self.InnerConn = 0;
            }
		}
	
		[ObjectSystem]
		public class RouterNodeDestroySystem: DestroySystem<RouterNode>
		{
			protected override void Destroy(RouterNode self)
            {
                self.OuterConn = 0;
                self.InnerConn = 0;
                self.LastRecvInnerTime = 0;
                self.LastRecvOuterTime = 0;
                self.OuterIpEndPoint = null;
                self.InnerIpEndPoint = null;
                self.InnerAddress = null;
                self.RouterSyncCount = 0;
                self.SyncCount = 0;
            }
        }
}
}

/*
 * Extension that closes a Session after a one-second delay and does nothing for a session that is
 * null or already disposed.
 */
using System;

namespace ET.Server
{
    public static class DisconnectHelper
    {
        /// <summary>
        /// 断开Session连接
        /// </summary>
        /// <param name="self"></param>
        public static async ETTask Disconnect(this Session self)
        {
            if (self == null || self.IsDisposed)
            {
                return;
            }
            
            long instanceId = self.InstanceId;
            await TimerComponent.Instance.WaitAsync(1000);
            // InstanceId is compared with the value captured before the wait. If it changed, this
            // entity is no longer the instance seen before the delay, so it is left alone.
            if (self.InstanceId != instanceId)
            {
                return;
            }
            
            self.Dispose();
        }
        
    }
}

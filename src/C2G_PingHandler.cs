/*
 * Answers a ping with the server's current time. When the session has the heartbeat component
 * added at login, it also refreshes the last-heartbeat time in client-clock seconds. Sessions
 * without one still get a reply.
 */
using System;

namespace ET.Server
{
    [MessageHandler(SceneType.Map)]
    public class C2G_PingHandler : AMRpcHandler<C2G_Ping, G2C_Ping>
    {
        protected override async ETTask Run(Session session, C2G_Ping request, G2C_Ping response, Action reply)
        {
            if (session.GetComponent<HeartBeatComponent>() != null)
            {
                //更新最后心跳时间
                session.GetComponent<HeartBeatComponent>().CurrentTime = TimeHelper.ClientNowSeconds();
            }
            response.Time = TimeHelper.ServerNow();
            reply();
            await ETTask.CompletedTask;
        }
    }
}

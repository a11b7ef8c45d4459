/*
 * Realm-scene RPC handler for client login. It disposes sessions that are not in the realm scene.
 * It refuses a repeat login on a session that already carries a lock component and requires a
 * non-empty room id. It then replies with the room id as the token and the outer address of each
 * game server in the session's zone.
 */
using System;
using System.Collections.Generic;

namespace ET.Server
{
    [MessageHandler(SceneType.Realm)]
    public class C2R_LoginHandler : AMRpcHandler<C2R_Login, R2C_Login>
    {
        protected override async ETTask Run(Session session, C2R_Login request, R2C_Login response, Action reply)
        {
            // 必须是realmscene
            if (session.DomainScene().SceneType != SceneType.Realm)
            {
                Log.Debug($"请求的Scene错误...SceneType={session.DomainScene().SceneType}");
                session.Dispose();
                return;
            }
			
            // A session that still holds the lock has already started a login, so it gets error
            // 200006. On success the lock stays attached.
            if (session.GetComponent<SessionLockComponent>() != null)
            {
                response.Error = 200006;
                reply();
                return;
            }

            session.AddComponent<SessionLockComponent>();

            #region BBServer

            // 生成玩家会话的ID
            if (string.IsNullOrEmpty(request.RoomId))
            {
                Log.Debug("直播间id为空");
                // The lock is released before replying so the client can retry on this session
                // with a valid room id.
                session.RemoveComponent<SessionLockComponent>();
                response.Error = 200024;
                reply();
                return;
            }
            // The room id is passed back unchanged as the token.
            string sessionId = request.RoomId; 

            List<StartSceneConfig> games = RealmGateAddressHelper.GetAllGame(session.DomainZone());

            #endregion

            // outer返回的地址，客户端收到消息后再去连接这个地址
            if (games != null && games.Count > 0)
            {
                // Address stays unset when the zone has no game configs.
                response.Address = new List<string>();
                foreach (var game in games)
                {
                    response.Address.Add(game.InnerIPOutPort.ToString());
                }
            }

            response.Token = sessionId;
            reply();
			
            await ETTask.CompletedTask;
        }
    }
}

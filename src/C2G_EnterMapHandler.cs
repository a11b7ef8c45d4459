/*
 * Handles a client's request to enter the map its player is already bound to. Requests that reach
 * a non-Map scene have their session disposed with no reply. Otherwise the player is taken from
 * the session's SessionPlayerComponent and any failure is answered with an error code. On success
 * the map's enter request runs first, then the map event component's entered hook, and the reply
 * carries the map's instance id.
 */
using System;


namespace ET.Server
{
    [MessageHandler(SceneType.Map)]
    public class C2G_EnterMapHandler : AMRpcHandler<C2G_EnterMap, G2C_EnterMap>
    {
        protected override async ETTask Run(Session session, C2G_EnterMap request, G2C_EnterMap response, Action reply)
        {
            if (SceneHelper.DomainScene(session).SceneType != SceneType.Map)
            {
                Log.Debug($"Game 请求的Scene错误...SceneType={SceneHelper.DomainScene(session).SceneType}");
                session.Dispose();
                return;
            }

            // The accept-timeout component is dropped only after the scene check passes, so a
            // session from the wrong scene is disposed instead.
            session.RemoveComponent<SessionAcceptTimeoutComponent>();
            WNPlayer player = session.GetComponent<SessionPlayerComponent>().GetMyPlayer();
            if (player == null)
            {
                Log.Debug($"操作错误, player is null");
                response.Error = ErrorCode.ERR_PlayerNotExist;
                reply();
                return;
            }
            Log.Info($"玩家请求进入场景: playerId={PlayerSystem.GetId(player)}, instanceId={request.InstanceId}");

			Map map = player.Map;
            // A positive InstanceId that differs from the player's current map is refused as a
            // cross-map failure. An InstanceId of zero or less skips this check and accepts
            // whichever map the player holds.
            if (request.InstanceId > 0 && map != null && map.Id != request.InstanceId)
            {
                Log.Debug($"连续切图吗? playerId={PlayerSystem.GetId(player)}, name={PlayerSystem.GetName(player)}, mapId={map.MapId}, map.InstanceId={map.Id}, request.InstanceId={request.InstanceId}");
                response.Error = ErrorCode.ERR_CrossFail;
                reply();
                return;
            }
            if (map == null)
            {
                Log.Debug($"进入场景出错, 场景不存在...playerId={PlayerSystem.GetId(player)}, instanceId={request.InstanceId}");
                response.Error = ErrorCode.ERR_EnterMapFail;
                reply();
                return;
            }
            MapSystem.PlayerEnterRequest(map, player);
            MapEventComponentSystem.OnPlayerEntered(map.GetComponent<MapEventComponent>(), player);
            response.MapInstanceId = player.Map.Id;

            reply();
            await ETTask.CompletedTask;
        }
    }
}

/*
 * Binds a session to the player it logged in as and places that player on a map. The request id
 * must match the PlayerInfo held on the session. A registered player object is reattached to the
 * new session, or else one is created. After the login hooks run, the response carries the
 * player's data with the area, instance and map ids.
 */
using System;

namespace ET.Server
{
    [MessageHandler(SceneType.Map)]
    public class C2G_BindPlayerHandler : AMRpcHandler<C2G_BindPlayer, G2C_BindPlayer>
    {
        protected override async ETTask Run(Session session, C2G_BindPlayer request, G2C_BindPlayer response, Action reply)
        {
            if (string.IsNullOrEmpty(request.PlayerId.ToString().Trim()))
            {
                Log.Debug($"参数错误,角色id为空");
                response.Error = ErrorCode.ERR_GameArgsError;
                reply();
                return;
            }

            PlayerInfo info = session.GetComponent<SessionPlayerComponent>().PlayerInfo;
            if (info == null || request.PlayerId != info.Id)
            {
                Log.Debug($"参数错误,角色id错误");
                response.Error = ErrorCode.ERR_GameArgsError;
                reply();
                return;
            }

            Scene scene = session.DomainScene();
            WNPlayer player = scene.GetComponent<GamePlayerComponent>().Get(request.PlayerId);
            // An already registered player is reused, and only its Session is replaced.
            if (player != null)
            {
                player.Session = session;
            }
            else
            {
                player = await PlayerFactory.CreatePlayer(session, info);

            }
            // A positive request id is stored as it is, and a zero or negative id falls back to
            // player.GetId().
            session.GetComponent<SessionPlayerComponent>().BindPlayerId(request.PlayerId > 0 ? request.PlayerId : player.GetId());

            // The player is dispatched to a map before OnLogin and the map's login event run, and
            // the response reads that map's ids.
            var map = MapHelper.BindPlayerDispatch(player);
            var prop = map.Prop;
            player.OnLogin();
            map.GetComponent<MapEventComponent>().OnPlayerLogin(player);

            response.Player = PlayerHelper.PlayerInfoToProto(player);
            response.Player.areaId = prop.TemplateID;
            response.Player.instanceId = map.Id;
            response.Player.mapId = map.MapId;
            reply();
        }
    }
}

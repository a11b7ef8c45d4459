/*
 * Handles a map-scene request to place one monster unit for the session's player. The request is
 * checked for scene type, a bound player, and a valid unit id and force. It then becomes a
 * MonsterUnit that is added to the player's map, and the returned object id and the requested unit
 * id are recorded on that map under the player's data id.
 */
using System;
using System.Text.Json;

// 添加单位
namespace ET.Server
{
    [MessageHandler(SceneType.Map)]
    public class C2G_AddUnitsToMapHandler : AMRpcHandler<C2G_AddUnitsToMap, G2C_AddUnitsToMap>
    {
        protected override async ETTask Run(Session session, C2G_AddUnitsToMap request, G2C_AddUnitsToMap response, Action reply)
        {
            // A wrong scene closes the session without calling reply, so the client gets no
            // response.
            if (session.DomainScene().SceneType != SceneType.Map)
            {
                Log.Debug($"Game 请求的Scene错误...SceneType={session.DomainScene().SceneType}");
                session.Dispose();
                return;
            }
            session.RemoveComponent<SessionAcceptTimeoutComponent>();

            // 玩家通过会话找到玩家对象
            WNPlayer player = session.GetComponent<SessionPlayerComponent>().GetMyPlayer();
            if (player == null)
            {
                Log.Debug($"操作错误, player is null");
                response.Error = ErrorCode.ERR_NotFoundPlayerError;
                reply();
                return;
            }

            // A positive UnitId with a Force from 0 to 3 is accepted, so UnitId 7 with Force 4 is
            // rejected.
            if (!(request.UnitId > 0 && request.Force >= 0) || request.Force > 3)
            {
                Log.Debug($"参数错误...unitId={request.UnitId}, force={request.Force}");
                response.Error = ErrorCode.ERR_GameArgsError;
                reply();
                return;
            }

            var unit = new Struct.MonsterUnit();
            unit.id = request.UnitId;
            unit.force = request.Force;
            // When a flag is given, x and y are not copied from the request.
            if (!string.IsNullOrEmpty(request.Flag))
            {
                unit.flag = request.Flag;
            } else
            {
                unit.x = request.X;
                unit.y = request.Y;
            }
            unit.autoGuard = true;
            var objId = await MapSystem.AddUnits(player.Map, unit, true);
            var playerId = player.GetComponent<PlayerDataComponent>().Data.Id.ToString();
            MapSystem.AddUnitObjId(player.Map, playerId, objId);
            MapSystem.AddUnitPlayer(player.Map, playerId, request.UnitId);
            reply();
        }
    }
}

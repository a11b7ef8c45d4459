/*
 * Spawns a unit for a viewer in a room's map. It picks one of four template ids at random and
 * places the unit at the map's current "x;y" position with force 1 and auto guard. The unit's
 * object id and template are recorded under the request's openId.
 */
using System;

namespace ET.Server
{
	[ActorMessageHandler(SceneType.Map)]
	public class R2G_AddUnitsToMapHandler : AMActorHandler<Scene, R2G_AddUnitsToMap>
	{
		protected override async ETTask Run(Scene scene, R2G_AddUnitsToMap request)
		{
            // Every template here ends in 1, the level digit that R2G_AddLevelHandler later
            // replaces.
            int[] units = new int[] { 101,111,121,131};
			//随机其中一个
			int templateId =RandomGenerator.RandomArray(units);
            var map = scene.GetComponent<GameMapComponent>().GetMapByRoomId(request.RoomId);
            if (map == null)
            {
                Log.Debug($"未找到房间...");
                return;
            }
			string[] pos= MapSystem.GetCurXY(map).Split(";");
			Struct.MonsterUnit unit = new Struct.MonsterUnit();
			unit.id = templateId;
			unit.force=1;
			unit.x=int.Parse(pos[0]);
			unit.y=int.Parse(pos[1]);
			unit.autoGuard = true;
			int objId = await MapSystem.AddUnits(map, unit, true);
			MapSystem.AddUnitObjId(map, request.OpenId, objId);
			MapSystem.AddUnitPlayer(map, request.OpenId,  templateId);
            await ETTask.CompletedTask;
		}
    }
}

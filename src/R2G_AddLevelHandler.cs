/*
 * Levels up a viewer's unit in a room from the likes it accumulates. The map is found by room id
 * and the request's likes are added to the openId's running total. A level from 1 to 3 is derived
 * from that total. When the level changes the template id, the old unit is removed and the new
 * template is spawned at the map's current position, with its object id and template recorded.
 */
using System;


namespace ET.Server
{
	[ActorMessageHandler(SceneType.Map)]
	public class R2G_AddLevelHandler : AMActorHandler<Scene, R2G_AddLevel>
	{
		protected override async ETTask Run(Scene scene, R2G_AddLevel request)
		{
			var map = scene.GetComponent<GameMapComponent>().GetMapByRoomId(request.RoomId);
            if (map == null)
            {
                Log.Debug($"未找到房间...roomId={request.RoomId}");
                return;
            }

            // A template id of 0 means this openId has no unit, and its likes are not counted.
            if (MapSystem.GetUnitTemplateId(map, request.OpenId) == 0)
            {
                Log.Debug($"未找到单位玩家数据...openId={request.OpenId}");
                return;
            }
            int totalLikes = 0;
            //累加点赞总数
            if (map.UnitPlayerLikes.TryGetValue(request.OpenId, out var likes))
			{
				totalLikes = likes + request.Likes;
				map.UnitPlayerLikes[request.OpenId] = totalLikes;
			}
			else
			{
				totalLikes = request.Likes;
				map.UnitPlayerLikes.Add(request.OpenId, totalLikes);
			}

			// 计算等级
			int minLevel = 1;
			int maxLevel = 3;
			int level = minLevel;
			// Each full 10 likes raises the level by one, capped at 3: 9 likes gives 1, 15 gives 2
			// and 37 gives 3.
			int count = totalLikes / 10;
			for (int i = 0; i < count; i++)
			{
				if (++level > maxLevel)
				{
					level = maxLevel;
					break;
				}
			}
			//加级
			int curUnitTemplateId = MapSystem.GetUnitTemplateId(map, request.OpenId);
			// The level replaces the last decimal digit: template 111 at level 2 becomes 112,
			// while 121 at level 1 stays unchanged and nothing is respawned.
			int unitTemplateId = (curUnitTemplateId / 10) * 10 + level;
			if (curUnitTemplateId != unitTemplateId)
			{
				//删除旧单位
				int oldobjId= MapSystem.GetUnitObjId(map, request.OpenId);
				await MapSystem.RemovePointUnit(map, oldobjId);
				//创建新单位
				string[] pos= MapSystem.GetCurXY(map).Split(";");
				Struct.MonsterUnit unit = new Struct.MonsterUnit();
				unit.id = unitTemplateId;
				unit.force=1;
				unit.x=int.Parse(pos[0]);
				unit.y=int.Parse(pos[1]);
				unit.autoGuard = true;
				int objId = await MapSystem.AddUnits(map, unit, true);
				MapSystem.AddUnitObjId(map, request.OpenId, objId);
				MapSystem.AddUnitPlayer(map, request.OpenId,  unitTemplateId);
			}
			await ETTask.CompletedTask;
        }
	}
}

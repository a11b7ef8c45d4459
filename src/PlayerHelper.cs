/*
 * Converts player data into network message objects: PlayerBasic is built directly from PlayerInfo
 * fields, and Player is built from a WNPlayer through PlayerSystem getters.
 */
using ET;

namespace ET.Server
{
	public static class PlayerHelper
	{
		public static PlayerBasic PlayerInfoToPlayerBasicProto(PlayerInfo playerInfo)
		{
			return new PlayerBasic()
			{
				id = playerInfo.Id, 
				roomId = playerInfo.RoomId, 
				name = playerInfo.Name,
				level = playerInfo.Level,
				exp = playerInfo.Exp
			};
		}
		
		public static Player PlayerInfoToProto(WNPlayer player)
		{
			// Only id, roomId, name, level, exp and gold come from the player. vip, hp, mp,
			// fightPower, diamond and energy are fixed constants.
			return new Player()
			{
				id = PlayerSystem.GetId(player), 
				roomId = PlayerSystem.GetRoomId(player), 
				name = PlayerSystem.GetName(player),
				level = PlayerSystem.GetLevel(player),
				exp = PlayerSystem.GetExp(player),
				vip = 0,
				hp = 1000,
				mp = 0,
				fightPower = 5L,
				gold = PlayerSystem.GetGold(player),
				diamond = 77L,
				energy = 0,
			};
		}
	}
}

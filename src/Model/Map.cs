/*
 * Holds one map instance's state: its config row, battle-server id, game-over flag, players by id,
 * dead unit ids and three string-to-int lookups.
 */
namespace ET.Server
{
    public class Map : Entity
    {
        public long createTime;
        public int LogicServerId;
        public int MapId;
        public MapConfig Prop;
        public int Type;
        public Dictionary<string, int> UnitPlayers;
        public Dictionary<string, int> UnitObjIds;
        public Dictionary<string, int> UnitPlayerLikes;
        public Dictionary<long, WNPlayer> Players = new();
        public string BattleServerId;
        public bool IsGameOver;
        public List<int> DeadUnits = new();
    }
}

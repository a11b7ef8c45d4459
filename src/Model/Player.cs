/*
 * Declares the per-player entities. WNPlayer ties a player to its map, session, force and actor
 * id, and PlayerInfo holds profile data. PlayerMapInfo keeps three positions: current, history and
 * born. Two plain classes carry a position snapshot and an area target.
 */
namespace ET.Server
{
    public class WNPlayer : Entity
    {
        public Map Map;
        public Session Session;
        public int Force;
        public int BornType;
        public int EnterState;
        public bool ReadyFirst;
        public CharacterConfig BasicProp;
        public long GameSessionActorId;
    }

    public class PlayerInfo : Entity
    {
        public string RoomId;
        public string Name;
        public int Sex;
        public int Pro;
        public int Level;
        public long Exp;
        public long Gold;
        public int PlayerType;
        public int LogicServerId;
    }

    public class PlayerMapInfo : Entity
    {
        public int mapId;
        public long mapInstanceId;
        public float x;
        public float y;
        public float direction;
        public int hp;
        public int mp;
        public bool ready;
        public int historyMapId;
        /// <summary>
        /// Each position group has its own map id and instance id. The history group has a
        /// direction, but the born group has none.
        /// </summary>
        public long historyMapInstanceId;
        public float historyX;
        public float historyY;
        public float historyDirection;
        public int bornMapId;
        public long bornMapInstanceId;
        public float bornX;
        public float bornY;
    }

    public class PlayerSkillInfo : Entity
    {
        public List<Struct.PlayerSkillBaseData> Skills;
    }

    public class GetPlayerData
    {
        public float x;
        public float y;
        public float direction;
        public int hp;
        public int mp;
    }

    public class AreaData
    {
        public int areaId;
        public long instanceId;
        public float targetX;
        public float targetY;

        /// <summary>
        /// targetX and targetY are not set here, so they start at 0.
        /// </summary>
        public AreaData(int areaId, long instanceId)
        {
            this.areaId = areaId;
            this.instanceId = instanceId;
        }
    }
}

/*
 * Declares the data-only entity components carried by a game server scene and by its players, maps
 * and sessions. The only logic is the heartbeat system, which records the time in seconds when the
 * component is added with a session. Players are reachable by id through GamePlayerComponent, and
 * maps by id through GameMapComponent. Each per-player component holds a back-reference to its
 * WNPlayer.
 */
namespace ET.Server
{
    public class GameMapComponent : Entity
    {
        /// <summary>
        /// A static slot reachable from anywhere; it stays null until some code assigns it.
        /// </summary>
        public static GameMapComponent Instance;
        public Dictionary<long, Map> allMaps = new();
        public Dictionary<long, long> rooms = new();
    }

    public class GamePlayerComponent : Entity
    {
        public Dictionary<long, WNPlayer> idPlayers = new();
    }

    public class GameTokenInfoComponent : Entity
    {
        public Dictionary<string, long> tokenInfo = new();
    }

    public class UserSessionComponent : Entity
    {
        public Dictionary<long, long> UserSession = new();
    }

    public class SessionPlayerComponent : Entity
    {
        public string RoomId;
        public long PlayerId;
        public PlayerInfo PlayerInfo;
    }

    public class PlayerDataComponent : Entity
    {
        public WNPlayer Player;
        public PlayerInfo Data;
    }

    public class PlayerTempDataComponent : Entity
    {
        public WNPlayer Player;
        public PlayerMapInfo MapData;
    }

    public class PlayerSkillComponent : Entity
    {
        public WNPlayer Player;
        public PlayerSkillInfo Data;
        public List<Struct.SkillInfo> ToJson4BattleServerSkills;
    }

    public class PlayerMoneyComponent : Entity
    {
        public WNPlayer Player;
    }

    public class PlayerBtlComponent : Entity
    {
        public WNPlayer Player;
        public CharacterConfig CharacterProp;
        /// <summary>
        /// Both dictionaries are keyed by PlayerBtlData. AttributeHelper.AddData2AllData can add
        /// one into the other, key by key.
        /// </summary>
        public Dictionary<PlayerBtlData, int> Data_Pro_Lv = new();
        public Dictionary<PlayerBtlData, int> AllInflus = new();
        public int Tenthousand = 10000;
    }

    public class MapEventComponent : Entity
    {
    }

    public class MapRankComponent : Entity
    {
        public List<Struct.BattleReports> RankList = new();
        public List<RankInfo> LastInfoListProto = new();
    }

    public class MapReliveTimeComponent : Entity
    {
    }

    public class BenchmarkServerComponent : Entity
    {
        public long Count;
    }

    public class BenchmarkClientComponent : Entity
    {
    }

    public class RobotManagerComponent : Entity
    {
    }

    public class HeartBeatComponent : Entity
    {
        public long CurrentTime;
    }

    public static class HeartBeatComponentSystem
    {
        public class HeartBeatComponentAwakeSystem : AwakeSystem<HeartBeatComponent, Session>
        {
            protected override void Awake(HeartBeatComponent self, Session session)
            {
                // Stamps the time the component was added, in seconds from
                // TimeHelper.ClientNowSeconds. The session argument is not stored.
                self.CurrentTime = TimeHelper.ClientNowSeconds();
            }
        }
    }
}

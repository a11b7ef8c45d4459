/*
 * Declares the messages that pass between client and servers, and between servers. Each request
 * has a matching response with RpcId, Error and Message; one-way actor messages carry no RpcId.
 * The example client finds these classes by name and deserializes JSON into them, so a client's
 * JSON keys are these property names.
 */
namespace ET
{
    public class C2R_Login : IRequest
    {
        public int RpcId { get; set; }
        /// <summary>
        /// RoomId is a string here, while R2G_AddUnitsToMap and R2G_AddLevel carry RoomId as a
        /// long.
        /// </summary>
        public string RoomId { get; set; }
    }

    public class R2C_Login : IResponse
    {
        public int RpcId { get; set; }
        public int Error { get; set; }
        public string Message { get; set; }
        public List<string> Address { get; set; }
        public string Token { get; set; }
    }

    public class C2G_LoginGame : IRequest
    {
        public int RpcId { get; set; }
        public string Token { get; set; }
    }

    public class G2C_LoginGame : IResponse
    {
        public int RpcId { get; set; }
        public int Error { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// This reply gives only the PlayerBasic summary; G2C_BindPlayer gives the fuller Player,
        /// with money, area and map ids.
        /// </summary>
        public PlayerBasic Player { get; set; }
    }

    public class C2G_BindPlayer : IRequest
    {
        public int RpcId { get; set; }
        public long PlayerId { get; set; }
    }

    public class G2C_BindPlayer : IResponse
    {
        public int RpcId { get; set; }
        public int Error { get; set; }
        public string Message { get; set; }
        public Player Player { get; set; }
    }

    public class C2G_EnterMap : IRequest
    {
        public int RpcId { get; set; }
        public long InstanceId { get; set; }
    }

    public class G2C_EnterMap : IResponse
    {
        public int RpcId { get; set; }
        public int Error { get; set; }
        public string Message { get; set; }
        public long MapInstanceId { get; set; }
    }

    public class C2G_EnterSceneReady : IRequest
    {
        public int RpcId { get; set; }
    }

    public class G2C_EnterSceneReady : IResponse
    {
        public int RpcId { get; set; }
        public int Error { get; set; }
        public string Message { get; set; }
    }

    public class C2G_AddUnitsToMap : IRequest
    {
        public int RpcId { get; set; }
        /// <summary>
        /// UnitId, Force, Flag, X and Y line up with Struct.MonsterUnit's id, force, flag, x and y;
        /// that class also has autoGuard.
        /// </summary>
        public int UnitId { get; set; }
        public int Force { get; set; }
        public string Flag { get; set; }
        public float X { get; set; }
        public float Y { get; set; }
    }

    public class G2C_AddUnitsToMap : IResponse
    {
        public int RpcId { get; set; }
        public int Error { get; set; }
        public string Message { get; set; }
    }

    public class C2G_RemoveUnit : IRequest
    {
        public int RpcId { get; set; }
        public int UnitId { get; set; }
    }

    public class G2C_RemoveUnit : IResponse
    {
        public int RpcId { get; set; }
        public int Error { get; set; }
        public string Message { get; set; }
    }

    public class C2G_BattleNotify : IRequest
    {
        public int RpcId { get; set; }
        /// <summary>
        /// Here Message is the request's payload; in the responses, Message sits beside Error.
        /// </summary>
        public string Message { get; set; }
    }

    public class G2C_BattleNotify : IResponse
    {
        public int RpcId { get; set; }
        public int Error { get; set; }
        public string Message { get; set; }
    }

    public class C2G_TriggrBattleFunction : IRequest
    {
        public int RpcId { get; set; }
        /// <summary>
        /// TriggerID and Value1 to Value6 line up with XmdsManagerPrx.triggrBattleFunction's
        /// eventId and its six values.
        /// </summary>
        public int TriggerID { get; set; }
        public int Value1 { get; set; }
        public int Value2 { get; set; }
        public int Value3 { get; set; }
        public int Value4 { get; set; }
        public int Value5 { get; set; }
        public int Value6 { get; set; }
    }

    public class G2C_TriggrBattleFunction : IResponse
    {
        public int RpcId { get; set; }
        public int Error { get; set; }
        public string Message { get; set; }
    }

    public class C2G_Ping : IRequest
    {
        public int RpcId { get; set; }
    }

    public class G2C_Ping : IResponse
    {
        public int RpcId { get; set; }
        public int Error { get; set; }
        public string Message { get; set; }
        public long Time { get; set; }
    }

    public class C2G_Benchmark : IRequest
    {
        public int RpcId { get; set; }
    }

    public class G2C_Benchmark : IResponse
    {
        public int RpcId { get; set; }
        public int Error { get; set; }
        public string Message { get; set; }
    }

    /// <summary>
    /// A one-way push with no RpcId, so nothing replies to it. Its list holds the same RankInfo
    /// type as MapRankComponent.LastInfoListProto.
    /// </summary>
    public class G2C_RankNotify : IActorMessage
    {
        public List<RankInfo> InfoList { get; set; }
    }

    public class RankInfo
    {
        public string Name { get; set; }
        public int Ranking { get; set; }
    }

    public class PlayerBasic
    {
        /// <summary>
        /// The property names are lowercase. Newtonsoft matches JSON keys to properties
        /// case-insensitively when reading, and writes the names as declared.
        /// </summary>
        public long id { get; set; }
        public string roomId { get; set; }
        public string name { get; set; }
        public int level { get; set; }
        public long exp { get; set; }
    }

    /// <summary>
    /// This is the message-side player in namespace ET, separate from the WNPlayer entity in
    /// ET.Server.
    /// </summary>
    public class Player
    {
        public long id { get; set; }
        public string roomId { get; set; }
        public string name { get; set; }
        public int level { get; set; }
        public long exp { get; set; }
        public int vip { get; set; }
        public int hp { get; set; }
        public int mp { get; set; }
        public long fightPower { get; set; }
        public long gold { get; set; }
        public long diamond { get; set; }
        public int energy { get; set; }
        public int areaId { get; set; }
        public long instanceId { get; set; }
        public int mapId { get; set; }
    }

    /// <summary>
    /// A server-to-server message with no reply: a string OpenId plus a long RoomId.
    /// </summary>
    public class R2G_AddUnitsToMap : IActorMessage
    {
        public string OpenId { get; set; }
        public long RoomId { get; set; }
    }

    public class R2G_AddLevel : IActorMessage
    {
        public long RoomId { get; set; }
        public string OpenId { get; set; }
        public int Likes { get; set; }
    }

    /// <summary>
    /// It is an IActorLocationMessage, unlike the other one-way messages here, which are
    /// IActorMessage.
    /// </summary>
    public class R2G_LoginVerifySuccess : IActorLocationMessage
    {
        public string Token { get; set; }
        public long UserId { get; set; }
    }

    /// <summary>
    /// This is not a message: it implements none of the message interfaces and has only Error and
    /// Message.
    /// </summary>
    public class HttpDouyinApiCallbackResponse
    {
        public int Error { get; set; }
        public string Message { get; set; }
    }
}

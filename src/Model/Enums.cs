/*
 * Defines shared constants for the game server. They cover how a player was placed on a map,
 * attribute keys, skill and AI kinds and error codes, plus the server's id and UUID, held in
 * mutable static fields.
 */
namespace ET.Server
{
    public static class PlayerBornType
    {
        public const int LAST = 0;
        public const int RESPAWN = 1;
        public const int CREATE_ROLE = 2;
        public const int CHANGE_AREA = 3;
    }

    public enum PlayerEnterType
    {
        FIRST_ENTER = 0,
        MULTI_ENTER = 1,
    }

    public enum PlayerBtlData
    {
        MaxHP = 1,
        Attack = 2,
        MoveSpeed = 3,
        AttackSpeed = 4,
        HP = 5,
    }

    public enum SkillType
    {
        PASSIVE = 1,
        /// <summary>
        /// This alias has the same value as PASSIVE, so the two names compare equal.
        /// </summary>
        被动 = PASSIVE,
    }

    public enum EAICategory
    {
        Destroy = 1,
    }

    /// <summary>
    /// The enum has no members; default(ReliveType) is 0, and any other value needs a cast.
    /// </summary>
    public enum ReliveType
    {
    }

    public static class ErrorCode
    {
        public const int ERR_AccountOrPasswordError = 210001;
        public const int ERR_NotFoundPlayerError = 210002;
        public const int ERR_GameArgsError = 210003;
        public const int ERR_PlayerNotExist = 210004;
        public const int ERR_CrossFail = 210005;
        public const int ERR_EnterMapFail = 210006;
        public const int ERR_ArgError = 210007;
    }

    public static class ConstGame
    {
        public static int GameServerId;
        public static string GameServerUUID;
    }
}

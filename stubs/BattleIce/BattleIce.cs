// Stand-in of the battle server (BattleIce): the proxy and callback interfaces the game server uses.
namespace BattleIce
{
    public interface ZoneManagerPrx
    {
        int createZoneRequest(string playerId, string serverId, int templateId, string instanceId, bool force, string data);

        void destroyZoneRequest(string instanceId);

        void playerEnterRequest(string playerId, string instanceId, string data);

        void playerLeaveRequest(string playerId, string instanceId, bool keepObject);
    }

    public interface WDataCenterX
    {
        void triggrBattleFunction(string playerId, int eventId, int value1, int value2, int value3, int value4, int value5, int value6);
    }

    public interface XmdsManagerPrx : WDataCenterX
    {
        string getPlayerData(string playerId, bool changeArea);

        int addUnits(string instanceId, string data);

        void removePointUnit(string instanceId, int objectId);

        int refreshPlayerPKMode(string playerId, bool isChangePKMode, int pkMode);

        void playerReady(string playerId);

        void autoBattle(string instanceId, string playerId, bool enable);

        void notifyBattleServer(string instanceId, string name, string data);
    }

    public interface ZoneManagerCallback
    {
        void eventNotify(string eventType, string msg);
    }
}

/*
 * End-to-end tests that drive the in-process server through the H helper. They open sessions to
 * the realm, router, game and benchmark ports, send requests, and check each reply against server
 * state read on the server's main thread. Most tests start from H.Join, which gives a player bound
 * into a fresh map 10098. They then check the BattleServer held by the Ice agent component, whose
 * Calls log and Zones table show what the game asked of the battle side. All classes in the Server
 * collection share one started server and run one at a time, so maps and pushes build up across
 * tests.
 */
using BattleIce;
using ET;
using ET.Server;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Being in the Server collection gives this class the shared ServerFixture, so H.Start has
    /// finished before any test here runs.
    /// </summary>
    [Collection("Server")]
    public class JobTests
    {
        [Fact]
        public async Task RealmLogin()
        {
            // Port 10002 is the realm, which answers C2R_Login directly.
            Session realm = await H.Connect(10002);
            R2C_Login reply = await H.Call<R2C_Login>(realm, new C2R_Login { RoomId = "room-1" });
            Assert.Equal(0, reply.Error);
            // The realm hands back the room id itself as the token, which H.Join later passes to
            // the game login.
            Assert.Equal("room-1", reply.Token);
            Assert.Equal(new[] { "127.0.0.1:10004" }, reply.Address);
        }

        [Fact]
        public async Task LoginThroughRouter()
        {
            // The second port routes the connection through the router on 10005 instead of dialing
            // the realm directly.
            Session session = await H.Connect(10002, 10005);
            R2C_Login reply = await H.Call<R2C_Login>(session, new C2R_Login { RoomId = "via-router" });
            Assert.Equal("via-router", reply.Token);
            // Start scene 5 holds the RouterComponent, and connecting through it must have
            // registered a RouterNode whose inner address is the realm port.
            Assert.True(await H.OnMain(() => ((Scene)Root.Instance.Get(StartSceneConfigCategory.Instance.Get(5).InstanceId))
                    .GetComponent<RouterComponent>().Children.Values.OfType<RouterNode>().Any(n => n.InnerAddress == "127.0.0.1:10002")));
        }

        [Fact]
        public async Task GameLogin()
        {
            (_, G2C_LoginGame reply) = await H.LoginGame("room-2");
            // The token here is a plain room id, which game login copies into the player's roomId.
            Assert.Equal(0, reply.Error);
            Assert.Equal("room-2", reply.Player.roomId);
            // The name is a fixed prefix followed by the player id.
            Assert.Equal($"主播-{reply.Player.id}", reply.Player.name);
            (bool timeout, MailboxType mailbox, long infoId) = await H.OnMain(() =>
            {
                // Finds the game-side session by the player id its SessionPlayerComponent carries.
                // Single fails the test if zero or several sessions match.
                Session server = H.Game.GetComponent<NetServerComponent>().Children.Values.OfType<Session>()
                        .Single(s => s.GetComponent<SessionPlayerComponent>()?.PlayerId == reply.Player.id);
                return (server.GetComponent<SessionAcceptTimeoutComponent>() != null, server.GetComponent<MailBoxComponent>().MailboxType,
                    server.GetComponent<SessionPlayerComponent>().PlayerInfo.Id);
            });
            // A logged-in session must have dropped its accept timeout, switched its mailbox to
            // GateSession and attached the PlayerInfo of the returned player.
            Assert.False(timeout);
            Assert.Equal(MailboxType.GateSession, mailbox);
            Assert.Equal(reply.Player.id, infoId);
        }

        [Fact]
        public async Task Bind()
        {
            Client c = await H.Join();
            (int mapId, bool inMap, WNPlayer player) = await H.OnMain(() =>
            {
                // Client.MapId is the map's instance id, while Map.MapId is the template id 10098
                // taken from the room.
                Map map = H.Game.GetComponent<GameMapComponent>().Get(c.MapId);
                return (map.MapId, map.Players.ContainsKey(c.PlayerId), H.Game.GetComponent<GamePlayerComponent>().Get(c.PlayerId));
            });
            Assert.Equal(10098, mapId);
            Assert.True(inMap);
            // Binding also creates a battle zone keyed by the instance id and built from the same
            // template.
            Assert.Equal(10098, (await H.Zone(c.MapId)).TemplateId);
            Assert.Equal(c.MapId, await H.OnMain(() => player.Map.Id));
        }

        [Fact]
        public async Task EnterMap()
        {
            Client c = await H.Join();
            WNPlayer player = await H.PlayerOf(c.PlayerId);
            // Seeds the player's temporary map data with a position and hp. C2G_EnterMap must
            // forward these to the battle side as the entered player's X, Y and Hp.
            await H.Do(() => player.GetComponent<PlayerTempDataComponent>().SyncNowData(10098, c.MapId, new GetPlayerData { x = 7, y = 8, hp = 5 }));
            G2C_EnterMap reply = await H.Call<G2C_EnterMap>(c.Session, new C2G_EnterMap { InstanceId = c.MapId });
            Assert.Equal(0, reply.Error);
            Assert.Equal(c.MapId, reply.MapInstanceId);
            (string zone, float speed, float expected, (float, float, int) at) = await H.OnMain(() =>
            {
                // BattleServer.Players is keyed by the player id as a string.
                BattleServer.EnteredPlayer entered = H.Battle.Players[c.PlayerId.ToString()];
                CharacterConfig config = CharacterConfigCategory.Instance.Get(1);
                // Expected speed is character config 1's initial speed times its base move speed,
                // divided by 10000. The entered player's data must carry that value under
                // Item1.MoveSpeed.
                return (entered.InstanceId, (float)entered.Data["Item1"]["MoveSpeed"], config._InitSpeed * config.BaseMoveSpeed / 10000f, (entered.X, entered.Y, entered.Hp));
            });
            Assert.Equal(c.MapId.ToString(), zone);
            Assert.Equal(expected, speed);
            Assert.Equal((7f, 8f, 5), at);
        }

        [Fact]
        public async Task SceneReady()
        {
            Client c = await H.Join();
            Assert.Equal(0, (await H.Call<G2C_EnterSceneReady>(c.Session, new C2G_EnterSceneReady())).Error);
            // H.Called matches exact lines recorded by BattleServer, so field order and the
            // spelling True both matter.
            Assert.True(await H.Called($"playerReady playerId={c.PlayerId}"));
            Assert.True(await H.Called($"autoBattle instanceId={c.MapId} playerId={c.PlayerId} enable=True"));
            WNPlayer player = await H.PlayerOf(c.PlayerId);
            Assert.True(await H.OnMain(() => player.GetComponent<PlayerTempDataComponent>().MapData.ready));
        }

        [Fact]
        public async Task AddUnit()
        {
            Client c = await H.Join();
            G2C_AddUnitsToMap reply = await H.Call<G2C_AddUnitsToMap>(c.Session, new C2G_AddUnitsToMap { UnitId = 111, Force = 2, X = 40, Y = 50 });
            Assert.Equal(0, reply.Error);
            Map map = await H.MapOf(c.MapId);
            (int objId, int template) = await H.OnMain(() => (map.GetUnitObjId(c.PlayerId.ToString()), map.GetUnitTemplateId(c.PlayerId.ToString())));
            // The first unit added to a fresh map gets object id 1.
            Assert.Equal(1, objId);
            Assert.Equal(111, template);
            // The zone's Units table is keyed by object id and stores each unit as JSON with id,
            // force and position.
            JObject unit = (await H.Zone(c.MapId)).Units[objId];
            Assert.Equal((111, 2, 40f, 50f), ((int)unit["id"], (int)unit["force"], (float)unit["x"], (float)unit["y"]));
        }

        [Fact]
        public async Task RemoveUnit()
        {
            Client c = await H.Join();
            await H.Call<G2C_AddUnitsToMap>(c.Session, new C2G_AddUnitsToMap { UnitId = 101, Force = 1 });
            // UnitId 1 is the object id of the unit just added, not its template id 101.
            Assert.Equal(0, (await H.Call<G2C_RemoveUnit>(c.Session, new C2G_RemoveUnit { UnitId = 1 })).Error);
            Assert.Empty((await H.Zone(c.MapId)).Units);
            Assert.True(await H.Called($"removePointUnit instanceId={c.MapId} objectId=1 removed=True"));
        }

        [Fact]
        public async Task BattleNotify()
        {
            Client c = await H.Join();
            Assert.Equal(0, (await H.Call<G2C_BattleNotify>(c.Session, new C2G_BattleNotify { Message = "hello" })).Error);
            // Double braces are interpolation escapes. The message is wrapped into a JSON object
            // under the key message and sent with the event name TriggerEventR2B.
            Assert.True(await H.Called($"notifyBattleServer instanceId={c.MapId} name=TriggerEventR2B data={{\"message\":\"hello\"}}"));
        }

        [Fact]
        public async Task BattleFunction()
        {
            Client c = await H.Join();
            C2G_TriggrBattleFunction request = new() { TriggerID = 7, Value1 = 1, Value2 = 2, Value3 = 3, Value4 = 4, Value5 = 5, Value6 = 6 };
            Assert.Equal(0, (await H.Call<G2C_TriggrBattleFunction>(c.Session, request)).Error);
            // The six values are joined in order, so a swapped field would produce a different
            // call line.
            Assert.True(await H.Called($"triggrBattleFunction playerId={c.PlayerId} eventId=7 values=1,2,3,4,5,6"));
        }

        [Fact]
        public async Task Ping()
        {
            Session session = await H.Connect(10004);
            long before = TimeHelper.ServerNow();
            G2C_Ping reply = await H.Call<G2C_Ping>(session, new C2G_Ping());
            // The reply time must fall between the server time read just before the call and just
            // after it.
            Assert.InRange(reply.Time, before, TimeHelper.ServerNow());
        }

        [Fact]
        public async Task Benchmark()
        {
            // Start scene 6 holds the benchmark counter. Counting from its current value keeps the
            // test independent of earlier calls.
            Scene bench = await H.OnMain(() => (Scene)Root.Instance.Get(StartSceneConfigCategory.Instance.Get(6).InstanceId));
            long before = await H.OnMain(() => bench.GetComponent<BenchmarkServerComponent>().Count);
            Session session = await H.Connect(10006);
            Assert.Equal(0, (await H.Call<G2C_Benchmark>(session, new C2G_Benchmark())).Error);
            await H.Call<G2C_Benchmark>(session, new C2G_Benchmark());
            // Each request, including the second one whose reply is not checked, must raise the
            // counter by one.
            Assert.Equal(before + 2, await H.OnMain(() => bench.GetComponent<BenchmarkServerComponent>().Count));
        }

        [Fact]
        public async Task HttpAddPlayer()
        {
            // RoomMap is the map that owns room 10098, held by the player that H.Start joins
            // first.
            Map map = await H.RoomMap();
            int before = (await H.Zone(map.Id)).Units.Count;
            string openId = Guid.NewGuid().ToString();
            // The HTTP endpoint answers with a JSON body whose Error field is 0 on success.
            Assert.Equal(0, (int)(await H.Post($"{{\"openId\":\"{openId}\",\"roomId\":10098,\"serverId\":3}}"))["Error"]);
            // The unit is added after the reply, so the test polls until it exists. A template id
            // of 0 is treated as no unit for that openId.
            await H.Until(() => map.GetUnitTemplateId(openId) != 0);
            // Each allowed template ends in 1, the level digit that LevelFromLikes reads with %
            // 10.
            Assert.Contains(await H.OnMain(() => map.GetUnitTemplateId(openId)), new[] { 101, 111, 121, 131 });
            Assert.Equal(before + 1, (await H.Zone(map.Id)).Units.Count);
        }

        [Fact]
        public async Task AddLevel()
        {
            string openId = Guid.NewGuid().ToString();
            // SendInner returns only after its own marker unit exists, so the unit for openId is
            // in place before the map is read.
            await H.SendInner(new R2G_AddUnitsToMap { OpenId = openId, RoomId = H.Room });
            Map map = await H.RoomMap();
            (int oldObj, int oldTemplate) = await H.OnMain(() => (map.GetUnitObjId(openId), map.GetUnitTemplateId(openId)));
            // Ten likes lift a fresh unit from level 1 to level 2.
            await H.SendInner(new R2G_AddLevel { RoomId = H.Room, OpenId = openId, Likes = 10 });
            (int objId, int template, string xy) = await H.OnMain(() => (map.GetUnitObjId(openId), map.GetUnitTemplateId(openId), map.GetCurXY()));
            // The level sits in the last digit of the template id: for example 111 becomes 110 + 2
            // = 112.
            Assert.Equal(oldTemplate / 10 * 10 + 2, template);
            BattleServer.Zone zone = await H.Zone(map.Id);
            // Levelling replaces the unit: the old object is gone from the zone and a new object
            // id holds the new template.
            Assert.False(zone.Units.ContainsKey(oldObj));
            JObject unit = zone.Units[objId];
            Assert.Equal(template, (int)unit["id"]);
            // The replacement unit stands at the map's current spawn point, given as x;y.
            Assert.Equal(xy.Split(';').Select(float.Parse), new[] { (float)unit["x"], (float)unit["y"] });
        }

        [Fact]
        public async Task LoginVerifySuccess()
        {
            string token = Guid.NewGuid().ToString();
            await H.SendInner(new R2G_LoginVerifySuccess { Token = token, UserId = 42 });
            // The inner message records the token-to-user mapping in the Game scene's token table.
            Assert.Equal(42, await H.OnMain(() => H.Game.GetComponent<GameTokenInfoComponent>().Get(token)));
        }

        [Fact]
        public async Task BattleEvents()
        {
            Client c = await H.Join();
            Client d = await H.Join();
            WNPlayer other = await H.PlayerOf(d.PlayerId);
            // Moves d's player into c's map, so the game-over check later covers two players in
            // one map.
            await H.Do(() => MapHelper.EnterAreaByInstanceId(other, c.MapId, 0, 0, false));
            Map map = await H.MapOf(c.MapId);
            // Prefix shared by every area event for c's map. Each RaiseEvent call completes the
            // JSON object.
            string area = $"{{\"instanceId\":{c.MapId},\"eventName\":";
            // A dead unit with template 1001 moves the spawn point to 150;85, the same case
            // SpawnPointFromDeadUnits checks.
            H.Battle.RaiseEvent("area", area + "\"unitDead\",\"unitType\":0,\"unitTemplateId\":1001}");
            await H.Until(() => map.GetCurXY() == "150;85");
            // A battle report for template 101 with an empty player UUID must reach c's session as
            // a rank push with a single entry carrying the name the game gives that unit.
            H.Battle.RaiseEvent("area", area + "\"BattleReportEventB2R\",\"data\":[{\"ID\":1,\"PlayerUUID\":\"\",\"TemplateId\":101,\"Force\":1,\"TotalDamage\":50}]}");
            await H.Until(() => H.Pushes.Any(p => p.Session == c.Session && p.Message is G2C_RankNotify n && n.InfoList.Single().Name == "步兵1级"));
            H.Battle.RaiseEvent("area", area + "\"gameOver\"}");
            // Game over must empty the map of both players and remove its zone.
            await H.Until(() => map.IsGameOver && map.Players.Count == 0 && !H.Battle.Zones.ContainsKey(c.MapId.ToString()));
            WNPlayer player = await H.PlayerOf(c.PlayerId);
            // Neither player keeps a map after game over.
            Assert.Null(await H.OnMain(() => player.Map ?? other.Map));
            // d's original map, which d already left, is closed by its own gameOver event.
            H.Battle.RaiseEvent("area", $"{{\"instanceId\":{d.MapId},\"eventName\":\"gameOver\"}}");
            await H.Until(() => !H.Battle.Zones.ContainsKey(d.MapId.ToString()));
        }

        [Fact]
        public async Task Disconnect()
        {
            Client c = await H.Join();
            await H.Call<G2C_EnterMap>(c.Session, new C2G_EnterMap { InstanceId = c.MapId });
            Map map = await H.MapOf(c.MapId);
            // Disposing the client session on the main thread triggers the server-side leave
            // checked below.
            await H.Do(c.Session.Dispose);
            await H.Until(() => !H.Battle.Zones.ContainsKey(c.MapId.ToString()));
            // The player leaves the battle with keepObject=False, and is then gone from the player
            // table and from the map.
            Assert.True(await H.Called($"playerLeaveRequest playerId={c.PlayerId} instanceId={c.MapId} keepObject=False"));
            Assert.Null(await H.PlayerOf(c.PlayerId));
            Assert.Equal(0, await H.OnMain(() => map.Players.Count));
        }

        [Fact]
        public async Task SavePlayerData()
        {
            Client c = await H.Join();
            WNPlayer player = await H.PlayerOf(c.PlayerId);
            // Save writes one JSON file per player under DB/1/PlayerInfo. Deleting any earlier
            // file makes the read below prove that this save wrote it.
            string path = Path.Combine("DB", "1", "PlayerInfo", $"{c.PlayerId}.json");
            if (File.Exists(path))
            {
                File.Delete(path);
            }
            // Save returns an ETTask, so it runs through OnMainAsync with a dummy result.
            await H.OnMainAsync<int>(async () =>
            {
                await player.GetComponent<PlayerDataComponent>().Save();
                return 0;
            });
            JObject saved = JObject.Parse(File.ReadAllText(path));
            Assert.Equal(c.PlayerId, (long)saved["Id"]);
            Assert.Equal("10098", (string)saved["RoomId"]);
        }

        [Fact]
        public async Task EnterAreaByInstanceId()
        {
            Client a = await H.Join();
            Client b = await H.Join();
            (bool inB, bool inA, long mapId, float x, float y) = await H.OnMain(() =>
            {
                WNPlayer player = H.Game.GetComponent<GamePlayerComponent>().Get(a.PlayerId);
                GameMapComponent maps = H.Game.GetComponent<GameMapComponent>();
                // Runs on the main thread together with the reads below, so the move and the
                // checks see one consistent state.
                MapHelper.EnterAreaByInstanceId(player, b.MapId, 12, 34, false);
                PlayerMapInfo data = player.GetComponent<PlayerTempDataComponent>().MapData;
                return (maps.Get(b.MapId).Players.ContainsKey(a.PlayerId), maps.Get(a.MapId).Players.ContainsKey(a.PlayerId), player.Map.Id, data.bornX, data.bornY);
            });
            Assert.True(inB);
            Assert.False(inA);
            Assert.Equal(b.MapId, mapId);
            // The given coordinates become the player's born position.
            Assert.Equal((12f, 34f), (x, y));
        }
    }
}

/*
 * Checks input validation and game rules: login errors, request argument ranges, HTTP body checks,
 * spawn point choice from dead units, level from likes, rank pushes and the router's outer count
 * window. Most tests go through the running server via H. SpawnPointFromDeadUnits and
 * RouterOuterCountWindow instead build a Map or RouterNode directly and call them without it.
 */
using ET;
using ET.Server;
using Xunit;

namespace Tests
{
    [Collection("Server")]
    public class RuleTests
    {
        /// <summary>
        /// Each row pairs a request sent on the shared client's session with the error it must
        /// return. Force is accepted from 0 to 3, while UnitId 0 and an empty message are refused.
        /// </summary>
        public static TheoryData<IRequest, int> Requests => new()
        {
            { new C2G_AddUnitsToMap { UnitId = 0, Force = 1 }, ErrorCode.ERR_GameArgsError },
            { new C2G_AddUnitsToMap { UnitId = 101, Force = -1 }, ErrorCode.ERR_GameArgsError },
            { new C2G_AddUnitsToMap { UnitId = 101, Force = 4 }, ErrorCode.ERR_GameArgsError },
            { new C2G_AddUnitsToMap { UnitId = 101, Force = 0 }, 0 },
            { new C2G_AddUnitsToMap { UnitId = 101, Force = 3 }, 0 },
            { new C2G_RemoveUnit { UnitId = 0 }, ErrorCode.ERR_ArgError },
            { new C2G_BattleNotify { Message = "" }, ErrorCode.ERR_GameArgsError },
        };

        [Fact]
        public async Task RealmLoginErrors()
        {
            Session realm = await H.Connect(10002);
            // An empty RoomId yields one error code. On the same realm session, a first login for
            // room 10098 succeeds and an immediate repeat yields another.
            Assert.Equal(200024, (await H.Call<R2C_Login>(realm, new C2R_Login { RoomId = "" })).Error);
            Assert.Equal(0, (await H.Call<R2C_Login>(realm, new C2R_Login { RoomId = "10098" })).Error);
            Assert.Equal(200006, (await H.Call<R2C_Login>(realm, new C2R_Login { RoomId = "10098" })).Error);
        }

        [Fact]
        public async Task BlankTokenIsRefused()
        {
            (_, G2C_LoginGame reply) = await H.LoginGame("   ");
            // A token of only spaces is refused with the account error.
            Assert.Equal(ErrorCode.ERR_AccountOrPasswordError, reply.Error);
        }

        [Theory]
        [MemberData(nameof(Requests))]
        public async Task ArgumentChecks(IRequest request, int error)
        {
            // All rows share one joined client, so added units build up on the same map across
            // rows.
            Client c = await H.Shared();
            Assert.Equal(error, (await H.Call<IResponse>(c.Session, request)).Error);
        }

        [Theory]
        [InlineData("")]
        [InlineData("{\"openId\":\"\",\"roomId\":10098,\"serverId\":3}")]
        [InlineData("{\"openId\":\"x\",\"roomId\":0,\"serverId\":3}")]
        [InlineData("{\"openId\":\"x\",\"roomId\":10098,\"serverId\":0}")]
        public async Task BadHttpBody(string body)
        {
            // An empty body, an empty openId, or a zero roomId or serverId all give the same error
            // code.
            Assert.Equal(200004, (int)(await H.Post(body))["Error"]);
        }

        /// <summary>
        /// Rows give dead template ids and the expected x;y. 1001 alone moves the spawn to 150;85
        /// and 1001 with 1002 moves it to 70;85. No deaths, 1002 alone, or any set that includes
        /// 1003 keeps 230;85.
        /// </summary>
        [Theory]
        [InlineData("", "230;85")]
        [InlineData("1001", "150;85")]
        [InlineData("1002", "230;85")]
        [InlineData("1001,1002", "70;85")]
        [InlineData("1001,1003", "230;85")]
        [InlineData("1001,1002,1003", "230;85")]
        public void SpawnPointFromDeadUnits(string dead, string xy)
        {
            // A bare Map is enough here, since the spawn point is checked against the ids in
            // DeadUnits.
            Map map = new Map();
            // RemoveEmptyEntries turns the empty row into no ids instead of making int.Parse fail.
            map.DeadUnits.AddRange(dead.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse));
            Assert.Equal(xy, map.GetCurXY());
        }

        /// <summary>
        /// Likes add up across messages: 9 stays at level 1, 10 and 5+5 give level 2, and 20 and 45
        /// give level 3.
        /// </summary>
        [Theory]
        [InlineData("9", 1)]
        [InlineData("10", 2)]
        [InlineData("5,5", 2)]
        [InlineData("20", 3)]
        [InlineData("45", 3)]
        public async Task LevelFromLikes(string likes, int level)
        {
            string openId = Guid.NewGuid().ToString();
            IEnumerable<IActorMessage> levels = likes.Split(',').Select(l => new R2G_AddLevel { RoomId = H.Room, OpenId = openId, Likes = int.Parse(l) });
            // The add message goes first so the unit exists when the likes arrive. All messages go
            // in one SendInner so they share a connection and keep their order.
            await H.SendInner(levels.Prepend(new R2G_AddUnitsToMap { OpenId = openId, RoomId = H.Room }).ToArray());
            Map map = await H.RoomMap();
            // The level is the last digit of the template id.
            Assert.Equal(level, await H.OnMain(() => map.GetUnitTemplateId(openId) % 10));
        }

        [Fact]
        public async Task RankTopThreeAndNoPushWhenUnchanged()
        {
            Client c = await H.Join();
            Map map = await H.MapOf(c.MapId);

            // Ranks the given reports with ids from 1, then returns how many pushes this session
            // has received so far.
            async Task<int> Update(params (string Name, int Damage)[] reports)
            {
                List<Struct.BattleReports> list = reports.Select((r, i) => new Struct.BattleReports((uint)i + 1, "", 0, r.Name, 1, r.Damage)).ToList();
                await H.Do(() => map.GetComponent<MapRankComponent>().UpdateRank(list, map));
                // A push sent before the ping's reply reaches the client before it.
                await H.Call<G2C_Ping>(c.Session, new C2G_Ping());
                return H.Pushes.Count(p => p.Session == c.Session);
            }

            string Top() => string.Join(" ", ((G2C_RankNotify)H.Pushes.Last(p => p.Session == c.Session).Message).InfoList.Select(r => $"{r.Ranking}:{r.Name}"));

            Assert.Equal(1, await Update(("A", 10), ("B", 40), ("C", 30), ("D", 20)));
            Assert.Equal("1:B 2:C 3:D", Top());
            // The first update pushes the top three by damage. A rising to 15 leaves that top
            // three unchanged, so no push follows, while A at 50 takes first place and causes a
            // second push.
            Assert.Equal(1, await Update(("A", 15)));
            Assert.Equal(2, await Update(("A", 50)));
            Assert.Equal("1:A 2:B 3:C", Top());
        }

        [Fact]
        public void RouterOuterCountWindow()
        {
            // A fresh node accepts 1000 calls with values from 5000 to 5499. After that, 5999 and
            // 6000 are refused and 6001 is accepted again.
            RouterNode node = new RouterNode();
            for (int i = 0; i < 1000; i++)
            {
                Assert.True(node.CheckOuterCount(5000 + i % 500));
            }
            Assert.False(node.CheckOuterCount(5999));
            Assert.False(node.CheckOuterCount(6000));
            Assert.True(node.CheckOuterCount(6001));
        }
    }
}

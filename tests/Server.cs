/*
 * Starts the whole server once on a background thread and gives tests helpers to run code on its
 * main thread, open client and inner sessions, send requests, poll for conditions and read game
 * and battle state. H.Start caches one task. That task hooks pushed messages into Pushes, waits
 * for the Game scene and the BattleServer, and joins a first player so room 10098 has a map.
 * Helpers that touch server objects go through OnMain or OnMainAsync, which queue work on the main
 * thread's synchronization context and fail after ten seconds.
 */
using System.Collections.Concurrent;
using BattleIce;
using ET;
using ET.Server;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The collection shares one ServerFixture across every class marked Server. The assembly
    /// attribute above runs tests one at a time, since they all use the static H state.
    /// </summary>
    [CollectionDefinition("Server")]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }

    public class ServerFixture : IAsyncLifetime
    {
        /// <summary>
        /// Startup goes to H.Start, whose cached task makes a second call start nothing new.
        /// </summary>
        public Task InitializeAsync() => H.Start();

        /// <summary>
        /// Nothing is torn down: the server runs on a background thread.
        /// </summary>
        public Task DisposeAsync() => Task.CompletedTask;
    }

    /// <summary>
    /// MapId is the map's instance id from the bind reply, not its template id.
    /// </summary>
    public record Client(Session Session, long PlayerId, long MapId);

    // Drives the in-process server: main-thread work, client sessions, inner-port actor messages.
    public static class H
    {
        public const long Room = 10098;
        /// <summary>
        /// Written from Session.OnPush and read by tests, hence the concurrent queue. It is never
        /// cleared, so tests filter by their own session.
        /// </summary>
        public static readonly ConcurrentQueue<(Session Session, IMessage Message)> Pushes = new();
        public static Scene Game;
        public static BattleServer Battle;
        private static readonly HttpClient http = new();
        private static Task started;
        private static Client shared;

        public static Task Start() => started ??= StartOnce();

        private static async Task StartOnce()
        {
            Session.OnPush = (s, m) => Pushes.Enqueue((s, m));
            // Entry.Start runs on its own background thread. The OnMain calls below wait until its
            // main thread picks up queued work.
            new Thread(() => Entry.Start(new[] { "--AppType=AllServer", "--Process=1" })) { IsBackground = true }.Start();
            // Start scene 3 is the Game scene, and SendInner addresses its actor through the same
            // config entry.
            Game = await OnMain(() => (Scene)Root.Instance.Get(StartSceneConfigCategory.Instance.Get(3).InstanceId));
            Battle = (BattleServer)await OnMain(() => Game.GetComponent<BattleIceAgentComponent>().IceZoneManager);
            // The first bound map keeps room 10098 for the whole run: this player never leaves.
            await Join();
        }

        public static Task<T> OnMain<T>(Func<T> f)
        {
            // The function runs inside the main thread's queue, and its result is wrapped in a
            // completed ETTask. WaitAsync fails the caller after ten seconds if that work never
            // finishes.
            return ThreadSynchronizationContext.Instance.Run(() =>
            {
                ETTask<T> task = ETTask<T>.Create();
                task.SetResult(f());
                return task;
            }).WaitAsync(TimeSpan.FromSeconds(10));
        }

        public static Task<T> OnMainAsync<T>(Func<ETTask<T>> f) => ThreadSynchronizationContext.Instance.Run(f).WaitAsync(TimeSpan.FromSeconds(10));

        public static Task Do(Action a) => OnMain(() => { a(); return 0; });

        public static async Task<T> Call<T>(Session session, IRequest request) where T : IResponse
        {
            // The cast to T fails if the server answers with another response type.
            return (T)await OnMainAsync(() => session.Call(request));
        }

        public static Task<Session> Connect(int port, int router = 0)
        {
            // A nonzero router port sends the connection through that router, while 0 connects
            // directly.
            return OnMain(() => NetClient.Connect(Root.Instance.Scene, $"127.0.0.1:{port}", router > 0 ? $"127.0.0.1:{router}" : null));
        }

        public static async Task Until(Func<bool> done)
        {
            // Polls up to 100 times, 50 ms apart, for about five seconds, checking the condition
            // on the main thread each time before failing.
            for (int i = 0; i < 100; i++)
            {
                if (await OnMain(done))
                {
                    return;
                }
                await Task.Delay(50);
            }
            Assert.Fail("timed out");
        }

        public static async Task<(Session, G2C_LoginGame)> LoginGame(string token)
        {
            Session game = await Connect(10004);
            return (game, await Call<G2C_LoginGame>(game, new C2G_LoginGame { Token = token }));
        }

        // Realm login, game login and bind: a player in a new map 10098.
        public static async Task<Client> Join()
        {
            Session realm = await Connect(10002);
            R2C_Login login = await Call<R2C_Login>(realm, new C2R_Login { RoomId = Room.ToString() });
            // The realm session is closed once the token is taken.
            await Do(realm.Dispose);
            (Session game, G2C_LoginGame player) = await LoginGame(login.Token);
            G2C_BindPlayer bind = await Call<G2C_BindPlayer>(game, new C2G_BindPlayer { PlayerId = player.Player.id });
            Assert.Equal(0, bind.Error);
            return new Client(game, player.Player.id, bind.Player.instanceId);
        }

        /// <summary>
        /// Joins one player on first use and reuses it for tests that only need a valid session.
        /// </summary>
        public static async Task<Client> Shared() => shared ??= await Join();

        public static Task<Map> MapOf(long id) => OnMain(() => Game.GetComponent<GameMapComponent>().Get(id));

        public static Task<Map> RoomMap() => OnMain(() => Game.GetComponent<GameMapComponent>().GetMapByRoomId(Room));

        public static Task<WNPlayer> PlayerOf(long id) => OnMain(() => Game.GetComponent<GamePlayerComponent>().Get(id));

        public static Task<bool> Called(string line) => OnMain(() => Battle.Calls.Contains(line));

        /// <summary>
        /// Returns null when no zone exists for that map instance.
        /// </summary>
        public static Task<BattleServer.Zone> Zone(long mapId) => OnMain(() => Battle.Zones.GetValueOrDefault(mapId.ToString()));

        public static async Task<JObject> Post(string body)
        {
            // Port 10003 serves the HTTP addPlayer endpoint. The reply body is parsed as JSON
            // whatever the status code.
            HttpResponseMessage response = await http.PostAsync("http://127.0.0.1:10003/addPlayer", new StringContent(body));
            return JObject.Parse(await response.Content.ReadAsStringAsync());
        }

        // Sends actor messages to the Game scene over the inner port as another process would, then
        // waits for a marker unit sent after them: frames of one connection are handled in order.
        public static async Task SendInner(params IActorMessage[] messages)
        {
            // The marker openId is a fresh GUID, so it cannot match units from earlier tests.
            string marker = Guid.NewGuid().ToString();
            long actorId = StartSceneConfigCategory.Instance.Get(3).InstanceId;
            Session inner = await Connect(20001);
            await Do(() =>
            {
                foreach (IActorMessage message in messages.Append(new R2G_AddUnitsToMap { OpenId = marker, RoomId = Room }))
                {
                    // All messages, marker last, are sent in one main-thread step on the single
                    // inner session.
                    inner.Send(actorId, message);
                }
            });
            Map map = await RoomMap();
            await Until(() => map.GetUnitTemplateId(marker) != 0);
            await Do(inner.Dispose);
        }
    }
}

// Example client: a stand-in for the game client, on the framework stand-in's own Session code.
// One command a line:
//   connect ip:port [router ip:port]
//   <RequestType> <json>
//   actor <sceneName> <MessageType> <json>
using ET;
using Newtonsoft.Json;

namespace Client
{
    /// <summary>
    /// The one game session: "connect" disposes the old one and replaces it, and every request line
    /// is sent on it, so a request before any connect fails on the null session and is caught and
    /// printed by Execute.
    /// </summary>
    public static class Program
    {
        private static Session session;

        public static void Main(string[] args)
        {
            Entry.Init(args);
            // Any message handed to Session.OnPush is printed as "push TypeName json".
            Session.OnPush = (_, message) => Print("push", message);
            // Console reads block on a background thread; each line is posted to
            // ThreadSynchronizationContext, so Execute runs on the context's thread. End of input
            // posts the exit the same way, after the commands already queued.
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    string command = line.Trim();
                    ThreadSynchronizationContext.Instance.Post(_ => Execute(command).Coroutine(), null);
                }
                ThreadSynchronizationContext.Instance.Post(_ => Environment.Exit(0), null);
            }) { IsBackground = true }.Start();
            Entry.Run();
        }

        private static async ETTask Execute(string line)
        {
            // The split keeps at most four words, so a fourth word holds the rest of the line,
            // spaces included. Example: "actor Map1 R2G_AddLevel {"Likes": 3}" gives words[3] =
            // "{"Likes": 3}". For "connect a router b", words[2] is never checked and words[3] is
            // the router address.
            string[] words = line.Split(' ', 4, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || line.StartsWith('#'))
            {
                return;
            }
            try
            {
                switch (words[0])
                {
                    case "connect":
                        session?.Dispose();
                        // A missing address throws IndexOutOfRangeException, which the catch below
                        // prints.
                        session = NetClient.Connect(Root.Instance.Scene, words[1], words.Length > 3 ? words[3] : null);
                        Console.WriteLine($"connected {session.RemoteAddress}");
                        break;
                    case "actor":
                        // First throws when no configured scene has this name. The message goes
                        // one way, straight to that process's inner address, and the temporary
                        // session is disposed right after sending.
                        StartSceneConfig scene = StartSceneConfigCategory.Instance.GetAll().Values.First(c => c.Name == words[1]);
                        Session inner = NetClient.Connect(Root.Instance.Scene, scene.StartProcessConfig.InnerIPPort.ToString());
                        inner.Send(scene.InstanceId, Parse(words[2], words.Length > 3 ? words[3] : "{}"));
                        inner.Dispose();
                        Console.WriteLine($"sent {words[2]} to {words[1]} ({scene.InstanceId})");
                        break;
                    default:
                        // The JSON is the trimmed line after the type name, leading space
                        // included, which the parser accepts. "C2G_Ping" alone gives "{}".
                        string json = line.Length > words[0].Length ? line[words[0].Length..] : "{}";
                        // The cast throws when the named type is not an IRequest.
                        Print("reply", await session.Call((IRequest)Parse(words[0], json)));
                        break;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine($"error: {e.Message}");
            }
        }

        private static IMessage Parse(string typeName, string json)
        {
            // The type is looked up by its class name in EventSystem.MessageTypes, so the first
            // word must match a registered message class exactly.
            return (IMessage)JsonConvert.DeserializeObject(json, EventSystem.MessageTypes[typeName]);
        }

        private static void Print(string kind, IMessage message)
        {
            Console.WriteLine($"{kind} {message.GetType().Name} {JsonConvert.SerializeObject(message)}");
        }
    }
}

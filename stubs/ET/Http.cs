// Stand-in of the game framework: the HTTP component and the TCP router.
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace ET.Server
{
    [AttributeUsage(AttributeTargets.Class)]
    public class HttpHandlerAttribute : Attribute
    {
        public SceneType SceneType { get; }
        public string Path { get; }

        public HttpHandlerAttribute(SceneType sceneType, string path)
        {
            this.SceneType = sceneType;
            this.Path = path;
        }
    }

    public interface IHttpHandler
    {
        ETTask Handle(Entity domain, HttpListenerContext context);
    }

    public class HttpComponent : Entity
    {
        public HttpListener Listener;
    }

    public static class HttpComponentSystem
    {
        public class HttpComponentAwakeSystem : AwakeSystem<HttpComponent, string>
        {
            protected override void Awake(HttpComponent self, string prefix)
            {
                self.Listener = new HttpListener();
                self.Listener.Prefixes.Add(prefix);
                self.Listener.Start();
                Log.Info($"{self.DomainScene().Name}: http listening on {prefix}");
                self.Accept().Coroutine();
            }
        }

        public class HttpComponentDestroySystem : DestroySystem<HttpComponent>
        {
            protected override void Destroy(HttpComponent self)
            {
                self.Listener.Close();
            }
        }

        private static async ETTask Accept(this HttpComponent self)
        {
            long instanceId = self.InstanceId;
            while (self.InstanceId == instanceId)
            {
                HttpListenerContext context;
                try
                {
                    context = await self.Listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                self.Handle(context).Coroutine();
            }
        }

        // The handler of the domain SceneType and path; unknown path: 404. The response is closed after.
        private static async ETTask Handle(this HttpComponent self, HttpListenerContext context)
        {
            Scene domain = self.DomainScene();
            try
            {
                if (EventSystem.HttpHandlers.TryGetValue((domain.SceneType, context.Request.Url.AbsolutePath), out IHttpHandler handler))
                {
                    await handler.Handle(domain, context);
                }
                else
                {
                    context.Response.StatusCode = 404;
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
            context.Response.Close();
        }
    }

    public class RouterComponent : Entity
    {
        public Socket Listener;
        public string InnerIP;
    }

    public class RouterNode : Entity
    {
        public long LastCheckTime;
        public int LimitCountPerSecond;
        public long LastRecvInnerTime;
        public long LastRecvOuterTime;
        public IPEndPoint OuterIpEndPoint;
        public IPEndPoint InnerIpEndPoint;
        public string InnerAddress;
        public int RouterSyncCount;
        public int SyncCount;
        public uint OuterConn;
        public uint InnerConn;
        public NetworkStream OuterStream;
        public NetworkStream InnerStream;
    }

    public static class RouterComponentSystem
    {
        public class RouterComponentAwakeSystem : AwakeSystem<RouterComponent, IPEndPoint, string>
        {
            /// <summary>
            /// This stub relays length-framed TCP streams; ET's router forwards KCP packets over
            /// UDP and sets up each link with a connect handshake.
            /// </summary>
            protected override void Awake(RouterComponent self, IPEndPoint outer, string innerIP)
            {
                self.InnerIP = innerIP;
                self.Listener = MessageHelper.Listen(outer);
                Log.Info($"{self.DomainScene().Name}: router listening on {outer}");
                self.Accept().Coroutine();
            }
        }

        public class RouterComponentDestroySystem : DestroySystem<RouterComponent>
        {
            protected override void Destroy(RouterComponent self)
            {
                self.Listener.Dispose();
            }
        }

        private static async ETTask Accept(this RouterComponent self)
        {
            long instanceId = self.InstanceId;
            while (self.InstanceId == instanceId)
            {
                Socket socket;
                try
                {
                    socket = await self.Listener.AcceptAsync();
                }
                catch (Exception)
                {
                    return;
                }
                RouterNode node = self.AddChild<RouterNode>();
                node.OuterIpEndPoint = (IPEndPoint)socket.RemoteEndPoint;
                node.OuterStream = new NetworkStream(socket, true);
                self.OuterToInner(node).Coroutine();
            }
        }

        // The first frame names the target ip:port on the inner IP; then each outer frame passes
        // CheckOuterCount or is dropped.
        private static async ETTask OuterToInner(this RouterComponent self, RouterNode node)
        {
            try
            {
                node.InnerAddress = Encoding.UTF8.GetString(await Frame.Read(node.OuterStream));
                IPEndPoint target = NetworkHelper.ToIPEndPoint(node.InnerAddress);
                if (target.Address.ToString() != self.InnerIP)
                {
                    throw new Exception($"router target not on {self.InnerIP}: {node.InnerAddress}");
                }
                Socket socket = new Socket(target.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                await socket.ConnectAsync(target);
                node.InnerIpEndPoint = target;
                node.InnerStream = new NetworkStream(socket, true);
                InnerToOuter(node).Coroutine();
                while (!node.IsDisposed)
                {
                    byte[] payload = await Frame.Read(node.OuterStream);
                    node.LastRecvOuterTime = TimeHelper.ServerNow();
                    if (node.CheckOuterCount(node.LastRecvOuterTime))
                    {
                        Frame.Write(node.InnerStream, payload);
                    }
                }
            }
            catch (Exception e) when (e is not IOException and not ObjectDisposedException)
            {
                Log.Warning($"router {node.OuterIpEndPoint}: {e.Message}");
            }
            catch (Exception)
            {
            }
            Close(node);
        }

        private static async ETTask InnerToOuter(RouterNode node)
        {
            try
            {
                while (!node.IsDisposed)
                {
                    byte[] payload = await Frame.Read(node.InnerStream);
                    node.LastRecvInnerTime = TimeHelper.ServerNow();
                    Frame.Write(node.OuterStream, payload);
                }
            }
            catch (Exception)
            {
            }
            Close(node);
        }

        private static void Close(RouterNode node)
        {
            if (node.IsDisposed)
            {
                return;
            }
            node.OuterStream?.Dispose();
            node.InnerStream?.Dispose();
            node.Dispose();
        }
    }
}

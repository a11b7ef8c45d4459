// Stand-in of the game framework: messages, TCP sessions, rpc, actors and mailboxes.
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using System.Text;
using ET.Server;
using Newtonsoft.Json;

namespace ET
{
    public interface IMessage
    {
    }

    public interface IRequest : IMessage
    {
        int RpcId { get; set; }
    }

    public interface IResponse : IMessage
    {
        int RpcId { get; set; }
        int Error { get; set; }
        string Message { get; set; }
    }

    public interface IActorMessage : IMessage
    {
    }

    public interface IActorLocationMessage : IActorMessage
    {
    }

    public static class ErrorCore
    {
        // Reply of an rpc handler that threw.
        public const int ERR_RpcFail = 110000;
    }

    // Frame: 4-byte little-endian length, then [8-byte actor id, inner only] "TypeName json".
    public static class Frame
    {
        public static async ETTask<byte[]> Read(NetworkStream stream)
        {
            byte[] head = new byte[4];
            await stream.ReadExactlyAsync(head);
            byte[] payload = new byte[BinaryPrimitives.ReadInt32LittleEndian(head)];
            await stream.ReadExactlyAsync(payload);
            return payload;
        }

        public static void Write(NetworkStream stream, byte[] payload)
        {
            byte[] frame = new byte[payload.Length + 4];
            BinaryPrimitives.WriteInt32LittleEndian(frame, payload.Length);
            payload.CopyTo(frame, 4);
            stream.Write(frame);
        }

        /// <summary>
        /// The body is the message type name, a space and the message as JSON, so both ends must
        /// register the same type names in EventSystem.MessageTypes. ET itself packs a numeric
        /// opcode and a binary-serialized body, so a frame from this stub cannot be read by a real
        /// ET peer, nor the reverse.
        /// </summary>
        public static byte[] Pack(long? actorId, IMessage message)
        {
            byte[] text = $"{message.GetType().Name} {JsonConvert.SerializeObject(message)}".ToUtf8();
            if (actorId == null)
            {
                return text;
            }
            byte[] payload = new byte[text.Length + 8];
            BinaryPrimitives.WriteInt64LittleEndian(payload, actorId.Value);
            text.CopyTo(payload, 8);
            return payload;
        }

        public static IMessage Unpack(byte[] payload, int offset)
        {
            string text = Encoding.UTF8.GetString(payload, offset, payload.Length - offset);
            int space = text.IndexOf(' ');
            if (space < 0 || !EventSystem.MessageTypes.TryGetValue(text[..space], out Type type))
            {
                throw new Exception($"unknown message: {text}");
            }
            return (IMessage)JsonConvert.DeserializeObject(text[(space + 1)..], type);
        }
    }

    public class Session : Entity
    {
        // Pushed messages (no RpcId) that arrive on a client session.
        public static Action<Session, IMessage> OnPush;

        public IPEndPoint RemoteAddress { get; set; }
        public NetworkStream Stream;
        public bool Inner;
        public int RpcId;
        public Dictionary<int, ETTask<IResponse>> Requests = new Dictionary<int, ETTask<IResponse>>();
        public Action<Session, long, IMessage> Dispatch;
    }

    public static class SessionSystem
    {
        public class SessionDestroySystem : DestroySystem<Session>
        {
            protected override void Destroy(Session self)
            {
                self.Stream?.Dispose();
                foreach (ETTask<IResponse> tcs in self.Requests.Values)
                {
                    tcs.SetException(new Exception("session disposed"));
                }
                self.Requests.Clear();
            }
        }

        public static void Start(this Session self, Socket socket, bool inner, Action<Session, long, IMessage> dispatch)
        {
            socket.NoDelay = true;
            self.RemoteAddress = (IPEndPoint)socket.RemoteEndPoint;
            self.Stream = new NetworkStream(socket, true);
            self.Inner = inner;
            self.Dispatch = dispatch;
            self.ReadLoop().Coroutine();
        }

        private static async ETTask ReadLoop(this Session self)
        {
            long instanceId = self.InstanceId;
            try
            {
                while (self.InstanceId == instanceId)
                {
                    byte[] payload = await Frame.Read(self.Stream);
                    if (self.InstanceId != instanceId)
                    {
                        return;
                    }
                    try
                    {
                        self.OnFrame(payload);
                    }
                    catch (Exception e)
                    {
                        Log.Error(e);
                    }
                }
            }
            catch (Exception)
            {
                // Closed by the peer or by Dispose.
            }
            if (self.InstanceId == instanceId)
            {
                self.Dispose();
            }
        }

        private static void OnFrame(this Session self, byte[] payload)
        {
            long actorId = self.Inner ? BinaryPrimitives.ReadInt64LittleEndian(payload) : 0;
            IMessage message = Frame.Unpack(payload, self.Inner ? 8 : 0);
            if (message is IResponse response && self.Requests.Remove(response.RpcId, out ETTask<IResponse> tcs))
            {
                tcs.SetResult(response);
                return;
            }
            self.Dispatch(self, actorId, message);
        }

        public static void Send(this Session self, IMessage message)
        {
            self.Write(Frame.Pack(null, message));
        }

        // An actor message to a process's inner port.
        public static void Send(this Session self, long actorId, IMessage message)
        {
            self.Write(Frame.Pack(actorId, message));
        }

        public static void Write(this Session self, byte[] payload)
        {
            if (self.IsDisposed)
            {
                return;
            }
            try
            {
                Frame.Write(self.Stream, payload);
            }
            catch (Exception e)
            {
                Log.Warning($"session {self.RemoteAddress} write failed: {e.Message}");
                self.Dispose();
            }
        }

        /// <summary>
        /// The task completes with whatever response arrives, even one whose Error is set, so
        /// callers must check Error themselves. ET's Session instead fails the task with an
        /// exception when the response carries an rpc error code.
        /// </summary>
        public static ETTask<IResponse> Call(this Session self, IRequest request)
        {
            request.RpcId = ++self.RpcId;
            ETTask<IResponse> tcs = ETTask<IResponse>.Create();
            self.Requests[request.RpcId] = tcs;
            self.Send(request);
            return tcs;
        }
    }

    public static class NetClient
    {
        // A session to ip:port on the main thread; through a router, the first frame names the target.
        public static Session Connect(Entity parent, string address, string routerAddress = null)
        {
            IPEndPoint endPoint = NetworkHelper.ToIPEndPoint(routerAddress ?? address);
            Socket socket = new Socket(endPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            socket.Connect(endPoint);
            Session session = parent.AddChild<Session>();
            session.Start(socket, false, (s, _, message) => Session.OnPush?.Invoke(s, message));
            if (routerAddress != null)
            {
                session.Write(address.ToUtf8());
            }
            return session;
        }
    }

    public class SessionAcceptTimeoutComponent : Entity
    {
    }

    public static class SessionAcceptTimeoutComponentSystem
    {
        public class SessionAcceptTimeoutComponentAwakeSystem : AwakeSystem<SessionAcceptTimeoutComponent>
        {
            protected override void Awake(SessionAcceptTimeoutComponent self)
            {
                self.Timeout().Coroutine();
            }
        }

        // Closes the session after 5 s unless a handler removed this component.
        private static async ETTask Timeout(this SessionAcceptTimeoutComponent self)
        {
            long instanceId = self.InstanceId;
            await TimerComponent.Instance.WaitAsync(5000);
            if (self.InstanceId == instanceId)
            {
                self.Parent.Dispose();
            }
        }
    }

    public class SessionLockComponent : Entity
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class MessageHandlerAttribute : Attribute
    {
        public SceneType SceneType { get; }

        public MessageHandlerAttribute(SceneType sceneType)
        {
            this.SceneType = sceneType;
        }
    }

    public interface IMHandler
    {
        Type MessageType { get; }
        ETTask Handle(Session session, IMessage message);
    }

    public abstract class AMRpcHandler<Request, Response> : IMHandler where Request : class, IRequest where Response : class, IResponse, new()
    {
        public Type MessageType => typeof(Request);

        public async ETTask Handle(Session session, IMessage message)
        {
            Request request = (Request)message;
            Response response = new Response();
            long instanceId = session.InstanceId;
            bool replied = false;

            void Reply()
            {
                if (replied || session.InstanceId != instanceId)
                {
                    return;
                }
                replied = true;
                response.RpcId = request.RpcId;
                session.Send(response);
            }

            try
            {
                await this.Run(session, request, response, Reply);
            }
            catch (Exception e)
            {
                Log.Error(e);
                if (!replied)
                {
                    response.Error = ErrorCore.ERR_RpcFail;
                    response.Message = e.Message;
                    Reply();
                }
            }
        }

        protected abstract ETTask Run(Session session, Request request, Response response, Action reply);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActorMessageHandlerAttribute : Attribute
    {
        public SceneType SceneType { get; }

        public ActorMessageHandlerAttribute(SceneType sceneType)
        {
            this.SceneType = sceneType;
        }
    }

    public interface IMActorHandler
    {
        Type MessageType { get; }
        ETTask Handle(Entity entity, IMessage message);
    }

    public abstract class AMActorHandler<E, Message> : IMActorHandler where E : Entity where Message : class, IActorMessage
    {
        public Type MessageType => typeof(Message);

        public ETTask Handle(Entity entity, IMessage message) => this.Run((E)entity, (Message)message);

        protected abstract ETTask Run(E entity, Message message);
    }

    public abstract class AMActorLocationHandler<E, Message> : IMActorHandler where E : Entity where Message : class, IActorLocationMessage
    {
        public Type MessageType => typeof(Message);

        public ETTask Handle(Entity entity, IMessage message) => this.Run((E)entity, (Message)message);

        protected abstract ETTask Run(E entity, Message message);
    }

    public enum MailboxType
    {
        UnOrderedMessage,
        GateSession,
    }

    public class MailBoxComponent : Entity
    {
        public MailboxType MailboxType;
    }

    public static class MailBoxComponentSystem
    {
        public class MailBoxComponentAwakeSystem : AwakeSystem<MailBoxComponent, MailboxType>
        {
            protected override void Awake(MailBoxComponent self, MailboxType mailboxType)
            {
                self.MailboxType = mailboxType;
            }
        }
    }
}

namespace ET.Server
{
    public static partial class MessageHelper
    {
        public static void SendActor(long actorId, IActorMessage message)
        {
            int process = IdGenerater.ProcessOf(actorId);
            if (process == Options.Instance.Process)
            {
                Deliver(actorId, message);
                return;
            }
            if (StartProcessConfigCategory.Instance.Get(process) == null)
            {
                Log.Warning($"actor not found: {actorId} {message.GetType().Name}");
                return;
            }
            Root.Instance.Scene.GetComponent<NetInnerComponent>().Get(process).Send(actorId, message);
        }

        // To the entity registered under actorId in this process, through its mailbox.
        public static void Deliver(long actorId, IMessage message)
        {
            Entity entity = Root.Instance.Get(actorId);
            MailBoxComponent mailBox = entity?.GetComponent<MailBoxComponent>();
            if (mailBox == null)
            {
                Log.Warning($"actor not found: {actorId} {message.GetType().Name}");
                return;
            }
            if (mailBox.MailboxType == MailboxType.GateSession)
            {
                ((Session)entity).Send(message);
                return;
            }
            SceneType sceneType = entity.DomainScene().SceneType;
            bool handled = false;
            foreach ((SceneType st, IMActorHandler handler) in EventSystem.ActorHandlers.GetValueOrDefault(message.GetType()) ?? new())
            {
                if (st == sceneType)
                {
                    handled = true;
                    handler.Handle(entity, message).Coroutine();
                }
            }
            if (!handled)
            {
                Log.Error($"no actor handler: {message.GetType().Name} {sceneType}");
            }
        }

        // An outer request or message to the handler of the session's domain SceneType.
        public static void Dispatch(Session session, IMessage message)
        {
            SceneType sceneType = session.DomainScene().SceneType;
            bool handled = false;
            foreach ((SceneType st, IMHandler handler) in EventSystem.MessageHandlers.GetValueOrDefault(message.GetType()) ?? new())
            {
                if (st == sceneType)
                {
                    handled = true;
                    handler.Handle(session, message).Coroutine();
                }
            }
            if (!handled)
            {
                Log.Error($"no message handler: {message.GetType().Name} {sceneType}");
            }
        }

        // Accepts sessions on the listener until its owner is disposed.
        public static async ETTask Accept(Entity owner, Socket listener, bool inner, Action<Session, long, IMessage> dispatch)
        {
            long instanceId = owner.InstanceId;
            while (owner.InstanceId == instanceId)
            {
                Socket socket;
                try
                {
                    socket = await listener.AcceptAsync();
                }
                catch (Exception)
                {
                    return;
                }
                Session session = owner.AddChild<Session>();
                if (!inner)
                {
                    session.AddComponent<SessionAcceptTimeoutComponent>();
                }
                session.Start(socket, inner, dispatch);
            }
        }

        public static Socket Listen(IPEndPoint endPoint)
        {
            Socket listener = new Socket(endPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            listener.Bind(endPoint);
            listener.Listen();
            return listener;
        }
    }

    public class NetServerComponent : Entity
    {
        public Socket Listener;
    }

    public static class NetServerComponentSystem
    {
        public class NetServerComponentAwakeSystem : AwakeSystem<NetServerComponent, IPEndPoint>
        {
            protected override void Awake(NetServerComponent self, IPEndPoint endPoint)
            {
                self.Listener = MessageHelper.Listen(endPoint);
                Log.Info($"{self.DomainScene().Name}: listening on {endPoint}");
                MessageHelper.Accept(self, self.Listener, false, (s, _, m) => MessageHelper.Dispatch(s, m)).Coroutine();
            }
        }

        public class NetServerComponentDestroySystem : DestroySystem<NetServerComponent>
        {
            protected override void Destroy(NetServerComponent self)
            {
                self.Listener.Dispose();
            }
        }
    }

    // The process's inner port: frames carry the target actor id. Also holds sessions to other processes.
    public class NetInnerComponent : Entity
    {
        public Socket Listener;
        public Dictionary<int, Session> Processes = new Dictionary<int, Session>();
    }

    public static class NetInnerComponentSystem
    {
        public class NetInnerComponentAwakeSystem : AwakeSystem<NetInnerComponent, IPEndPoint>
        {
            protected override void Awake(NetInnerComponent self, IPEndPoint endPoint)
            {
                self.Listener = MessageHelper.Listen(endPoint);
                Log.Info($"inner: listening on {endPoint}");
                MessageHelper.Accept(self, self.Listener, true, (_, actorId, m) => MessageHelper.Deliver(actorId, m)).Coroutine();
            }
        }

        public class NetInnerComponentDestroySystem : DestroySystem<NetInnerComponent>
        {
            protected override void Destroy(NetInnerComponent self)
            {
                self.Listener.Dispose();
            }
        }

        public static Session Get(this NetInnerComponent self, int process)
        {
            if (!self.Processes.TryGetValue(process, out Session session) || session.IsDisposed)
            {
                string address = StartProcessConfigCategory.Instance.Get(process).InnerIPPort.ToString();
                self.Processes[process] = session = NetClient.Connect(self, address);
            }
            return session;
        }
    }

    public class ActorMessageSenderComponent : Entity
    {
    }

    public class ActorMessageDispatcherComponent : Entity
    {
    }

    public class LocationProxyComponent : Entity
    {
    }

    public class LocationConfirmComponent : Entity
    {
    }

    public class ActorLocationSenderComponent : Entity
    {
        public static ActorLocationSenderComponent Instance;
        public long CheckTimer;
    }

    public class ActorLocationSender : Entity
    {
        public long LastSendOrRecvTime;
    }

    public static class ActorLocationSenderComponentSystem
    {
        // Disposes senders idle for over a minute.
        public static void Check(this ActorLocationSenderComponent self)
        {
            long now = TimeHelper.ServerNow();
            foreach (Entity child in self.Children.Values.ToArray())
            {
                if (child is ActorLocationSender sender && now - sender.LastSendOrRecvTime > 60 * 1000)
                {
                    sender.Dispose();
                }
            }
        }
    }
}

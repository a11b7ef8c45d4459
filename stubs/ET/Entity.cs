// Stand-in of the game framework: entities, scenes, systems, events and the handler registry.
using System.Reflection;
using ET.Server;
using Newtonsoft.Json;

namespace ET
{
    public enum SceneType
    {
        None = 0,
        Init = 1,
        GateMatchServer = 2,
        Realm = GateMatchServer,
        GateServer = 3,
        Http = GateServer,
        GameServer = 4,
        Map = GameServer,
        BechmarkServer = 5,
        Gate = BechmarkServer,
        LocationServer = 6,
        Location = 7,
        Robot = 8,
        BechmarkClient = 9,
    }

    public class Entity
    {
        public long Id { get; set; }

        [JsonIgnore]
        public long InstanceId { get; set; }

        [JsonIgnore]
        public bool IsDisposed { get; private set; }

        [JsonIgnore]
        public Entity Parent { get; private set; }

        [JsonIgnore]
        public Dictionary<long, Entity> Children { get; } = new Dictionary<long, Entity>();

        private readonly Dictionary<Type, Entity> components = new Dictionary<Type, Entity>();
        private bool isComponent;

        internal void Attach(Entity parent, bool asComponent)
        {
            if (parent != null)
            {
                if (asComponent)
                {
                    if (parent.components.ContainsKey(this.GetType()))
                    {
                        throw new Exception($"component already added: {this.GetType().Name}");
                    }
                    parent.components.Add(this.GetType(), this);
                }
                else
                {
                    parent.Children.Add(this.Id, this);
                }
            }
            this.Parent = parent;
            this.isComponent = asComponent;
            Root.Instance.Add(this);
        }

        private T Create<T>(long id, bool asComponent) where T : Entity, new()
        {
            T entity = new T { Id = id, InstanceId = IdGenerater.Instance.GenerateInstanceId() };
            entity.Attach(this, asComponent);
            return entity;
        }

        /// <summary>
        /// The bool argument is ignored in this stub; in ET the matching argument chooses whether
        /// the new entity is taken from the object pool.
        /// </summary>
        public T AddComponent<T>(bool active = false) where T : Entity, new()
        {
            T c = this.Create<T>(this.Id, true);
            EventSystem.Awake(c);
            return c;
        }

        public T AddComponent<T, A>(A a, bool active = false) where T : Entity, new()
        {
            T c = this.Create<T>(this.Id, true);
            EventSystem.Awake(c, a);
            return c;
        }

        public T AddComponent<T, A, B>(A a, B b, bool active = false) where T : Entity, new()
        {
            T c = this.Create<T>(this.Id, true);
            EventSystem.Awake(c, a, b);
            return c;
        }

        public T GetComponent<T>() where T : Entity
        {
            return this.components.TryGetValue(typeof(T), out Entity c) ? (T)c : null;
        }

        public void RemoveComponent<T>() where T : Entity
        {
            this.GetComponent<T>()?.Dispose();
        }

        public T AddChild<T>() where T : Entity, new()
        {
            T child = this.Create<T>(IdGenerater.Instance.GenerateInstanceId(), false);
            EventSystem.Awake(child);
            return child;
        }

        public T AddChild<T, A, B>(A a, B b) where T : Entity, new()
        {
            T child = this.Create<T>(IdGenerater.Instance.GenerateInstanceId(), false);
            EventSystem.Awake(child, a, b);
            return child;
        }

        public T AddChildWithId<T, A>(long id, A a) where T : Entity, new()
        {
            T child = this.Create<T>(id, false);
            EventSystem.Awake(child, a);
            return child;
        }

        public T GetChild<T>(long id) where T : Entity
        {
            return this.Children.TryGetValue(id, out Entity child) ? child as T : null;
        }

        public Scene DomainScene()
        {
            Entity e = this;
            while (e != null && e is not Scene)
            {
                e = e.Parent;
            }
            return (Scene)e;
        }

        public int DomainZone() => this.DomainScene()?.Zone ?? 0;

        // Children and components first, then the Destroy system; the parent chain stays until the end.
        public void Dispose()
        {
            if (this.IsDisposed)
            {
                return;
            }
            this.IsDisposed = true;
            foreach (Entity child in this.Children.Values.ToArray())
            {
                child.Dispose();
            }
            foreach (Entity c in this.components.Values.ToArray())
            {
                c.Dispose();
            }
            EventSystem.Destroy(this);
            Root.Instance.Remove(this.InstanceId);
            this.InstanceId = 0;
            if (this.Parent != null)
            {
                if (this.isComponent)
                {
                    this.Parent.components.Remove(this.GetType());
                }
                else
                {
                    this.Parent.Children.Remove(this.Id);
                }
            }
            this.Parent = null;
        }
    }

    public class Scene : Entity
    {
        public SceneType SceneType { get; set; }
        public int Zone { get; set; }
        public string Name { get; set; }
    }

    public static class EntitySceneFactory
    {
        public static Scene CreateScene(long id, long instanceId, int zone, SceneType sceneType, string name, Entity parent = null)
        {
            Scene scene = new Scene { Id = id, InstanceId = instanceId, Zone = zone, SceneType = sceneType, Name = name };
            scene.Attach(parent, false);
            Log.Info($"scene {name}: {sceneType}, zone {zone}, instanceId {instanceId}");
            return scene;
        }
    }

    public static class SceneHelper
    {
        public static Scene DomainScene(Entity entity) => entity.DomainScene();

        public static int DomainZone(Entity entity) => entity.DomainZone();
    }

    // Root scene (SceneType.Init) and the registry of live entities by InstanceId.
    public class Root
    {
        public static Root Instance;

        public Scene Scene { get; }

        private readonly Dictionary<long, Entity> entities = new Dictionary<long, Entity>();

        public Root()
        {
            Instance = this;
            this.Scene = EntitySceneFactory.CreateScene(0, IdGenerater.Instance.GenerateInstanceId(), 0, SceneType.Init, "Root");
        }

        public Entity Get(long instanceId) => this.entities.GetValueOrDefault(instanceId);

        internal void Add(Entity entity) => this.entities[entity.InstanceId] = entity;

        internal void Remove(long instanceId) => this.entities.Remove(instanceId);
    }

    // An InstanceId holds its process in the bits above 40; scene config ids sit below 2^20.
    public class IdGenerater
    {
        public static IdGenerater Instance { get; } = new IdGenerater();

        private long instanceValue = 1 << 20;
        private long unitValue;

        public static long InstanceIdOf(int process, long value) => ((long)process << 40) | value;

        public static int ProcessOf(long instanceId) => (int)(instanceId >> 40);

        public long GenerateInstanceId() => InstanceIdOf(Options.Instance.Process, ++this.instanceValue);

        public long GenerateUnitId(int zone)
        {
            long seconds = DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 1577836800;
            return ((long)zone << 48) | (seconds << 16) | (++this.unitValue & 0xFFFF);
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ObjectSystemAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class FriendOfAttribute : Attribute
    {
        public FriendOfAttribute(Type type)
        {
        }
    }

    public interface ISystem
    {
        Type EntityType { get; }
    }

    public interface IAwakeSystem
    {
        void Run(Entity e);
    }

    public interface IAwakeSystem<A>
    {
        void Run(Entity e, A a);
    }

    public interface IAwakeSystem<A, B>
    {
        void Run(Entity e, A a, B b);
    }

    public interface IDestroySystem
    {
        void Run(Entity e);
    }

    public abstract class AwakeSystem<T> : ISystem, IAwakeSystem where T : Entity
    {
        public Type EntityType => typeof(T);

        public void Run(Entity e) => this.Awake((T)e);

        protected abstract void Awake(T self);
    }

    public abstract class AwakeSystem<T, A> : ISystem, IAwakeSystem<A> where T : Entity
    {
        public Type EntityType => typeof(T);

        public void Run(Entity e, A a) => this.Awake((T)e, a);

        protected abstract void Awake(T self, A a);
    }

    public abstract class AwakeSystem<T, A, B> : ISystem, IAwakeSystem<A, B> where T : Entity
    {
        public Type EntityType => typeof(T);

        public void Run(Entity e, A a, B b) => this.Awake((T)e, a, b);

        protected abstract void Awake(T self, A a, B b);
    }

    public abstract class DestroySystem<T> : ISystem, IDestroySystem where T : Entity
    {
        public Type EntityType => typeof(T);

        public void Run(Entity e) => this.Destroy((T)e);

        protected abstract void Destroy(T self);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class EventAttribute : Attribute
    {
        public SceneType SceneType { get; }

        public EventAttribute(SceneType sceneType)
        {
            this.SceneType = sceneType;
        }
    }

    public abstract class BEvent<T>
    {
        public ETTask Handle(T args) => this.OnEvent(args);

        protected abstract ETTask OnEvent(T args);
    }

    public static class EventType
    {
        public struct EntryEvent2
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class InvokeAttribute : Attribute
    {
        public int Type { get; }

        public InvokeAttribute(int type)
        {
            this.Type = type;
        }
    }

    public class ObjectWait : Entity
    {
        public Dictionary<Type, object> Tcss = new Dictionary<Type, object>();
    }

    public static class ObjectWaitSystem
    {
        public static ETTask<T> Wait<T>(this ObjectWait self)
        {
            // This stub has no timeout or cancellation; ET's ObjectWait.Wait also takes a
            // cancellation token and has an overload that gives up after a timeout.
            ETTask<T> tcs = ETTask<T>.Create();
            self.Tcss[typeof(T)] = tcs;
            return tcs;
        }

        public static void Notify<T>(this ObjectWait self, T obj)
        {
            if (self.Tcss.Remove(typeof(T), out object tcs))
            {
                ((ETTask<T>)tcs).SetResult(obj);
            }
        }
    }

    // Systems, handlers, events and timers of the scanned assembly.
    public static class EventSystem
    {
        private static readonly Dictionary<(Type, Type), object> systems = new Dictionary<(Type, Type), object>();
        private static readonly Dictionary<Type, List<(SceneType, object)>> events = new Dictionary<Type, List<(SceneType, object)>>();
        public static readonly Dictionary<string, Type> MessageTypes = new Dictionary<string, Type>();
        public static readonly Dictionary<Type, List<(SceneType, IMHandler)>> MessageHandlers = new Dictionary<Type, List<(SceneType, IMHandler)>>();
        public static readonly Dictionary<Type, List<(SceneType, IMActorHandler)>> ActorHandlers = new Dictionary<Type, List<(SceneType, IMActorHandler)>>();
        public static readonly Dictionary<(SceneType, string), IHttpHandler> HttpHandlers = new Dictionary<(SceneType, string), IHttpHandler>();
        public static readonly Dictionary<int, ITimer> Timers = new Dictionary<int, ITimer>();

        private static void AddTo<K, V>(Dictionary<K, List<V>> dict, K key, V value)
        {
            if (!dict.TryGetValue(key, out List<V> list))
            {
                dict[key] = list = new List<V>();
            }
            list.Add(value);
        }

        public static void Scan(Assembly assembly)
        {
            foreach (Type type in assembly.GetTypes())
            {
                if (type.IsAbstract || type.IsInterface || type.ContainsGenericParameters)
                {
                    continue;
                }
                if (typeof(IMessage).IsAssignableFrom(type))
                {
                    MessageTypes[type.Name] = type;
                    continue;
                }
                object instance = null;
                if (typeof(ISystem).IsAssignableFrom(type))
                {
                    instance = Activator.CreateInstance(type);
                    foreach (Type i in type.GetInterfaces())
                    {
                        if (i != typeof(ISystem))
                        {
                            systems[(((ISystem)instance).EntityType, i)] = instance;
                        }
                    }
                }
                if (type.GetCustomAttribute<MessageHandlerAttribute>() is { } mh)
                {
                    IMHandler h = (IMHandler)Activator.CreateInstance(type);
                    AddTo(MessageHandlers, h.MessageType, (mh.SceneType, h));
                }
                if (type.GetCustomAttribute<ActorMessageHandlerAttribute>() is { } ah)
                {
                    IMActorHandler h = (IMActorHandler)Activator.CreateInstance(type);
                    AddTo(ActorHandlers, h.MessageType, (ah.SceneType, h));
                }
                if (type.GetCustomAttribute<HttpHandlerAttribute>() is { } hh)
                {
                    HttpHandlers[(hh.SceneType, hh.Path)] = (IHttpHandler)Activator.CreateInstance(type);
                }
                if (type.GetCustomAttribute<EventAttribute>() is { } ev)
                {
                    for (Type t = type.BaseType; t != null; t = t.BaseType)
                    {
                        if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(BEvent<>))
                        {
                            AddTo(events, t.GetGenericArguments()[0], (ev.SceneType, Activator.CreateInstance(type)));
                        }
                    }
                }
                if (type.GetCustomAttribute<InvokeAttribute>() is { } inv && typeof(ITimer).IsAssignableFrom(type))
                {
                    Timers[inv.Type] = (ITimer)Activator.CreateInstance(type);
                }
            }
        }

        private static T Get<T>(Entity e) where T : class
        {
            return systems.TryGetValue((e.GetType(), typeof(T)), out object s) ? (T)s : null;
        }

        public static void Awake(Entity e) => Get<IAwakeSystem>(e)?.Run(e);

        public static void Awake<A>(Entity e, A a) => Get<IAwakeSystem<A>>(e)?.Run(e, a);

        public static void Awake<A, B>(Entity e, A a, B b) => Get<IAwakeSystem<A, B>>(e)?.Run(e, a, b);

        public static void Destroy(Entity e)
        {
            try
            {
                Get<IDestroySystem>(e)?.Run(e);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        // Runs the [Event] handlers whose SceneType equals the scene's.
        public static void Publish<T>(Scene scene, T args)
        {
            // Only an exact SceneType match runs here, so a handler registered with SceneType.None
            // runs only for None scenes; ET's own Publish also runs None handlers for every scene.
            if (!events.TryGetValue(typeof(T), out List<(SceneType, object)> list))
            {
                return;
            }
            foreach ((SceneType sceneType, object handler) in list)
            {
                if (sceneType == scene.SceneType)
                {
                    ((BEvent<T>)handler).Handle(args).Coroutine();
                }
            }
        }
    }
}

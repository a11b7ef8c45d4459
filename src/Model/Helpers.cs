/*
 * Holds small shared helpers: mutable tuples with one, three and sixteen fields, an empty class
 * that serializes as {}, a marker struct, a summing helper for attribute dictionaries and a
 * shortcut for sending to a player's client.
 */
namespace ET.Server
{
    /// <summary>
    /// Unlike System.Tuple, the fields are public and writable, so a holder can be updated in
    /// place.
    /// </summary>
    public class MyTuple<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13, T14, T15, T16>
    {
        public T1 Item1;
        public T2 Item2;
        public T3 Item3;
        public T4 Item4;
        public T5 Item5;
        public T6 Item6;
        public T7 Item7;
        public T8 Item8;
        public T9 Item9;
        public T10 Item10;
        public T11 Item11;
        public T12 Item12;
        public T13 Item13;
        public T14 Item14;
        public T15 Item15;
        public T16 Item16;

        public MyTuple(T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, T8 item8,
            T9 item9, T10 item10, T11 item11, T12 item12, T13 item13, T14 item14, T15 item15, T16 item16)
        {
            Item1 = item1;
            Item2 = item2;
            Item3 = item3;
            Item4 = item4;
            Item5 = item5;
            Item6 = item6;
            Item7 = item7;
            Item8 = item8;
            Item9 = item9;
            Item10 = item10;
            Item11 = item11;
            Item12 = item12;
            Item13 = item13;
            Item14 = item14;
            Item15 = item15;
            Item16 = item16;
        }
    }

    public class MyTuple<T1, T2, T3>
    {
        public T1 Item1;
        public T2 Item2;
        public T3 Item3;

        public MyTuple(T1 item1, T2 item2, T3 item3)
        {
            Item1 = item1;
            Item2 = item2;
            Item3 = item3;
        }
    }

    public class MyTuple<T1>
    {
        public T1 Item1;

        public MyTuple(T1 item1)
        {
            Item1 = item1;
        }
    }

    public class EmptyJsonObject
    {
    }

    public static class AttributeHelper
    {
        public static void AddData2AllData(Dictionary<PlayerBtlData, int> from, Dictionary<PlayerBtlData, int> to)
        {
            foreach (KeyValuePair<PlayerBtlData, int> kv in from)
            {
                // A key missing from "to" starts at 0, and keys found only in "to" are left alone.
                // Example: from {Attack:5} into {Attack:3, HP:7} gives {Attack:8, HP:7}.
                to[kv.Key] = to.GetValueOrDefault(kv.Key) + kv.Value;
            }
        }
    }

    public struct Wait_PlayerReady
    {
    }

    public static partial class MessageHelper
    {
        public static void SendToClient(WNPlayer player, IActorMessage message)
        {
            // The message goes to the actor id stored on the player; the player's Session field is
            // not used.
            SendActor(player.GameSessionActorId, message);
        }
    }
}

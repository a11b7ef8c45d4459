// ReSharper disable once CheckNamespace
namespace ET.Server
{
    [FriendOf(typeof (PlayerBtlComponent))]
    public static class PlayerBtlComponentSystem
    {
        public class PlayerBtlComponentAwakeSystem : AwakeSystem<PlayerBtlComponent, WNPlayer>
        {
            /// <summary>
            /// Init and GetBattleServerEffects read CharacterProp, so a null BasicProp here only
            /// produces a warning and leaves those calls without config data.
            /// </summary>
            protected override void Awake(PlayerBtlComponent self, WNPlayer player)
            {
                Log.Info("创建玩家属性组件...");
                self.Player = player;
                self.CharacterProp = player.BasicProp;

                if (self.CharacterProp == null)
                {
                    Log.Warning($"PlayerBtlComponentSystem 玩家职业信息为空: playerId={player.GetId()}, 职业={player.GetPro()}");
                }
            }
        }


        public class PlayerBtlComponentDestroySystem : DestroySystem<PlayerBtlComponent>
        {
            protected override void Destroy(PlayerBtlComponent self)
            {
            }
        }

        /// <summary>
        /// The base data must be computed before CalFinalData, which copies it into AllInflus.
        /// </summary>
        public static void Init(this PlayerBtlComponent self)
        {
            CalProLvlData(self);
            CalFinalData(self);
        }

        public static void CalProLvlData(this PlayerBtlComponent self)
        {
            // Cleared first, so calling Init again rebuilds the data instead of stacking onto it.
            self.Data_Pro_Lv.Clear();
            Dictionary<PlayerBtlData, int> dicProLv = new();
            // Starts from the profession's initial MaxHP and Attack and its base move and attack
            // speed.
            dicProLv.TryAdd(PlayerBtlData.MaxHP, self.CharacterProp.InitMaxHP);
            dicProLv.TryAdd(PlayerBtlData.Attack, self.CharacterProp.InitAttack);
            dicProLv.TryAdd(PlayerBtlData.MoveSpeed, self.CharacterProp.BaseMoveSpeed);
            dicProLv.TryAdd(PlayerBtlData.AttackSpeed, self.CharacterProp.BaseAtkSpeed);
            AttributeHelper.AddData2AllData(dicProLv, self.Data_Pro_Lv);
        }

        public static void CalFinalData(this PlayerBtlComponent self)
        {
            CalModuleData(self);
        }

        //功能模块影响
        public static void CalModuleData(this PlayerBtlComponent self)
        {
            // AllInflus is rebuilt from scratch and currently draws only on Data_Pro_Lv.
            self.AllInflus.Clear();

            //各种来源的属性
            AttributeHelper.AddData2AllData(self.Data_Pro_Lv, self.AllInflus);
        }

        public static int GetAllInflus(this PlayerBtlComponent self, PlayerBtlData key)
        {
            // A missing attribute reads as 0.
            return self.AllInflus.TryGetValue(key, out int value) ? value : 0;
        }

        public static Dictionary<string, float> GetBattleServerEffects(this PlayerBtlComponent self)
        {
            Dictionary<string, float> buffValues = new();
            //正常四个属性
            foreach (KeyValuePair<PlayerBtlData, int> keyValue in self.AllInflus.Where(keyValue => keyValue.Value > 0))
            {
                buffValues.Add(keyValue.Key.ToString(), keyValue.Value);
            }

            //移动速度
            float moveSpeed = buffValues.TryGetValue(PlayerBtlData.MoveSpeed.ToString(), out float speed) ? speed : 0;
            // If Tenthousand is 10000, an _InitSpeed of 6 and a MoveSpeed of 15000 give 6 × 1.5 =
            // 9. A missing MoveSpeed gives 0.
            float realSpeed = self.CharacterProp._InitSpeed * (moveSpeed / self.Tenthousand); //实际速度 = 职业基础速度 * (属性值 / 10000)

            // The real speed replaces the "MoveSpeed" value that the loop above may have added.
            buffValues["MoveSpeed"] = realSpeed;

            // The returned map always contains a MoveSpeed key.
            return buffValues;
        }
    }
}

// ReSharper disable once CheckNamespace
namespace ET.Server
{
    [FriendOf(typeof (PlayerSkillComponent))]
    public static class PlayerSkillComponentSystem
    {
        public class PlayerSkillComponentAwakeSystem : AwakeSystem<PlayerSkillComponent, WNPlayer>
        {
            protected override void Awake(PlayerSkillComponent self, WNPlayer player)
            {
                Log.Info("创建玩家技能组件...");
                self.Player = player;
            }
        }

        public class PlayerSkillComponentDestroySystem : DestroySystem<PlayerSkillComponent>
        {
            protected override void Destroy(PlayerSkillComponent self)
            {
            }
        }

        /// <summary>
        /// Replaces Data with a new list, so any skills held before are discarded.
        /// </summary>
        public static void Init(this PlayerSkillComponent self)
        {
            self.Data = new PlayerSkillInfo();
            self.Data.Skills = new List<Struct.PlayerSkillBaseData>();

            //职业的初始技能
            CharacterConfig config = ConfigSingleton<CharacterConfigCategory>.Instance.Get(PlayerSystem.GetPro(self.Player));
            // Each non-null InitSkillList entry of the player's profession becomes an unlocked
            // skill. Its value1 and value2 are passed as the first two constructor arguments, with
            // 0 as the last.
            if (config != null && config.InitSkillList.Count > 0)
            {
                foreach (Struct.IntIntData intIntData in config.InitSkillList.Where(intIntData => intIntData != null))
                {
                    self.Data.Skills.Add(new Struct.PlayerSkillBaseData(intIntData.value1, intIntData.value2, true, 0L));
                }
            }

            // The battle-server skill list is computed once here, so later changes to Data.Skills
            // are not reflected until Init runs again.
            self.ToJson4BattleServerSkills = ToJson4BattleServerSkills(self);
        }

        /// <summary>
        /// 存库
        /// </summary>
        /// <param name="self"></param>
        private static async ETTask Save(this PlayerSkillComponent self)
        {
            // Saving is skipped with a debug log when Init has not created Data.
            if (self.Data == null)
            {
                Log.Debug("保存玩家技能组件数据, Data is null");
                return;
            }

            // Stamps the player's id on the record before writing it to the zone database.
            self.Data.Id = self.Player.GetId();
            await DBComponentSystem.Save(DBManagerComponent.Instance.GetZoneDB(self.DomainZone()), self.Data);
        }

        /// <summary>
        /// 被动技能数据
        /// </summary>
        /// <param name="self"></param>
        /// <returns></returns>
        private static IEnumerable<Struct.SkillInfo> GetPassiveSkillInfoBS(this PlayerSkillComponent self)
        {
            List<Struct.SkillInfo> list = new List<Struct.SkillInfo>();
            // Scans every skill config and keeps the passive ones that belong to the player's
            // profession.
            foreach (SkillConfig config in ConfigSingleton<SkillConfigCategory>.Instance.GetAll().Values.Where(prop => prop != null))
            {
                if (config.ProId != self.Player.GetPro() || config.SkillType != (int)SkillType.被动)
                {
                    continue;
                }

                Struct.SkillInfo skillInfo = new Struct.SkillInfo();
                skillInfo.type = config.SkillType;
                skillInfo.id = config.Id;
                // Each passive is sent at level 1 with zero time, cooldown and flag.
                skillInfo.level = 1;
                skillInfo.skillTime = 0L;
                skillInfo.cdTime = 0;
                skillInfo.flag = 0;
                skillInfo.autoLaunch = false; //被动技能不走这边设置为true

                list.Add(skillInfo);
            }

            return list;
        }

        private static List<Struct.SkillInfo> ToJson4BattleServerSkills(this PlayerSkillComponent self)
        {
            List<Struct.SkillInfo> skills = new List<Struct.SkillInfo>();
            // Null and locked skills are skipped.
            foreach (Struct.PlayerSkillBaseData skill in self.Data.Skills.Where(skill => skill != null))
            {
                if (!skill.unlock)
                    continue;

                SkillConfig config = ConfigSingleton<SkillConfigCategory>.Instance.Get(skill.id);
                // Passive and unknown skills are left out here, because passives come from
                // GetPassiveSkillInfoBS and adding them here would list them twice.
                if (null != config && !SkillHelper.IsPassive(config))
                    skills.Add(SkillHelper.NewSkillInfo(skill));
            }

            // Active skills come first and the profession's passives are appended after them.
            skills.AddRange(self.GetPassiveSkillInfoBS());
            return skills;
        }
    }
}

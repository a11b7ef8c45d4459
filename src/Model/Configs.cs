/*
 * Declares the config row types for maps, characters, skills and monsters. Each row type is paired
 * with a ConfigCategory subclass that names the category type and its row class. Rows are plain
 * get/set properties with an integer Id, so their values are whatever the loader fills in; nothing
 * here checks them.
 */
namespace ET.Server
{
    public class MapConfig : IConfig
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int Type { get; set; }
        public int TemplateID { get; set; }
        public int MonsterHard { get; set; }
        public int ignorePkRule { get; set; }
        public int AutoFight { get; set; }
        public int AreaType { get; set; }
        public int RideMount { get; set; }
        public int killInterval { get; set; }
        public int killFullNum { get; set; }
        public int killFullCollSec { get; set; }
    }

    /// <summary>
    /// The body is empty; all lookup behaviour comes from the ConfigCategory base.
    /// </summary>
    public class MapConfigCategory : ConfigCategory<MapConfigCategory, MapConfig>
    {
    }

    public class CharacterConfig : IConfig
    {
        public int Id { get; set; }
        public int TemplateId { get; set; }
        /// <summary>
        /// A list of integer pairs; what value1 and value2 mean is decided by the code that reads
        /// it.
        /// </summary>
        public List<Struct.IntIntData> InitSkillList { get; set; }
        public int InitMaxHP { get; set; }
        public int InitAttack { get; set; }
        public int BaseMoveSpeed { get; set; }
        public int BaseAtkSpeed { get; set; }
        public int _InitSpeed { get; set; }
    }

    public class CharacterConfigCategory : ConfigCategory<CharacterConfigCategory, CharacterConfig>
    {
    }

    public class SkillConfig : IConfig
    {
        public int Id { get; set; }
        public int ProId { get; set; }
        public int SkillType { get; set; }
    }

    public class SkillConfigCategory : ConfigCategory<SkillConfigCategory, SkillConfig>
    {
    }

    public class MonsterConfig : IConfig
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int Atype { get; set; }
    }

    public class MonsterCategory : ConfigCategory<MonsterCategory, MonsterConfig>
    {
    }
}

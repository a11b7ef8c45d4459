/*
 * Defines plain data classes in namespace Struct: monster units, per-player damage reports, skill
 * states, integer pairs and an event message. They have no logic beyond constructors that copy
 * their arguments.
 */
namespace Struct
{
    public class MonsterUnit
    {
        public int id;
        public int force;
        public string flag;
        public float x;
        public float y;
        public bool autoGuard;
    }

    public class BattleReports
    {
        public uint ID;
        public string PlayerUUID;
        public int TemplateId;
        public string Name;
        public int Force;
        public int TotalDamage;

        public BattleReports(uint id, string playerUUID, int templateId, string name, int force, int totalDamage)
        {
            ID = id;
            PlayerUUID = playerUUID;
            TemplateId = templateId;
            Name = name;
            Force = force;
            TotalDamage = totalDamage;
        }
    }

    public class SkillInfo
    {
        public int type;
        public int id;
        public int level;
        public long skillTime;
        public int cdTime;
        public int flag;
        public bool autoLaunch;
    }

    /// <summary>
    /// Beside this stored form, SkillInfo adds type, cdTime, flag and autoLaunch.
    /// </summary>
    public class PlayerSkillBaseData
    {
        public int id;
        public int level;
        public bool unlock;
        public long skillTime;

        public PlayerSkillBaseData(int id, int level, bool unlock, long skillTime)
        {
            this.id = id;
            this.level = level;
            this.unlock = unlock;
            this.skillTime = skillTime;
        }
    }

    public class IntIntData
    {
        public int value1;
        public int value2;
    }

    public class TriggerEventNotify
    {
        /// <summary>
        /// The property name is lowercase and is matched to JSON keys case-insensitively by
        /// Newtonsoft.
        /// </summary>
        public string message { get; set; }
    }
}

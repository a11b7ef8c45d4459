/*
 * Skill helpers: one checks whether a config's SkillType is passive, and one builds a SkillInfo
 * from a player's base skill data, taking the type from SkillConfig.
 */
using Struct;

namespace ET.Server
{
    public static class SkillHelper
    {
        public static bool IsPassive(SkillConfig prop)
        {
            return prop.SkillType == (int) SkillType.PASSIVE;
        }

        public static SkillInfo NewSkillInfo(PlayerSkillBaseData baseSkill)
        {
            SkillInfo info = new SkillInfo();
            // prop is used without a null check, so baseSkill.id must exist in
            // SkillConfigCategory.
            SkillConfig prop = SkillConfigCategory.Instance.Get(baseSkill.id);
            info.type = prop.SkillType;
            info.id = baseSkill.id;
            info.level = baseSkill.level;
            info.skillTime = baseSkill.skillTime;
            // A new SkillInfo always starts with cdTime 0, while id, level and skillTime are
            // copied from the base data.
            info.cdTime = 0;
            return info;   
        }
    }
}

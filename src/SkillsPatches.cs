using System.Globalization;
using HarmonyLib;

namespace GameplayAndCombatQoL
{
    /// <summary>
    /// Keeps each skill's greatest level in the player's custom data, which the game saves with
    /// the character, and multiplies the experience of a skill below that peak.
    /// </summary>
    internal static class SkillsPatches
    {
        private const string PeakKeyPrefix = "GameplayAndCombatQoL_PeakSkill_";

        /// <summary>
        /// Records the peaks before death lowers the levels.
        /// </summary>
        [HarmonyPatch(typeof(Skills), nameof(Skills.OnDeath))]
        [HarmonyPrefix]
        private static void OnDeathPrefix(Skills __instance)
        {
            if (!GameplayAndCombatQoLPlugin.SkillRecoveryEnabled.Value || __instance.m_player == null)
            {
                return;
            }

            foreach (Skills.Skill skill in __instance.GetSkillList())
            {
                if (skill.m_level > GetPeak(__instance.m_player, skill.m_info.m_skill))
                {
                    __instance.m_player.m_customData[PeakKeyPrefix + skill.m_info.m_skill] =
                        skill.m_level.ToString(CultureInfo.InvariantCulture);
                }
            }
        }

        [HarmonyPatch(typeof(Skills), nameof(Skills.RaiseSkill))]
        [HarmonyPrefix]
        private static void RaiseSkillPrefix(Skills __instance, Skills.SkillType skillType, ref float factor)
        {
            if (!GameplayAndCombatQoLPlugin.SkillRecoveryEnabled.Value || __instance.m_player == null)
            {
                return;
            }

            if (__instance.GetSkill(skillType).m_level < GetPeak(__instance.m_player, skillType))
            {
                factor *= GameplayAndCombatQoLPlugin.RecoveryXPMultiplier.Value;
            }
        }

        /// <summary>
        /// A skill with no recorded peak has never been lowered, so its peak counts as 0.
        /// </summary>
        private static float GetPeak(Player player, Skills.SkillType skillType)
        {
            return player.m_customData.TryGetValue(PeakKeyPrefix + skillType, out string value)
                ? float.Parse(value, CultureInfo.InvariantCulture)
                : 0f;
        }
    }
}

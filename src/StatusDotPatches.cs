using HarmonyLib;

namespace GameplayAndCombatQoL
{
    internal static class StatusDotPatches
    {
        /// <summary>
        /// Scales a protected damage-over-time hit on a player down so the health ends no lower
        /// than MinimumHP. At or below MinimumHP such a hit does nothing. Other hits are untouched.
        /// </summary>
        [HarmonyPatch(typeof(Character), nameof(Character.ApplyDamage))]
        [HarmonyPrefix]
        private static void ApplyDamagePrefix(Character __instance, HitData hit)
        {
            if (!(__instance is Player) || !GameplayAndCombatQoLPlugin.StatusDotSurvivalEnabled.Value || !IsProtected(hit.m_hitType))
            {
                return;
            }

            float damage = hit.GetTotalDamage();
            float allowed = __instance.GetHealth() - GameplayAndCombatQoLPlugin.MinimumHP.Value;
            if (damage <= allowed)
            {
                return;
            }

            hit.ApplyModifier(allowed > 0f ? allowed / damage : 0f);
        }

        private static bool IsProtected(HitData.HitType hitType)
        {
            switch (hitType)
            {
                case HitData.HitType.Poisoned:
                    return GameplayAndCombatQoLPlugin.ProtectPoison.Value;
                case HitData.HitType.Burning:
                    return GameplayAndCombatQoLPlugin.ProtectBurning.Value;
                case HitData.HitType.Freezing:
                    return GameplayAndCombatQoLPlugin.ProtectFreezing.Value;
                case HitData.HitType.Smoke:
                    return GameplayAndCombatQoLPlugin.ProtectSmoke.Value;
                default:
                    return false;
            }
        }
    }
}

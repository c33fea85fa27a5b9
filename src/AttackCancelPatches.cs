using HarmonyLib;
using UnityEngine;

namespace GameplayAndCombatQoL
{
    internal static class AttackCancelPatches
    {
        /// <summary>
        /// Runs before the controls are applied, so the block, dodge or jump that ended the swing
        /// goes through in the same call.
        /// </summary>
        [HarmonyPatch(typeof(Player), nameof(Player.SetControls))]
        [HarmonyPrefix]
        private static void SetControlsPrefix(Player __instance, bool block, bool blockHold, bool jump, bool dodge)
        {
            if (!GameplayAndCombatQoLPlugin.AttackCancelEnabled.Value || !__instance.InAttack())
            {
                return;
            }

            bool blocking = block || blockHold;
            // A dodge is block held together with jump, so jump alone is only the jump case.
            bool cancel = (blocking && GameplayAndCombatQoLPlugin.CancelOnBlock.Value) ||
                          (((blocking && jump) || dodge) && GameplayAndCombatQoLPlugin.CancelOnDodge.Value) ||
                          (jump && !blocking && GameplayAndCombatQoLPlugin.CancelOnJump.Value) ||
                          (GameplayAndCombatQoLPlugin.CancelHotkey.Value != KeyCode.None &&
                           Input.GetKeyDown(GameplayAndCombatQoLPlugin.CancelHotkey.Value));

            if (cancel)
            {
                __instance.m_currentAttack.Stop();
                __instance.m_previousAttack = __instance.m_currentAttack;
                __instance.m_currentAttack = null;
            }
        }
    }
}

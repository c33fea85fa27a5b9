/*
 * Lets the guardian power start when the character cannot move, by rewriting
 * Player.StartGuardianPower so that every call to Character.CanMove goes to CanMoveOrEncumbered
 * instead. The wrapper first defers to CanMove; if that fails and both config flags allow it, it
 * permits a player who is alive, awake and not teleporting.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;

namespace GameplayAndCombatQoL
{
    internal static class GuardianPowerPatches
    {
        private static readonly MethodInfo CanMoveMethod =
            AccessTools.Method(typeof(Character), "CanMove");
        private static readonly MethodInfo CanMoveOrEncumberedMethod =
            AccessTools.Method(typeof(GuardianPowerPatches), nameof(CanMoveOrEncumbered));

        public static bool CanMoveOrEncumbered(Character character)
        {
            // When CanMove is true the wrapper returns true at once, so it changes the outcome
            // only when CanMove returns false.
            if (character.CanMove())
            {
                return true;
            }

            if (!GameplayAndCombatQoLPlugin.ForsakenEnabled.Value ||
                !GameplayAndCombatQoLPlugin.AllowPopWhenEncumberedOrNoStamina.Value)
            {
                return false;
            }

            if (character is Player player)
            {
                return !player.IsDead() && !player.IsSleeping() && !player.IsTeleporting();
            }

            // Characters that are not players keep the original false result.
            return false;
        }

        [HarmonyPatch(typeof(Player), nameof(Player.StartGuardianPower))]
        [HarmonyTranspiler]
        private static IEnumerable<CodeInstruction> StartGuardianPowerTranspiler(IEnumerable<CodeInstruction> instructions)
        {
            foreach (CodeInstruction instruction in instructions)
            {
                // Both call opcodes are matched; the replacement is a static call whose Character
                // parameter takes the instance already on the stack, so the stack stays balanced.
                if ((instruction.opcode == OpCodes.Callvirt || instruction.opcode == OpCodes.Call) &&
                    Equals(instruction.operand, CanMoveMethod))
                {
                    yield return new CodeInstruction(OpCodes.Call, CanMoveOrEncumberedMethod);
                }
                else
                {
                    yield return instruction;
                }
            }
        }
    }
}

/*
 * Builds the list of guardian powers offered to the player and marks each one as unlocked or not.
 * The eight fixed names come first, in array order, looked up by their stable hash. Any other
 * status effect whose name starts with "GP_" is then appended in database order, and an ordinal
 * set keeps any name from appearing twice. A config switch decides whether unlocking depends on
 * the player's unique keys and current power.
 */
using System;
using System.Collections.Generic;

namespace GameplayAndCombatQoL
{
    internal static class ForsakenPowerCatalog
    {
        private static readonly string[] KnownPowers =
        {
            "GP_Eikthyr",
            "GP_TheElder",
            "GP_Bonemass",
            "GP_Moder",
            "GP_Yagluth",
            "GP_Queen",
            "GP_Ashlands",
            "GP_DeepNorth"
        };

        public readonly struct PowerEntry
        {
            public readonly StatusEffect Effect;
            public readonly bool Unlocked;

            public PowerEntry(StatusEffect effect, bool unlocked)
            {
                Effect = effect;
                Unlocked = unlocked;
            }
        }

        public static List<PowerEntry> GetAvailablePowers(Player player)
        {
            List<PowerEntry> powers = new List<PowerEntry>();
            // When the object database is not loaded, this returns an empty list rather than null,
            // so callers can iterate without a check.
            if (ObjectDB.instance == null || ObjectDB.instance.m_StatusEffects == null)
            {
                return powers;
            }

            HashSet<string> added = new HashSet<string>(StringComparer.Ordinal);

            foreach (string powerName in KnownPowers)
            {
                StatusEffect effect = ObjectDB.instance.GetStatusEffect(powerName.GetStableHashCode());
                if (effect == null)
                {
                    continue;
                }

                added.Add(powerName);
                powers.Add(new PowerEntry(effect, IsPowerUnlocked(player, powerName)));
            }

            foreach (StatusEffect se in ObjectDB.instance.m_StatusEffects)
            {
                if (se == null || string.IsNullOrEmpty(se.name) || !se.name.StartsWith("GP_", StringComparison.Ordinal))
                {
                    continue;
                }

                // HashSet.Add returns false for a name that is already listed, for example
                // GP_Eikthyr found by the first loop, so that effect is skipped here.
                if (!added.Add(se.name))
                {
                    continue;
                }

                powers.Add(new PowerEntry(se, IsPowerUnlocked(player, se.name)));
            }

            return powers;
        }

        private static bool IsPowerUnlocked(Player player, string powerName)
        {
            // With the requirement off, every power counts as unlocked, even when the player is
            // null.
            if (!GameplayAndCombatQoLPlugin.RequireSpawnStoneActivation.Value)
            {
                return true;
            }

            if (player == null)
            {
                return false;
            }

            // The currently equipped power counts as unlocked even when the player lacks its
            // unique key.
            return player.HaveUniqueKey(powerName) ||
                   string.Equals(player.GetGuardianPowerName(), powerName, StringComparison.Ordinal);
        }
    }
}

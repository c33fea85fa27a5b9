using UnityEngine;

namespace GameplayAndCombatQoL
{
    /// <summary>
    /// Remembers the hand items drawn before a swim, which the game puts away in the water, and
    /// draws them again once the player has been out of the water for ReequipDelay seconds.
    /// </summary>
    internal static class SwimReequipTracker
    {
        private static ItemDrop.ItemData _rightItem;
        private static ItemDrop.ItemData _leftItem;
        private static bool _swam;
        private static float _lastSwimTime;

        public static void Update()
        {
            Player player = Player.m_localPlayer;
            if (player == null)
            {
                Forget();
                return;
            }

            // Each frame in the water restarts the wait.
            if (player.IsSwimming())
            {
                _swam = true;
                _lastSwimTime = Time.time;
                return;
            }

            // Until a swim begins, the items drawn this frame are the ones to restore.
            if (!_swam)
            {
                _rightItem = player.GetRightItem();
                _leftItem = player.GetLeftItem();
                return;
            }

            if (Time.time - _lastSwimTime < GameplayAndCombatQoLPlugin.ReequipDelay.Value)
            {
                return;
            }

            Reequip(player, _rightItem);
            Reequip(player, _leftItem);
            Forget();
        }

        /// <summary>
        /// Skips an item that has left the inventory or that is already equipped.
        /// </summary>
        private static void Reequip(Player player, ItemDrop.ItemData item)
        {
            if (item != null && player.GetInventory().ContainsItem(item) && !player.IsItemEquiped(item))
            {
                player.EquipItem(item, GameplayAndCombatQoLPlugin.TriggerEquipEffects.Value);
            }
        }

        private static void Forget()
        {
            _rightItem = null;
            _leftItem = null;
            _swam = false;
        }
    }
}

/*
 * Harmony postfixes on the inventory screen's Awake, Show and Hide methods attach one
 * ForsakenPowerUI to each InventoryGui and pass visibility changes on to it. Awake must attach the
 * component first, because Show and Hide do nothing when it is absent.
 */
using HarmonyLib;

namespace GameplayAndCombatQoL
{
    internal static class ForsakenInventoryPatches
    {
        [HarmonyPatch(typeof(InventoryGui), "Awake")]
        [HarmonyPostfix]
        private static void AwakePostfix(InventoryGui __instance)
        {
            // Only the setting's value at Awake time decides whether the component is added, so
            // turning the feature on later has no effect until the next Awake.
            if (__instance == null || !GameplayAndCombatQoLPlugin.ForsakenEnabled.Value)
            {
                return;
            }

            // This check stops a repeated Awake on the same object from adding a second component
            // and a second button.
            if (__instance.GetComponent<ForsakenPowerUI>() == null)
            {
                ForsakenPowerUI ui = __instance.gameObject.AddComponent<ForsakenPowerUI>();
                ui.Initialize(__instance);
            }
        }

        [HarmonyPatch(typeof(InventoryGui), "Show")]
        [HarmonyPostfix]
        private static void ShowPostfix(InventoryGui __instance)
        {
            // The null-conditional calls make this a no-op when the GUI was created while the
            // feature was off.
            __instance?.GetComponent<ForsakenPowerUI>()?.OnInventoryShown();
        }

        [HarmonyPatch(typeof(InventoryGui), "Hide")]
        [HarmonyPostfix]
        private static void HidePostfix(InventoryGui __instance)
        {
            __instance?.GetComponent<ForsakenPowerUI>()?.OnInventoryHidden();
        }
    }
}

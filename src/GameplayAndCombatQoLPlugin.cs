/*
 * BepInEx entry point that binds every configuration setting, applies Harmony patches from five
 * classes and calls SwimReequipTracker.Update each frame while auto re-equip is enabled. The
 * settings sit in five numbered sections, and the patch and UI classes read them through the
 * static ConfigEntry fields. Awake therefore binds every entry before calling PatchAll, so no
 * patched method runs while a field is still null. OnDestroy removes every patch made under this
 * plugin's Harmony id.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace GameplayAndCombatQoL
{
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    public class GameplayAndCombatQoLPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// The GUID is also used as the Harmony id, so UnpatchSelf removes only the patches made
        /// under this id.
        /// </summary>
        public const string PluginGuid = "com.norberex.gameplayandcombatqol";
        public const string PluginName = "Gameplay And Combat QoL";
        public const string PluginVersion = "1.0.20";

        /// <summary>
        /// These fields are static so the patch and UI classes, which hold no reference to the
        /// plugin, can read the current values; each one is null until Awake binds it.
        /// </summary>
        internal static ConfigEntry<bool> ForsakenEnabled;
        internal static ConfigEntry<bool> RequireSpawnStoneActivation;
        internal static ConfigEntry<bool> AllowSwitchWhileOnCooldown;
        internal static ConfigEntry<bool> AllowPopWhenEncumberedOrNoStamina;
        internal static ConfigEntry<float> ButtonOffsetX;
        internal static ConfigEntry<float> ButtonOffsetY;

        internal static ConfigEntry<bool> AttackCancelEnabled;
        internal static ConfigEntry<bool> CancelOnBlock;
        internal static ConfigEntry<bool> CancelOnDodge;
        internal static ConfigEntry<bool> CancelOnJump;
        internal static ConfigEntry<KeyCode> CancelHotkey;

        internal static ConfigEntry<bool> AutoReequipSwimEnabled;
        internal static ConfigEntry<float> ReequipDelay;
        internal static ConfigEntry<bool> TriggerEquipEffects;

        internal static ConfigEntry<bool> StatusDotSurvivalEnabled;
        internal static ConfigEntry<float> MinimumHP;
        internal static ConfigEntry<bool> ProtectPoison;
        internal static ConfigEntry<bool> ProtectBurning;
        internal static ConfigEntry<bool> ProtectFreezing;
        internal static ConfigEntry<bool> ProtectSmoke;

        internal static ConfigEntry<bool> SkillRecoveryEnabled;
        internal static ConfigEntry<float> RecoveryXPMultiplier;

        private Harmony _harmony;

        /// <summary>
        /// Config.Bind returns the value stored in the config file if there is one, or else writes
        /// the given default; the numbered section names group the settings by feature.
        /// </summary>
        private void Awake()
        {
            ForsakenEnabled = Config.Bind("1_ForsakenPower", "Enabled", true, "Enable Forsaken Power inventory selector and encumbered activation.");
            RequireSpawnStoneActivation = Config.Bind("1_ForsakenPower", "RequireSpawnStoneActivation", true, "Only show/unlock Forsaken Powers you have clicked at the spawn area Boss Stones.");
            AllowSwitchWhileOnCooldown = Config.Bind("1_ForsakenPower", "AllowSwitchWhileOnCooldown", true, "Allow switching Forsaken Power while on cooldown (timer preserved).");
            AllowPopWhenEncumberedOrNoStamina = Config.Bind("1_ForsakenPower", "AllowPopWhenEncumberedOrNoStamina", true, "Allow activating Forsaken Power even when encumbered or out of stamina.");
            // The offsets are in UI units, measured from the player panel's top-right corner; the
            // default Y of 8 places the button above that corner.
            ButtonOffsetX = Config.Bind("1_ForsakenPower", "ButtonOffsetX", 0f, "Horizontal offset of the inventory Forsaken Power button.");
            ButtonOffsetY = Config.Bind("1_ForsakenPower", "ButtonOffsetY", 8f, "Vertical offset of the inventory Forsaken Power button.");

            AttackCancelEnabled = Config.Bind("2_AttackCancel", "Enabled", true, "Enable attack animation cancelling.");
            CancelOnBlock = Config.Bind("2_AttackCancel", "CancelOnBlock", true, "Block (right-click) cancels an active attack swing.");
            CancelOnDodge = Config.Bind("2_AttackCancel", "CancelOnDodge", true, "Dodge (Block + Jump) cancels an active attack swing.");
            CancelOnJump = Config.Bind("2_AttackCancel", "CancelOnJump", false, "Jump cancels an active attack swing.");
            CancelHotkey = Config.Bind("2_AttackCancel", "CancelHotkey", KeyCode.None, "Optional dedicated hotkey to cancel an attack.");

            AutoReequipSwimEnabled = Config.Bind("3_AutoReequipSwim", "Enabled", true, "Auto re-equip drawn hand items after swimming.");
            ReequipDelay = Config.Bind("3_AutoReequipSwim", "ReequipDelay", 0.25f, "Delay (seconds) after exiting water before re-equipping.");
            TriggerEquipEffects = Config.Bind("3_AutoReequipSwim", "TriggerEquipEffects", true, "Play equip animation/sound when re-equipping.");

            StatusDotSurvivalEnabled = Config.Bind("4_StatusDotSurvival", "Enabled", true, "Prevent status effect DoTs from killing you.");
            MinimumHP = Config.Bind("4_StatusDotSurvival", "MinimumHP", 1f, "Minimum HP status DoTs can reduce you to.");
            ProtectPoison = Config.Bind("4_StatusDotSurvival", "ProtectPoison", true, "Prevent Poison DoT from reducing HP below MinimumHP.");
            ProtectBurning = Config.Bind("4_StatusDotSurvival", "ProtectBurning", true, "Prevent Burning DoT from reducing HP below MinimumHP.");
            // Freezing is the only damage-over-time type that is unprotected by default.
            ProtectFreezing = Config.Bind("4_StatusDotSurvival", "ProtectFreezing", false, "Prevent Freezing DoT from reducing HP below MinimumHP (disabled by default so Freezing can still kill you).");
            ProtectSmoke = Config.Bind("4_StatusDotSurvival", "ProtectSmoke", true, "Prevent Smoke DoT from reducing HP below MinimumHP.");

            SkillRecoveryEnabled = Config.Bind("5_SkillRecovery", "Enabled", true, "Track peak skill levels and boost XP gain until recovered.");
            // Defaults to tripled XP while a skill is below its recorded peak.
            RecoveryXPMultiplier = Config.Bind("5_SkillRecovery", "RecoveryXPMultiplier", 3f, "XP multiplier when a skill is below its greatest ever level.");

            // Each PatchAll(Type) applies only the annotated patch methods declared in that class,
            // so a patch class left off this list would never take effect.
            _harmony = new Harmony(PluginGuid);
            _harmony.PatchAll(typeof(ForsakenInventoryPatches));
            _harmony.PatchAll(typeof(GuardianPowerPatches));
            _harmony.PatchAll(typeof(AttackCancelPatches));
            _harmony.PatchAll(typeof(StatusDotPatches));
            _harmony.PatchAll(typeof(SkillsPatches));

            Logger.LogInfo($"{PluginName} v{PluginVersion} loaded.");
        }

        /// <summary>
        /// The flag is checked every frame, so toggling it at runtime starts or stops tracker
        /// updates immediately.
        /// </summary>
        private void Update()
        {
            if (AutoReequipSwimEnabled.Value)
            {
                SwimReequipTracker.Update();
            }
        }

        /// <summary>
        /// Removing the patches when the plugin object is destroyed restores the game's own method
        /// bodies.
        /// </summary>
        private void OnDestroy()
        {
            _harmony?.UnpatchSelf();
        }
    }
}

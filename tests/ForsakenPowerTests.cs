/*
 * Exercises the plug-in's Forsaken Power handling against the fake game built by the base class.
 * It covers loading and unloading its Harmony patches, the toggle button under the inventory's
 * player panel, and the picker panel that lists unlocked powers. It also covers choosing a power
 * and starting one while encumbered or dead. xUnit creates a new Game for each test, so powers set
 * with SetGuardianPower and config changed with Set last only for that test.
 */
using System.Linq;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace GameplayAndCombatQoL.Tests
{
    public class ForsakenPowerTests : Game
    {
        [Fact]
        public void LoadPatchesFiveClassesAndDestroyRemovesThem()
        {
            Assert.Contains("Gameplay And Combat QoL v1.0.20 loaded.", LoadLog);
            // Counts every method patched under the plug-in's GUID; eight are expected here, and
            // Destroy must leave none.
            Assert.Equal(8, Harmony.GetAllPatchedMethods().Count(m => Harmony.GetPatchInfo(m).Owners.Contains(GameplayAndCombatQoLPlugin.PluginGuid)));

            Object.Destroy(PluginObject);

            Assert.False(Harmony.HasAnyPatches(GameplayAndCombatQoLPlugin.PluginGuid));
        }

        [Fact]
        public void ButtonShowsEquippedPowerAndCooldown()
        {
            Gui.Show();
            Assert.Equal("No Power", Label(Toggle));

            // Setting two powers leaves the later one equipped, so the label reads the localized
            // Moder and the icon is that of StatusEffects[3], which is GP_Moder in the catalog the
            // base class builds.
            Player.SetGuardianPower("GP_Eikthyr");
            Player.SetGuardianPower("GP_Moder");
            Gui.Show();
            UITooltip tooltip = Toggle.GetComponent<UITooltip>();
            Assert.Equal("Moder", Label(Toggle));
            Assert.Same(ObjectDB.instance.m_StatusEffects[3].m_icon, Toggle.Find("PowerIcon").GetComponent<Image>().sprite);
            Assert.EndsWith("Click to change Forsaken Power.", tooltip.m_text);
            Assert.DoesNotContain("Cooldown", tooltip.m_text);

            // Starting the power puts it on the 600 second cooldown that every catalog effect
            // carries, and Show must be called again for the tooltip to pick that up.
            Player.StartGuardianPower();
            Gui.Show();
            Assert.Contains("Cooldown: 600s", tooltip.m_text);
        }

        [Fact]
        public void PickerListsUnlockedPowersInCatalogOrder()
        {
            // With nothing unlocked, the picker holds a single placeholder row.
            Click(Toggle);
            Assert.Equal(new[] { "No powers unlocked yet" }, Rows);

            Player.SetGuardianPower("GP_Custom");
            Player.SetGuardianPower("GP_Moder");
            Player.SetGuardianPower("GP_Eikthyr");
            // The first click closes the picker left open above, and the second reopens it with
            // rebuilt rows. Known powers come in catalog order, the equipped one is marked Active
            // and GP_Custom follows them. Entries with no localized word show their raw token.
            Click(Toggle);
            Assert.False(Picker.gameObject.activeSelf);
            Click(Toggle);
            Assert.True(Picker.gameObject.activeSelf);
            Assert.Equal(new[] { "$GP_Eikthyr (Active)", "Moder", "$GP_Custom" }, Rows);

            // Without spawn stone activation, every GP_ effect is listed: the eight known powers
            // plus GP_Custom, while Rested is left out. Hiding the inventory also closes the
            // picker.
            Set("1_ForsakenPower", "RequireSpawnStoneActivation", false);
            Gui.Hide();
            Assert.False(Picker.gameObject.activeSelf);
            Click(Toggle);
            Assert.Equal(9, Rows.Length);
            Assert.Equal("$GP_Custom", Rows[8]);
        }

        [Fact]
        public void ChoosingSetsPowerUnlessOnCooldownAndSwitchingIsOff()
        {
            Player.SetGuardianPower("GP_Eikthyr");
            Player.SetGuardianPower("GP_Moder");
            Click(Toggle);

            // Row 0 is Eikthyr; choosing it equips it, posts a top-left message, relabels the
            // button and closes the picker.
            string message = Capture(() => Click(Picker.GetChild(0)));

            Assert.Equal("GP_Eikthyr", Player.GetGuardianPowerName());
            Assert.Contains("[TopLeft] Forsaken Power: $GP_Eikthyr", message);
            Assert.Equal("$GP_Eikthyr", Label(Toggle));
            Assert.False(Picker.gameObject.activeSelf);

            Player.StartGuardianPower();
            Set("1_ForsakenPower", "AllowSwitchWhileOnCooldown", false);
            Click(Toggle);
            message = Capture(() => Click(Picker.GetChild(1)));

            // With the power on cooldown and switching disallowed, choosing Moder shows a centred
            // refusal and the equipped power stays.
            Assert.Contains("[Center] Cannot change Forsaken Power while on cooldown", message);
            Assert.Equal("GP_Eikthyr", Player.GetGuardianPowerName());
        }

        [Fact]
        public void EncumberedLivingPlayerCanStartPower()
        {
            Player.SetGuardianPower("GP_Moder");
            Player.m_encumbered = true;
            Assert.True(Player.StartGuardianPower());

            // Clearing the cooldown makes the next attempt fail because of the setting alone, not
            // because the power is still cooling down.
            Player.m_guardianPowerCooldown = 0f;
            Set("1_ForsakenPower", "AllowPopWhenEncumberedOrNoStamina", false);
            Assert.False(Player.StartGuardianPower());

            Set("1_ForsakenPower", "AllowPopWhenEncumberedOrNoStamina", true);
            // A dead player cannot start a power even when the setting allows encumbered use.
            Player.SetHealth(0f);
            Assert.False(Player.StartGuardianPower());
        }
    }
}

// The host's part: builds the game's side, loads the plug-in as BepInEx does, plays each job and
// prints what came back.
using System;
using System.Linq;
using GameplayAndCombatQoL;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// Sets up a small game world on the stubs: nine guardian powers in ObjectDB, each with a 600 s
// cooldown, words for two of their names, one local Player, and an inventory screen whose player
// panel, info panel and craft tab hang under one GameObject. Adding the plug-in component runs its
// Awake. After that, each step reaches the plug-in through game methods, button clicks, its Update
// sent by Frame, and settings flipped through plugin.Config. One Player, the static Time and
// Input, and every setting carry over from step to step, so most steps set back what they change.
// The printed numbers follow the sections, with unload, step 1, coming last.
string[] powers = { "GP_Eikthyr", "GP_TheElder", "GP_Bonemass", "GP_Moder", "GP_Yagluth", "GP_Queen", "GP_Ashlands", "GP_DeepNorth", "GP_Custom" };
ObjectDB.instance = new ObjectDB();
// m_name drops the GP_ prefix and lowers the rest, so GP_Eikthyr gives $se_eikthyr, which the word
// added below turns into Eikthyr; only Eikthyr and Moder get words, so the other names stay as $
// tokens.
ObjectDB.instance.m_StatusEffects.AddRange(powers.Select(p => new StatusEffect
    { name = p, m_name = "$se_" + p.Substring(3).ToLower(), m_tooltip = "$se_power_tooltip", m_icon = new Sprite { name = p + "_icon" }, m_cooldown = 600f }));
Localization.instance = new Localization();
Localization.instance.AddWord("se_eikthyr", "Eikthyr");
Localization.instance.AddWord("se_moder", "Moder");
Localization.instance.AddWord("se_power_tooltip", "A gift of the fallen.");
// The chained assignment makes the local variable and Player.m_localPlayer the same Player.
Player player = Player.m_localPlayer = new GameObject("Player").AddComponent<Player>();

GameObject guiGo = new GameObject("InventoryGui");
InventoryGui gui = guiGo.AddComponent<InventoryGui>();
gui.m_player = (RectTransform)new GameObject("Player").transform;
gui.m_infoPanel = (RectTransform)new GameObject("Info", typeof(Image)).transform;
gui.m_tabCraft = new GameObject("TabCraft", typeof(Button), typeof(Image), typeof(UITooltip)).GetComponent<Button>();
gui.m_tabCraft.GetComponent<UITooltip>().m_tooltipPrefab = new GameObject("TooltipPrefab");
new GameObject("Label", typeof(TMP_Text)).transform.SetParent(gui.m_tabCraft.transform, false);
foreach (Transform part in new Transform[] { gui.m_player, gui.m_infoPanel, gui.m_tabCraft.transform })
{
    part.SetParent(guiGo.transform, false);
}

// 1. Load: BepInEx adds the plug-in to its GameObject, so Awake runs.
GameObject pluginGo = new GameObject("BepInEx_Manager");
// AddComponent runs the plug-in's Awake at once, so its patches are already in place when the list
// below is printed.
GameplayAndCombatQoLPlugin plugin = pluginGo.AddComponent<GameplayAndCombatQoLPlugin>();
Console.WriteLine($"1. patched methods: {string.Join(", ", Harmony.GetAllPatchedMethods().Select(m => m.DeclaringType.Name + "." + m.Name))}");
// AddComponent already ran InventoryGui's Awake before the plug-in loaded; sending it again lets
// any patch on that Awake run now.
guiGo.SendMessage("Awake");

// 2. The button.
Transform toggle = gui.m_player.Find("ForsakenPowerToggleButton");
Transform picker = gui.m_player.Find("ForsakenPowerPickerPanel");
// includeInactive true finds the text even in a hidden row.
string Label(Transform t) => t.GetComponentInChildren<TMP_Text>(true).text;
// The tooltip's blank-line breaks become " | " to keep each print on one line; a missing sprite
// prints none.
void PrintButton(string step) => Console.WriteLine($"{step} button: '{Label(toggle)}', icon {toggle.Find("PowerIcon").GetComponent<Image>().sprite?.name ?? "none"}, tooltip '{toggle.GetComponent<UITooltip>().m_text.Replace("\n\n", " | ")}'");
void PrintPicker(string step) => Console.WriteLine($"{step} picker open: {picker.gameObject.activeSelf}, rows: {string.Join(", ", Enumerable.Range(0, picker.childCount).Select(i => Label(picker.GetChild(i))))}");
void Click(Transform t) => t.GetComponent<Button>().onClick.Invoke();
gui.Show();
PrintButton("2.");
Click(toggle);
PrintPicker("3. no power unlocked:");
Click(toggle);
// The stub's SetGuardianPower also records each name as a unique key, so both powers count as
// unlocked; the last one set, Moder, is the current power.
player.SetGuardianPower("GP_Eikthyr");
player.SetGuardianPower("GP_Moder");
gui.Show();
PrintButton("2.");
// A start sets the cooldown to the power's 600 s, and nothing in the stub counts it down.
player.StartGuardianPower();
gui.Show();
PrintButton("2. after using it:");

// 3. The picker.
Click(toggle);
PrintPicker("3.");
Click(toggle);
PrintPicker("3. second click:");
// BoxedValue casts to the entry's type, so the value here must be a bool, and a KeyCode for
// CancelHotkey.
plugin.Config["1_ForsakenPower", "RequireSpawnStoneActivation"].BoxedValue = false;
Click(toggle);
PrintPicker("3. RequireSpawnStoneActivation off:");
gui.Hide();
PrintPicker("3. after Hide:");
// Set back to true so the later steps run as before.
plugin.Config["1_ForsakenPower", "RequireSpawnStoneActivation"].BoxedValue = true;

// 4. Choosing a power.
gui.Show();
Click(toggle);
Click(picker.GetChild(0));
PrintButton("4. chose Eikthyr:");
Console.WriteLine($"4. picker open: {picker.gameObject.activeSelf}");
// The cooldown from the start above is still 600, so with this setting off the second row must not
// replace Eikthyr.
plugin.Config["1_ForsakenPower", "AllowSwitchWhileOnCooldown"].BoxedValue = false;
Click(toggle);
Click(picker.GetChild(1));
Console.WriteLine($"4. switch on cooldown refused, power: {player.GetGuardianPowerName()}");

// 5. Forsaken Power while encumbered.
player.m_guardianPowerCooldown = 0f;
player.m_encumbered = true;
// The stub's CanMove is false while encumbered, so StartGuardianPower on its own would return
// false here.
Console.WriteLine($"5. encumbered: CanMove {player.CanMove()}, power started: {player.StartGuardianPower()}");
// Cleared again because a successful start sets it back to 600.
player.m_guardianPowerCooldown = 0f;
plugin.Config["1_ForsakenPower", "AllowPopWhenEncumberedOrNoStamina"].BoxedValue = false;
Console.Write($"5. setting off: power started: {player.StartGuardianPower()}");
plugin.Config["1_ForsakenPower", "AllowPopWhenEncumberedOrNoStamina"].BoxedValue = true;
// Health 0 makes IsDead true, with the setting back on.
player.SetHealth(0f);
Console.WriteLine($"; dead: power started: {player.StartGuardianPower()}");
player.SetHealth(100f);
player.m_encumbered = false;

// 6. Attack cancel.
Vector3 still = Vector3.zero;
// Arguments follow SetControls' order: the first call sets attack and starts a swing, and the
// second sets block and blockHold.
player.SetControls(still, true, false, false, false, false, false, false, false, false, false);
player.SetControls(still, false, false, false, false, true, true, false, false, false, false);
Console.WriteLine($"6. block during a swing: in attack {player.InAttack()}, blocking {player.m_blocking}");
plugin.Config["2_AttackCancel", "CancelOnBlock"].BoxedValue = false;
player.SetControls(still, true, false, false, false, false, false, false, false, false, false);
player.SetControls(still, false, false, false, false, true, true, false, false, false, false);
Console.WriteLine($"6. CancelOnBlock off: in attack {player.InAttack()}, blocking {player.m_blocking}");
player.SetControls(still, true, false, false, false, false, false, false, false, false, false);
// jump is the seventh flag, here with block off.
player.SetControls(still, false, false, false, false, false, false, true, false, false, false);
Console.WriteLine($"6. jump alone during a swing: in attack {player.InAttack()}");
plugin.Config["2_AttackCancel", "CancelHotkey"].BoxedValue = KeyCode.Q;
Input.KeysDown.Add(KeyCode.Q);
// Every input is off, so only the hotkey in Input.KeysDown can end the swing.
player.SetControls(still, false, false, false, false, false, false, false, false, false, false);
// KeysDown is static, so it is emptied at once.
Input.KeysDown.Clear();
Console.WriteLine($"6. hotkey Q pressed: in attack {player.InAttack()}");

// 7. Re-equip after swimming, one frame each 0.1 s.
ItemDrop.ItemData sword = new ItemDrop.ItemData { m_name = "Sword" };
ItemDrop.ItemData shield = new ItemDrop.ItemData { m_name = "Shield", m_leftHand = true };
player.GetInventory().AddItem(sword);
player.GetInventory().AddItem(shield);
player.EquipItem(sword);
player.EquipItem(shield);
// Hands are emptied before Update, so the plug-in's Update already sees empty hands in a swim
// frame; only a dry frame before the swim shows the items in hand.
void Frame(bool swimming)
{
    Time.time += 0.1f;
    player.m_swimming = swimming;
    if (swimming)
    {
        player.HideHandItems();
    }

    pluginGo.SendMessage("Update");
}

string Hands() => $"right {player.GetRightItem()?.m_name ?? "none"}, left {player.GetLeftItem()?.m_name ?? "none"}";
Frame(false);
Frame(true);
Frame(true);
Frame(false);
Frame(false);
// The last swim frame is followed by two dry frames, that is 0.2 s of clock.
Console.WriteLine($"7. 0.2 s out of the water: {Hands()}");
Frame(false);
Console.WriteLine($"7. 0.3 s out of the water: {Hands()}");
// Both items are put away while dry and then only the shield is drawn, so only the shield is in
// hand when the swim starts.
player.HideHandItems();
player.EquipItem(shield);
Frame(false);
Frame(true);
Frame(false);
Frame(false);
Frame(false);
Console.WriteLine($"7. sword put away before the swim: {Hands()}");
plugin.Config["3_AutoReequipSwim", "Enabled"].BoxedValue = false;
player.EquipItem(sword);
Frame(false);
Frame(true);
Frame(false);
Frame(false);
Frame(false);
Console.WriteLine($"7. setting off: {Hands()}");

// 8. Status DoT survival.
string Damage(HitData.HitType type, float damage)
{
    player.ApplyDamage(new HitData { m_damage = damage, m_hitType = type }, true, true);
    return $"{type} {damage} -> health {player.GetHealth()}, dead {player.IsDead()}";
}

player.SetHealth(10f);
Console.WriteLine($"8. {Damage(HitData.HitType.Poisoned, 25f)}; {Damage(HitData.HitType.Poisoned, 25f)}");
player.SetHealth(10f);
Console.WriteLine($"8. {Damage(HitData.HitType.Poisoned, 3f)}");
// Freezing hits whatever health the 3-point poison left: 7 if nothing clamped it.
Console.WriteLine($"8. {Damage(HitData.HitType.Freezing, 25f)}");
player.SetHealth(10f);
Console.WriteLine($"8. {Damage(HitData.HitType.EnemyHit, 25f)}");

// 9. Skill recovery.
Skills skills = new Skills { m_player = player };
// With factor 20 and one point per level, the stub reaches level 20; death then takes a quarter,
// leaving 15.
skills.RaiseSkill(Skills.SkillType.Swords, 20f);
skills.OnDeath();
Console.Write($"9. Swords 20, after death {skills.GetSkill(Skills.SkillType.Swords).m_level}, raised:");
for (int i = 0; i < 4; i++)
{
    skills.RaiseSkill(Skills.SkillType.Swords);
    Console.Write($" {skills.GetSkill(Skills.SkillType.Swords).m_level}");
}

// A fresh Skills for the same Player, starting at the level the death left.
skills = new Skills { m_player = player };
skills.GetSkill(Skills.SkillType.Swords).m_level = 15f;
skills.RaiseSkill(Skills.SkillType.Swords);
Console.WriteLine($"; a new Skills for the same character at 15, raised: {skills.GetSkill(Skills.SkillType.Swords).m_level}");

// 1. Unload.
UnityEngine.Object.Destroy(pluginGo);
Console.WriteLine($"1. after OnDestroy, patches of {GameplayAndCombatQoLPlugin.PluginGuid} left: {Harmony.HasAnyPatches(GameplayAndCombatQoLPlugin.PluginGuid)}");

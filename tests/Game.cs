/*
 * Builds a minimal game world for each test and tears it down afterwards, with helpers that find
 * the plug-in's UI under the inventory, click it and read its labels. The constructor fills
 * ObjectDB, then adds the local player and the InventoryGui. It loads the plug-in while capturing
 * console output, and only then sends Awake to the InventoryGui. Tests run one at a time because
 * ObjectDB.instance, Player.m_localPlayer and Console.Out are shared static state.
 */
using System;
using System.IO;
using System.Linq;
using GameplayAndCombatQoL;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GameplayAndCombatQoL.Tests
{
    /// <summary>
    /// The game's side for one test: ObjectDB with the eight known powers, one other GP_ effect and
    /// one that is no power, a local player, an InventoryGui, and the plug-in loaded as BepInEx
    /// loads it. Dispose destroys the plug-in, which removes its patches.
    /// </summary>
    public abstract class Game : IDisposable
    {
        protected readonly Player Player;
        protected readonly InventoryGui Gui;
        protected readonly GameObject PluginObject;
        protected readonly string LoadLog;

        protected Game()
        {
            string[] effects = { "GP_Eikthyr", "GP_TheElder", "GP_Bonemass", "GP_Moder", "GP_Yagluth", "GP_Queen", "GP_Ashlands", "GP_DeepNorth", "Rested", "GP_Custom" };
            ObjectDB.instance = new ObjectDB();
            // Every effect gets the same tooltip text, a new icon and a 600 second cooldown; only
            // GP_Moder gets a localized word below, so the others display as their dollar-prefixed
            // names.
            ObjectDB.instance.m_StatusEffects.AddRange(effects.Select(e => new StatusEffect
                { name = e, m_name = "$" + e, m_tooltip = "tip", m_icon = new Sprite(), m_cooldown = 600f }));
            Localization.instance = new Localization();
            Localization.instance.AddWord("GP_Moder", "Moder");
            Player = Player.m_localPlayer = new GameObject("Player").AddComponent<Player>();

            Gui = new GameObject("InventoryGui").AddComponent<InventoryGui>();
            // The plug-in's button and picker are looked up beneath m_player, and the craft tab is
            // given a Button, an Image and a TMP label child.
            Gui.m_player = (RectTransform)new GameObject("Player").transform;
            Gui.m_tabCraft = new GameObject("TabCraft", typeof(Button), typeof(Image)).GetComponent<Button>();
            new GameObject("Label", typeof(TMP_Text)).transform.SetParent(Gui.m_tabCraft.transform, false);

            PluginObject = new GameObject("BepInEx_Manager");
            LoadLog = Capture(() => PluginObject.AddComponent<GameplayAndCombatQoLPlugin>());
            // Awake is sent after the plug-in has loaded, so its patches are in place when the
            // InventoryGui sets itself up.
            Gui.gameObject.SendMessage("Awake");
        }

        protected GameplayAndCombatQoLPlugin Plugin => PluginObject.GetComponent<GameplayAndCombatQoLPlugin>();

        protected Transform Toggle => Gui.m_player.Find("ForsakenPowerToggleButton");

        protected Transform Picker => Gui.m_player.Find("ForsakenPowerPickerPanel");

        /// <summary>
        /// One label per picker child, taken in child order, which is the order the rows appear.
        /// </summary>
        protected string[] Rows => Enumerable.Range(0, Picker.childCount).Select(i => Label(Picker.GetChild(i))).ToArray();

        /// <summary>
        /// Inactive children are searched too, so a label is read even while its object is hidden.
        /// </summary>
        protected static string Label(Transform t) => t.GetComponentInChildren<TMP_Text>(true).text;

        protected static void Click(Transform t) => t.GetComponent<Button>().onClick.Invoke();

        /// <summary>
        /// Writes through the plug-in's config entry found by section and key.
        /// </summary>
        protected void Set(string section, string key, object value) => Plugin.Config[section, key].BoxedValue = value;

        protected static string Capture(Action action)
        {
            // Console.Out is swapped for a buffer and restored in finally, so an action that
            // throws still leaves the console as it was.
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }

            return output.ToString();
        }

        public void Dispose()
        {
            // With no local player, the swim tracker forgets what it held.
            Player.m_localPlayer = null;
            // Update runs once with no local player before Destroy removes the plug-in and its
            // patches.
            PluginObject.SendMessage("Update");
            UnityEngine.Object.Destroy(PluginObject);
        }
    }
}

// Stand-in for the game's own classes (Valheim, global namespace): the members the plug-in calls,
// with plain behaviour. The host part plays the game's side through them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

public static class StringExtensionMethods
{
    /// <summary>A hash that is the same on every run (FNV-1a), unlike string.GetHashCode.</summary>
    public static int GetStableHashCode(this string str)
    {
        uint hash = 2166136261;
        foreach (char c in str)
        {
            hash = (hash ^ c) * 16777619;
        }

        return (int)hash;
    }
}

public class StatusEffect : ScriptableObject
{
    public string m_name;
    public string m_tooltip;
    public Sprite m_icon;
    public float m_cooldown;

    public string GetTooltipString() => m_tooltip;
}

public class ObjectDB
{
    public static ObjectDB instance;

    public List<StatusEffect> m_StatusEffects = new List<StatusEffect>();

    public StatusEffect GetStatusEffect(int nameHash) =>
        m_StatusEffects.FirstOrDefault(se => se.name.GetStableHashCode() == nameHash);
}

public class Localization
{
    public static Localization instance;

    private readonly Dictionary<string, string> _words = new Dictionary<string, string>();

    public void AddWord(string key, string text) => _words[key] = text;

    /// <summary>Replaces each $token it knows with its word; unknown tokens stay as they are.</summary>
    public string Localize(string text) =>
        Regex.Replace(text, @"\$(\w+)", m => _words.TryGetValue(m.Groups[1].Value, out string word) ? word : m.Value);
}

public class MessageHud
{
    public enum MessageType { TopLeft = 1, Center = 2 }
}

public class UITooltip : MonoBehaviour
{
    public GameObject m_tooltipPrefab;
    public string m_topic;
    public string m_text;
    private Selectable m_selectable;

    /// <summary>
    /// Only topic and text are kept; anchor and anchorOffset, which place the tooltip in the game,
    /// are ignored.
    /// </summary>
    public void Set(string topic, string text, RectTransform anchor, Vector2 anchorOffset)
    {
        m_topic = topic;
        m_text = text;
    }
}

public class InventoryGui : MonoBehaviour
{
    public RectTransform m_player;
    public Button m_tabCraft;
    public RectTransform m_infoPanel;

    private void Awake()
    {
    }

    public void Show() => gameObject.SetActive(true);

    public void Hide() => gameObject.SetActive(false);
}

public class ItemDrop
{
    public class ItemData
    {
        public string m_name;
        /// <summary>Shields go in the left hand, other items in the right.</summary>
        public bool m_leftHand;
    }
}

public class Inventory
{
    private readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();

    public void AddItem(ItemDrop.ItemData item) => m_inventory.Add(item);

    public void RemoveItem(ItemDrop.ItemData item) => m_inventory.Remove(item);

    public bool ContainsItem(ItemDrop.ItemData item) => m_inventory.Contains(item);
}

public class HitData
{
    public enum HitType { Undefined, EnemyHit, Poisoned, Burning, Freezing, Smoke }

    public enum DamageModifier { Normal }

    public float m_damage;
    public HitType m_hitType;

    public float GetTotalDamage() => m_damage;

    public void ApplyModifier(float multiplier) => m_damage *= multiplier;
}

public class Character : MonoBehaviour
{
    private float m_health = 100f;
    public bool m_encumbered;
    public float m_stamina = 100f;
    public bool m_swimming;

    /// <summary>False while encumbered or out of stamina.</summary>
    public bool CanMove() => !m_encumbered && m_stamina > 0f;

    public bool IsDead() => m_health <= 0f;

    public bool IsSwimming() => m_swimming;

    public float GetHealth() => m_health;

    public void SetHealth(float health) => m_health = Math.Max(health, 0f);

    /// <summary>Takes the hit's damage off the health; at 0 the character is dead.</summary>
    public void ApplyDamage(HitData hit, bool showDamageText, bool triggerEffects, HitData.DamageModifier mod = HitData.DamageModifier.Normal)
    {
        SetHealth(m_health - hit.GetTotalDamage());
    }
}

public class Attack
{
    public bool m_done;

    public void Stop() => m_done = true;
}

public class Humanoid : Character
{
    public Attack m_currentAttack;
    public Attack m_previousAttack;
    public bool m_blocking;
    private readonly Inventory m_inventory = new Inventory();
    private ItemDrop.ItemData m_rightItem;
    private ItemDrop.ItemData m_leftItem;

    public bool InAttack() => m_currentAttack != null && !m_currentAttack.m_done;

    public ItemDrop.ItemData GetRightItem() => m_rightItem;

    public ItemDrop.ItemData GetLeftItem() => m_leftItem;

    public Inventory GetInventory() => m_inventory;

    public bool IsItemEquiped(ItemDrop.ItemData item) => item == m_rightItem || item == m_leftItem;

    public bool EquipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        if (item.m_leftHand)
        {
            m_leftItem = item;
        }
        else
        {
            m_rightItem = item;
        }

        return true;
    }

    /// <summary>Puts both hand items away, as the game does when a swim begins.</summary>
    public void HideHandItems()
    {
        // Unlike the game, which remembers hidden items so its show-weapons key can draw them
        // again, this stub just clears both hands.
        m_rightItem = null;
        m_leftItem = null;
    }
}

public class Player : Humanoid
{
    public static Player m_localPlayer;

    public float m_guardianPowerCooldown;
    public Dictionary<string, string> m_customData = new Dictionary<string, string>();
    public bool m_sleeping;
    public bool m_teleporting;
    private readonly HashSet<string> m_uniques = new HashSet<string>();
    private string m_guardianPower;
    private StatusEffect m_guardianSE;

    public bool HaveUniqueKey(string name) => m_uniques.Contains(name);

    public string GetGuardianPowerName() => m_guardianPower;

    public void GetGuardianPowerHUD(out StatusEffect se, out float cooldown)
    {
        se = m_guardianSE;
        cooldown = m_guardianPowerCooldown;
    }

    /// <summary>Sets the power from ObjectDB and records its unique key, as a boss stone does.</summary>
    public void SetGuardianPower(string name)
    {
        m_guardianPower = name;
        m_guardianSE = ObjectDB.instance.GetStatusEffect(name.GetStableHashCode());
        m_uniques.Add(name);
    }

    public bool StartGuardianPower()
    {
        if (m_guardianSE == null || !CanMove() || m_guardianPowerCooldown > 0f)
        {
            return false;
        }

        m_guardianPowerCooldown = m_guardianSE.m_cooldown;
        return true;
    }

    /// <summary>
    /// Prints to the console instead of showing on the game's HUD; amount and icon are ignored.
    /// </summary>
    public void Message(MessageHud.MessageType type, string msg, int amount, Sprite icon)
    {
        Console.WriteLine($"[{type}] {msg}");
    }

    public bool IsSleeping() => m_sleeping;

    public bool IsTeleporting() => m_teleporting;

    /// <summary>Starts a swing on attack; no block, jump or dodge goes through while a swing runs.</summary>
    public void SetControls(Vector3 movedir, bool attack, bool attackHold, bool secondaryAttack, bool secondaryAttackHold, bool block, bool blockHold, bool jump, bool crouch, bool run, bool autoRun, bool dodge = false)
    {
        if (attack && !InAttack())
        {
            m_currentAttack = new Attack();
            return;
        }

        m_blocking = (block || blockHold) && !InAttack();
    }
}

public class Skills
{
    public enum SkillType { None, Swords, Run, Jump }

    public class SkillDef
    {
        public SkillType m_skill;
    }

    public class Skill
    {
        public SkillDef m_info;
        public float m_level;
        public float m_accumulator;
    }

    /// <summary>The share of every level that death takes.</summary>
    public float m_deathLowerFactor = 0.25f;
    public Player m_player;
    private readonly Dictionary<SkillType, Skill> m_skillData = new Dictionary<SkillType, Skill>();

    public Skill GetSkill(SkillType skillType)
    {
        if (!m_skillData.TryGetValue(skillType, out Skill skill))
        {
            skill = new Skill { m_info = new SkillDef { m_skill = skillType } };
            m_skillData[skillType] = skill;
        }

        return skill;
    }

    public List<Skill> GetSkillList() => m_skillData.Values.ToList();

    /// <summary>Adds factor experience; each whole point of it is one level, up to 100.</summary>
    public void RaiseSkill(SkillType skillType, float factor = 1f)
    {
        // In the game each level needs more experience than the last; here every level costs one
        // point, so raising by 20 from zero gives level 20.
        Skill skill = GetSkill(skillType);
        skill.m_accumulator += factor;
        while (skill.m_accumulator >= 1f && skill.m_level < 100f)
        {
            skill.m_accumulator -= 1f;
            skill.m_level += 1f;
        }
    }

    public void OnDeath()
    {
        foreach (Skill skill in m_skillData.Values)
        {
            skill.m_level -= skill.m_level * m_deathLowerFactor;
            skill.m_accumulator = 0f;
        }
    }
}

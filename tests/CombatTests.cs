/*
 * Checks the plug-in's combat rules through the stub game: attack cancel by block, jump, dodge and
 * hotkey, hand items drawn again after a swim, a health floor for status damage, and faster skill
 * regain after death. Each test drives Player, PluginObject and Set from the base class Game, and
 * changes settings under the same sections and keys the example uses. A result that differs from
 * the plain stub, such as a swing that ends or health that stops above zero, can only come from
 * the plug-in. Input and Time are static, so a test that presses a key clears it before asserting.
 */
using UnityEngine;
using Xunit;

namespace GameplayAndCombatQoL.Tests
{
    public class CombatTests : Game
    {
        private readonly ItemDrop.ItemData _sword = new ItemDrop.ItemData();
        private readonly ItemDrop.ItemData _shield = new ItemDrop.ItemData { m_leftHand = true };

        private void Controls(bool attack = false, bool block = false, bool jump = false, bool dodge = false) =>
            Player.SetControls(Vector3.zero, attack, false, false, false, block, false, jump, false, false, false, dodge);

        /// <summary>
        /// The first call starts a swing in the stub and the second sends the other inputs. The
        /// stub's SetControls never stops a swing, so a false result means the plug-in ended it. If
        /// an earlier swing is still running, the attack input starts no new one and the old one is
        /// checked.
        /// </summary>
        private bool SwingThen(bool block = false, bool jump = false, bool dodge = false)
        {
            Controls(attack: true);
            Controls(block: block, jump: jump, dodge: dodge);
            return Player.InAttack();
        }

        [Fact]
        public void BlockCancelsSwing()
        {
            Assert.False(SwingThen(block: true));
            // The stub sets m_blocking only when no swing runs as it reads the block input, so the
            // cancel must already have happened before that.
            Assert.True(Player.m_blocking);

            Set("2_AttackCancel", "CancelOnBlock", false);
            Assert.True(SwingThen(block: true));
            Assert.False(Player.m_blocking);
        }

        [Fact]
        public void DodgeJumpAndHotkeyRules()
        {
            Set("2_AttackCancel", "CancelOnBlock", false);
            // With CancelOnBlock off, block and jump together still end the swing, as the dodge
            // flag alone does; jump alone does not, by default.
            Assert.False(SwingThen(block: true, jump: true));
            Assert.False(SwingThen(dodge: true));
            Assert.True(SwingThen(jump: true));

            Set("2_AttackCancel", "CancelOnJump", true);
            Assert.False(SwingThen(jump: true));
            Set("2_AttackCancel", "CancelOnDodge", false);
            // With CancelOnDodge off, block plus jump no longer ends the swing even though
            // CancelOnJump is on, so the pair counts as a dodge, not as a jump.
            Assert.True(SwingThen(block: true, jump: true));

            Set("2_AttackCancel", "CancelHotkey", KeyCode.Q);
            Input.KeysDown.Add(KeyCode.Q);
            bool inAttack = SwingThen();
            // Cleared before the assert, because KeysDown is static and a failed assert would
            // otherwise leave Q held for other tests.
            Input.KeysDown.Clear();
            Assert.False(inAttack);
        }

        /// <summary>One frame 0.1 s after the last; swimming hides the hand items as the game does.</summary>
        private void Frame(bool swimming)
        {
            Time.time += 0.1f;
            Player.m_swimming = swimming;
            // Hands are emptied before Update, so the plug-in sees empty hands in the swim frame
            // itself.
            if (swimming)
            {
                Player.HideHandItems();
            }

            PluginObject.SendMessage("Update");
        }

        private void DrawSwordAndShield()
        {
            Player.GetInventory().AddItem(_sword);
            Player.GetInventory().AddItem(_shield);
            Player.EquipItem(_sword);
            Player.EquipItem(_shield);
            // The dry frame lets Update see the sword and shield in hand before the swim frame
            // hides them.
            Frame(false);
            Frame(true);
        }

        [Fact]
        public void ItemsDrawnAgainAfterSwim()
        {
            DrawSwordAndShield();
            Frame(false);
            Frame(false);
            // 0.2 s after the last swim frame the hands are still empty; at 0.3 s both items are
            // back.
            Assert.Null(Player.GetRightItem());

            Frame(false);
            Assert.Same(_sword, Player.GetRightItem());
            Assert.Same(_shield, Player.GetLeftItem());
        }

        /// <summary>A swim, then 0.3 s out of the water.</summary>
        private void Swim()
        {
            Frame(false);
            Frame(true);
            Frame(false);
            Frame(false);
            Frame(false);
        }

        [Fact]
        public void SwimSkipRules()
        {
            DrawSwordAndShield();
            // With the sword gone from the inventory, only the shield is drawn again 0.3 s after
            // the next swim.
            Player.GetInventory().RemoveItem(_sword);
            Frame(false);
            Frame(false);
            Frame(true);
            Frame(false);
            Frame(false);
            Assert.Null(Player.GetLeftItem());
            Frame(false);
            Assert.Null(Player.GetRightItem());
            Assert.Same(_shield, Player.GetLeftItem());

            // Items put away while dry are not drawn again after the next swim.
            Player.HideHandItems();
            Swim();
            Assert.Null(Player.GetLeftItem());

            Set("3_AutoReequipSwim", "Enabled", false);
            Player.EquipItem(_shield);
            Swim();
            Assert.Null(Player.GetLeftItem());
        }

        /// <summary>
        /// Sets health first so each case starts from a known value, then returns the health after
        /// one hit.
        /// </summary>
        private float Hit(HitData.HitType type, float damage, float health)
        {
            Player.SetHealth(health);
            Player.ApplyDamage(new HitData { m_damage = damage, m_hitType = type }, true, true);
            return Player.GetHealth();
        }

        [Fact]
        public void PoisonLeavesMinimumHealth()
        {
            // Only clamped results are compared to three decimals; results the plug-in leaves
            // alone must match exactly, for example 10 - 3 = 7.
            Assert.Equal(1f, Hit(HitData.HitType.Poisoned, 25f, 10f), 3);
            // A second 25-point poison hit at 1 health still leaves 1, and the player stays alive.
            Player.ApplyDamage(new HitData { m_damage = 25f, m_hitType = HitData.HitType.Poisoned }, true, true);
            Assert.Equal(1f, Player.GetHealth(), 3);
            Assert.False(Player.IsDead());
        }

        [Fact]
        public void DotRulesByHitTypeAndSetting()
        {
            Assert.Equal(7f, Hit(HitData.HitType.Poisoned, 3f, 10f));
            Assert.Equal(1f, Hit(HitData.HitType.Burning, 25f, 10f), 3);
            Assert.Equal(1f, Hit(HitData.HitType.Smoke, 25f, 10f), 3);
            // Freezing and plain enemy hits are not protected by default: 10 - 25 ends at 0
            // through the stub's SetHealth floor.
            Assert.Equal(0f, Hit(HitData.HitType.Freezing, 25f, 10f));
            Assert.Equal(0f, Hit(HitData.HitType.EnemyHit, 25f, 10f));

            Set("4_StatusDotSurvival", "MinimumHP", 5f);
            Assert.Equal(5f, Hit(HitData.HitType.Poisoned, 25f, 10f), 3);
            // Health already below MinimumHP, 3 against 5, is neither raised nor lowered by a
            // poison hit.
            Assert.Equal(3f, Hit(HitData.HitType.Poisoned, 25f, 3f));

            Set("4_StatusDotSurvival", "ProtectFreezing", true);
            Assert.Equal(5f, Hit(HitData.HitType.Freezing, 25f, 10f), 3);
            Set("4_StatusDotSurvival", "ProtectPoison", false);
            Assert.Equal(0f, Hit(HitData.HitType.Poisoned, 25f, 10f));
            Set("4_StatusDotSurvival", "Enabled", false);
            // With Enabled off, burning, which was protected above, kills again.
            Assert.Equal(0f, Hit(HitData.HitType.Burning, 25f, 10f));
        }

        private float Swords(Skills skills) => skills.GetSkill(Skills.SkillType.Swords).m_level;

        [Fact]
        public void LoweredSkillGainsTripleUntilPeak()
        {
            Skills skills = new Skills { m_player = Player };
            skills.RaiseSkill(Skills.SkillType.Swords, 20f);
            skills.OnDeath();
            // 20 - 20 × 0.25 = 15.
            Assert.Equal(15f, Swords(skills));

            skills.RaiseSkill(Skills.SkillType.Swords);
            // A plain raise by 1 would give 16; the assert wants 18, three levels per raise below
            // the old level of 20. The next raise takes it to 21, past 20, and the one after adds
            // only 1, giving 22.
            Assert.Equal(18f, Swords(skills));
            skills.RaiseSkill(Skills.SkillType.Swords);
            skills.RaiseSkill(Skills.SkillType.Swords);
            Assert.Equal(22f, Swords(skills));

            // A new Skills for the same Player still triples, so the old level is not held only in
            // the first Skills object.
            Skills reloaded = new Skills { m_player = Player };
            reloaded.GetSkill(Skills.SkillType.Swords).m_level = 15f;
            reloaded.RaiseSkill(Skills.SkillType.Swords);
            Assert.Equal(18f, Swords(reloaded));
        }

        [Fact]
        public void SkillRecoveryRules()
        {
            Skills skills = new Skills { m_player = Player };
            skills.RaiseSkill(Skills.SkillType.Swords, 20f);
            skills.RaiseSkill(Skills.SkillType.Run, 20f);
            skills.OnDeath();
            // Set back to the old level of 20, a raise adds only 1.
            skills.GetSkill(Skills.SkillType.Swords).m_level = 20f;
            skills.RaiseSkill(Skills.SkillType.Swords);
            Assert.Equal(21f, Swords(skills));

            // Jump never lost levels to a death, so it gains only 1.
            skills.GetSkill(Skills.SkillType.Jump).m_level = 5f;
            skills.RaiseSkill(Skills.SkillType.Jump);
            Assert.Equal(6f, skills.GetSkill(Skills.SkillType.Jump).m_level);

            // Run, lowered to 15 by the death, gains only 1 once the setting is off.
            Set("5_SkillRecovery", "Enabled", false);
            skills.RaiseSkill(Skills.SkillType.Run);
            Assert.Equal(16f, skills.GetSkill(Skills.SkillType.Run).m_level);
        }
    }
}

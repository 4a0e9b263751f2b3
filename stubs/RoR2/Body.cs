// Stand-in for the game's bodies (RoR2.CharacterBody, CharacterMaster, Inventory, HealthComponent, teams,
// hurtboxes, model and input parts). Not the real game: plain parts holding the values the mod reads and
// doing the plain work described in ../shared/STANDIN.md (stats, buffs with timers, damage, healing).
using System;
using System.Collections.Generic;
using System.Linq;
using StandIn;
using UnityEngine;

namespace RoR2
{
    /// <summary>
    /// Keeps a body's base stats, buffs and health as plain fields. RecalculateStats, TakeDamage
    /// and the buff callbacks go through On hook chains, so the mod's handlers run around simple
    /// originals. Buff counts live in an array that grows to BuffCatalog's size on first write.
    /// Changing a count or sprinting marks stats dirty; FixedUpdate then recalculates and ticks
    /// timed buffs down, removing one stack per expired timer. Damage, healing, items and buff
    /// changes are written to EventLog.
    /// </summary>
    public class CharacterBody : MonoBehaviour
    {
        [Flags]
        public enum BodyFlags { None = 0, IgnoreFallDamage = 1 }

        public string baseNameToken;
        public string subtitleNameToken;
        public Texture portraitIcon;
        public Color bodyColor;
        public GameObject defaultCrosshairPrefab;
        public GameObject preferredPodPrefab;
        public BodyFlags bodyFlags;

        public float baseMaxHealth, levelMaxHealth, baseRegen, baseDamage, levelDamage, baseArmor, levelArmor;
        public float baseCrit, baseAttackSpeed = 1f, baseMoveSpeed, baseAcceleration, baseJumpPower;
        public int baseJumpCount = 1;
        public float sprintingSpeedMultiplier = 1.45f;
        public float level = 1f;

        public float maxHealth, regen, damage, attackSpeed, moveSpeed, acceleration, crit, armor, jumpPower;
        public int maxJumpCount;

        public bool isPlayerControlled;
        public CharacterMaster master;
        public HurtBox mainHurtBox;

        private bool sprinting;
        private bool statsDirty;
        private int[] buffs = new int[0];
        private List<TimedBuff> timedBuffs = new List<TimedBuff>();

        private struct TimedBuff
        {
            public BuffIndex buffIndex;
            public float timer;
        }

        public SkillLocator skillLocator => GetComponent<SkillLocator>();
        public HealthComponent healthComponent => GetComponent<HealthComponent>();
        public CharacterMotor characterMotor => GetComponent<CharacterMotor>();
        public TeamComponent teamComponent => GetComponent<TeamComponent>();
        public ModelLocator modelLocator => GetComponent<ModelLocator>();
        public InputBankTest inputBank => GetComponent<InputBankTest>();
        public Inventory inventory => master ? master.inventory : null;
        /// <summary>
        /// Fixed to true in this stub; in the game it depends on network authority over the body.
        /// </summary>
        public bool hasEffectiveAuthority => true;
        public bool isFlying => !characterMotor || characterMotor.isFlying;
        public bool isElite => BuffCatalog.eliteBuffIndices.Any(HasBuff);
        public Vector3 corePosition => mainHurtBox ? mainHurtBox.transform.position : transform.position;

        public bool isSprinting
        {
            get => sprinting;
            set { if (sprinting != value) { sprinting = value; statsDirty = true; } }
        }

        public void RecalculateStats() => On.RoR2.CharacterBody.Chain_RecalculateStats(RecalculateStatsOrig)(this);

        /// <summary>
        /// Unlike the game, this reads no items or buffs: only base values, per-level growth for
        /// health, damage and armor, and the sprint multiplier. So stat changes from buffs appear
        /// only through the mod's hook. With baseMaxHealth 110, levelMaxHealth 33 and level 3: 110
        /// + 33 * 2 = 176.
        /// </summary>
        private static void RecalculateStatsOrig(CharacterBody self)
        {
            float levelBonus = self.level - 1f;
            self.maxHealth = self.baseMaxHealth + self.levelMaxHealth * levelBonus;
            self.regen = self.baseRegen;
            self.damage = self.baseDamage + self.levelDamage * levelBonus;
            self.armor = self.baseArmor + self.levelArmor * levelBonus;
            self.attackSpeed = self.baseAttackSpeed;
            self.moveSpeed = self.baseMoveSpeed * (self.isSprinting ? self.sprintingSpeedMultiplier : 1f);
            self.acceleration = self.baseAcceleration;
            self.crit = self.baseCrit;
            self.jumpPower = self.baseJumpPower;
            self.maxJumpCount = self.baseJumpCount;
            self.statsDirty = false;
        }

        private void FixedUpdate()
        {
            if (statsDirty) RecalculateStats();
            for (int i = timedBuffs.Count - 1; i >= 0; i--)
            {
                TimedBuff timed = timedBuffs[i];
                timed.timer -= Time.fixedDeltaTime;
                timedBuffs[i] = timed;
                if (timed.timer > 0f) continue;
                timedBuffs.RemoveAt(i);
                RemoveBuff(timed.buffIndex);
            }
        }

        public int GetBuffCount(BuffIndex buffIndex) => buffIndex >= 0 && (int)buffIndex < buffs.Length ? buffs[(int)buffIndex] : 0;
        public int GetBuffCount(BuffDef buffDef) => buffDef ? GetBuffCount(buffDef.buffIndex) : 0;
        public bool HasBuff(BuffIndex buffIndex) => GetBuffCount(buffIndex) > 0;
        public bool HasBuff(BuffDef buffDef) => GetBuffCount(buffDef) > 0;

        public void AddBuff(BuffDef buffDef) { if (buffDef) AddBuff(buffDef.buffIndex); }
        public void RemoveBuff(BuffDef buffDef) { if (buffDef) RemoveBuff(buffDef.buffIndex); }

        public void AddBuff(BuffIndex buffIndex)
        {
            BuffDef buffDef = BuffCatalog.GetBuffDef(buffIndex);
            if (!buffDef || (!buffDef.canStack && HasBuff(buffIndex))) return;
            SetBuffCount(buffIndex, GetBuffCount(buffIndex) + 1);
        }

        public void RemoveBuff(BuffIndex buffIndex)
        {
            if (HasBuff(buffIndex)) SetBuffCount(buffIndex, GetBuffCount(buffIndex) - 1);
        }

        public void AddTimedBuff(BuffIndex buffIndex, float duration) => AddTimedBuff(BuffCatalog.GetBuffDef(buffIndex), duration);

        /// <summary>A stacking buff gets a timer per stack; any other buff one timer, refreshed.</summary>
        public void AddTimedBuff(BuffDef buffDef, float duration)
        {
            if (!buffDef) return;
            int existing = timedBuffs.FindIndex(t => t.buffIndex == buffDef.buffIndex);
            if (!buffDef.canStack && existing >= 0)
            {
                timedBuffs[existing] = new TimedBuff { buffIndex = buffDef.buffIndex, timer = Mathf.Max(timedBuffs[existing].timer, duration) };
                return;
            }
            timedBuffs.Add(new TimedBuff { buffIndex = buffDef.buffIndex, timer = duration });
            AddBuff(buffDef.buffIndex);
        }

        public void SetBuffCount(BuffIndex buffIndex, int count)
        {
            if (buffIndex < 0) return;
            if (buffs.Length < BuffCatalog.buffCount) Array.Resize(ref buffs, BuffCatalog.buffCount);
            int old = buffs[(int)buffIndex];
            count = Math.Max(count, 0);
            if (old == count) return;
            buffs[(int)buffIndex] = count;
            statsDirty = true;
            BuffDef buffDef = BuffCatalog.GetBuffDef(buffIndex);
            EventLog.Write($"{name} buff {buffDef.name} {old} -> {count}");
            if (old == 0) OnBuffFirstStackGained(buffDef);
            if (count == 0) OnBuffFinalStackLost(buffDef);
        }

        public void OnBuffFirstStackGained(BuffDef buffDef) => On.RoR2.CharacterBody.Chain_OnBuffFirstStackGained((s, b) => { })(this, buffDef);
        public void OnBuffFinalStackLost(BuffDef buffDef) => On.RoR2.CharacterBody.Chain_OnBuffFinalStackLost((s, b) => { })(this, buffDef);

        /// <summary>The buffs this body holds, by name and count.</summary>
        public IEnumerable<(BuffDef buffDef, int count)> Buffs =>
            buffs.Select((count, index) => (BuffCatalog.GetBuffDef((BuffIndex)index), count)).Where(b => b.count > 0);

        public bool RollCrit() => Util.CheckRoll(crit, master);
        /// <summary>
        /// Empty here, as are AddSpreadBloom and SetSpreadBloom; in the game they set the aim timer
        /// and crosshair spread.
        /// </summary>
        public void SetAimTimer(float duration) { }
        public void AddSpreadBloom(float value) { }
        public void SetSpreadBloom(float value, bool canOnlyIncreaseBloom) { }
    }

    public class CharacterMaster : MonoBehaviour
    {
        public float luck;
        public Inventory inventory => GetComponent<Inventory>();
    }

    public class ItemDef : ScriptableObject
    {
        public ItemIndex itemIndex = ItemIndex.None;
    }

    public enum ItemIndex { None = -1 }

    public class Inventory : MonoBehaviour
    {
        private Dictionary<ItemDef, int> items = new Dictionary<ItemDef, int>();

        public int GetItemCount(ItemDef itemDef) => itemDef && items.TryGetValue(itemDef, out int count) ? count : 0;

        public void GiveItem(ItemDef itemDef, int count = 1)
        {
            items[itemDef] = GetItemCount(itemDef) + count;
            EventLog.Write($"{name} item {itemDef.name} {items[itemDef]}");
        }
    }

    [Flags]
    public enum DamageType : uint
    {
        Generic = 0,
        NonLethal = 1,
        BypassArmor = 2,
        BypassBlock = 4,
        BypassOneShotProtection = 8,
        AOE = 16,
        GiveSkullOnKill = 32,
        DeathMark = 64,
        Stun1s = 128,
        SuperBleedOnCrit = 256,
        SelfHauntReturnHalf = 512,
    }

    public enum DamageSource { NoneSpecified, Primary, Secondary, Utility, Special }

    public struct DamageTypeCombo
    {
        public DamageType damageType;
        public DamageSource damageSource;

        public static implicit operator DamageTypeCombo(DamageType damageType) => new DamageTypeCombo { damageType = damageType };
        public static DamageTypeCombo operator |(DamageTypeCombo combo, DamageType flags) => new DamageTypeCombo { damageType = combo.damageType | flags, damageSource = combo.damageSource };
        public static DamageType operator &(DamageTypeCombo combo, DamageType flags) => combo.damageType & flags;

        public override string ToString() => $"{damageType} {damageSource}";
    }

    public enum DamageColorIndex { Default, Bleed }

    public struct ProcChainMask { }

    public class DamageInfo
    {
        public float damage;
        public bool crit;
        public GameObject inflictor;
        public GameObject attacker;
        public Vector3 position;
        public Vector3 force;
        public DamageTypeCombo damageType;
        public DamageColorIndex damageColorIndex;
        public float procCoefficient = 1f;
        public ProcChainMask procChainMask;
        public bool rejected;
        /// <summary>The modded damage types (R2API's DamageAPI) this hit carries.</summary>
        public readonly List<int> moddedDamageTypes = new List<int>();
    }

    public class HealthComponent : MonoBehaviour
    {
        public float health;
        public float barrier;

        public CharacterBody body => GetComponent<CharacterBody>();
        public float fullHealth => body ? body.maxHealth : 0f;
        /// <summary>
        /// Equals fullHealth in this stub, which has no shield; the game adds the body's full
        /// shield.
        /// </summary>
        public float fullCombinedHealth => fullHealth;
        public float combinedHealth => health + barrier;
        public bool alive => health > 0f;

        public void TakeDamage(DamageInfo damageInfo) => On.RoR2.HealthComponent.Chain_TakeDamage(TakeDamageOrig)(this, damageInfo);

        /// <summary>
        /// Unlike the game, there is no shield, block or one-shot protection. A crit doubles the
        /// amount, armor scales it unless BypassArmor is set, and barrier absorbs first. For
        /// example, 10 damage with a crit against armor 100 gives 20 * 100 / 200 = 10.
        /// </summary>
        private static void TakeDamageOrig(HealthComponent self, DamageInfo damageInfo)
        {
            if (damageInfo.rejected || !self.alive) return;
            float amount = damageInfo.damage * (damageInfo.crit ? 2f : 1f);
            float armor = self.body ? self.body.armor : 0f;
            if ((damageInfo.damageType & DamageType.BypassArmor) == 0)
                amount *= armor >= 0f ? 100f / (100f + armor) : 2f - 100f / (100f - armor);
            float fromBarrier = Mathf.Min(self.barrier, amount);
            self.barrier -= fromBarrier;
            self.health -= amount - fromBarrier;
            if ((damageInfo.damageType & DamageType.NonLethal) != 0) self.health = Mathf.Max(self.health, 1f);
            string attacker = damageInfo.attacker ? damageInfo.attacker.name : "none";
            EventLog.Write($"{self.name} took {amount:0.##}{(damageInfo.crit ? " crit" : "")} [{damageInfo.damageType.damageType}] from {attacker}: health {Mathf.Max(self.health, 0f):0.##} barrier {self.barrier:0.##}");
            if (self.health > 0f)
            {
                if (damageInfo.force != Vector3.zero && self.body && self.body.characterMotor) self.body.characterMotor.ApplyForce(damageInfo.force);
                return;
            }
            self.health = 0f;
            EventLog.Write($"{self.name} died");
            CharacterBody attackerBody = damageInfo.attacker ? damageInfo.attacker.GetComponent<CharacterBody>() : null;
            if (attackerBody && (damageInfo.damageType & DamageType.GiveSkullOnKill) != 0) attackerBody.AddBuff(RoR2Content.Buffs.BanditSkull);
        }

        /// <summary>
        /// procChainMask and nonRegen are ignored here. The amount is only clamped to missing
        /// health, so 50 on a body at 90 of 100 heals 10.
        /// </summary>
        public float Heal(float amount, ProcChainMask procChainMask, bool nonRegen = true)
        {
            if (!alive) return 0f;
            float healed = Mathf.Max(Mathf.Min(amount, fullHealth - health), 0f);
            health += healed;
            EventLog.Write($"{name} healed {healed:0.##}: health {health:0.##}");
            return healed;
        }

        public void AddBarrierAuthority(float value)
        {
            barrier = Mathf.Min(barrier + value, fullCombinedHealth);
            EventLog.Write($"{name} barrier +{value:0.##}: barrier {barrier:0.##}");
        }
    }

    public enum TeamIndex { None = -1, Neutral, Player, Monster }

    public struct TeamMask
    {
        public int mask;

        public void AddTeam(TeamIndex team) { if (team >= 0) mask |= 1 << (int)team; }
        public bool HasTeam(TeamIndex team) => team >= 0 && (mask & (1 << (int)team)) != 0;

        public static TeamMask AllExcept(TeamIndex team)
        {
            var result = new TeamMask { mask = 7 };
            if (team >= 0) result.mask &= ~(1 << (int)team);
            return result;
        }
    }

    public class TeamComponent : MonoBehaviour
    {
        public TeamIndex teamIndex = TeamIndex.None;

        public CharacterBody body => GetComponent<CharacterBody>();

        /// <summary>The live bodies of a team; a dead body has left its team.</summary>
        public static IReadOnlyList<TeamComponent> GetTeamMembers(TeamIndex team) =>
            Engine.LiveObjects.Select(o => o.GetComponent<TeamComponent>())
                .Where(t => t && t.teamIndex == team && t.body && t.body.healthComponent && t.body.healthComponent.alive).ToList();

        public static TeamIndex GetObjectTeam(GameObject gameObject)
        {
            TeamComponent team = gameObject ? gameObject.GetComponent<TeamComponent>() : null;
            return team ? team.teamIndex : TeamIndex.None;
        }
    }

    public class TeamFilter : MonoBehaviour
    {
        public TeamIndex teamIndex = TeamIndex.None;
    }

    public class HurtBox : MonoBehaviour
    {
        public HealthComponent healthComponent;

        public Collider collider => GetComponent<Collider>();
        public float radius => GetComponent<SphereCollider>() ? GetComponent<SphereCollider>().radius : 0.5f;

        /// <summary>The live hurtboxes of living bodies.</summary>
        public static IEnumerable<HurtBox> All =>
            Engine.LiveObjects.Select(o => o.GetComponent<HurtBox>()).Where(h => h && h.healthComponent && h.healthComponent.alive);

        public TeamIndex teamIndex => healthComponent ? TeamComponent.GetObjectTeam(healthComponent.gameObject) : TeamIndex.None;
    }

    public class ModelLocator : MonoBehaviour
    {
        public Transform modelTransform;
        public Transform modelBaseTransform;

        /// <summary>Turns the model to face the aim, about the vertical axis.</summary>
        private void FixedUpdate()
        {
            InputBankTest inputBank = GetComponent<InputBankTest>();
            Vector3 aim = inputBank ? inputBank.aimDirection : Vector3.forward;
            aim.y = 0f;
            if (modelTransform && aim.sqrMagnitude > 1e-4f) modelTransform.rotation = Quaternion.LookRotation(aim);
        }
    }

    public class ChildLocator : MonoBehaviour
    {
        /// <summary>The first descendant of that name.</summary>
        public Transform FindChild(string childName) => Find(transform, childName);

        private static Transform Find(Transform parent, string childName)
        {
            foreach (Transform child in parent)
            {
                if (child.name == childName) return child;
                Transform found = Find(child, childName);
                if (found) return found;
            }
            return null;
        }
    }

    public struct ButtonState
    {
        public bool down;
        public bool wasDown;

        public bool justPressed => down && !wasDown;
    }

    /// <summary>What the player presses and where he aims; the host writes it, the body reads it.</summary>
    public class InputBankTest : MonoBehaviour
    {
        public ButtonState skill1, skill2, skill3, skill4, jump, sprint;
        public Vector3 moveVector;
        public Vector3 aimDirection = Vector3.forward;

        public Vector3 aimOrigin => GetComponent<CharacterBody>() ? GetComponent<CharacterBody>().corePosition : transform.position;

        public Ray GetAimRay() => new Ray(aimOrigin, aimDirection);

        /// <summary>Called after each step: a button held on stays held, no longer just pressed.</summary>
        public void Latch()
        {
            skill1.wasDown = skill1.down;
            skill2.wasDown = skill2.down;
            skill3.wasDown = skill3.down;
            skill4.wasDown = skill4.down;
            jump.wasDown = jump.down;
            sprint.wasDown = sprint.down;
        }
    }

    public class CameraTargetParams : MonoBehaviour
    {
        public CharacterCameraParams cameraParams;
    }

    public class CharacterCameraParams : ScriptableObject
    {
        public CameraParamsData data;
    }

    public struct CameraParamsData
    {
        public float maxPitch, minPitch, wallCushion, pivotVerticalOffset;
        public Vector3 idealLocalCameraPos;
    }
}

using RoR2;
using System.Collections.Generic;
using UnityEngine;

namespace TF2SoldierMod.Modules.Controllers
{
    /// <summary>
    /// Sits on a damaged body and remembers, per Soldier, an Air Strike (GiveSkullOnKill) hit for
    /// Config.killGracePeriod seconds. A kill by that Soldier while the record lasts gives him one
    /// BanditSkull.
    /// </summary>
    public class KillGracePeriod : MonoBehaviour
    {
        private readonly List<KillCacheEntry> entries = new List<KillCacheEntry>();

        public bool HasSkull(CharacterBody attacker)
        {
            return entries.Exists(entry => entry.attacker == attacker);
        }

        /// <summary>
        /// Only hits that would give a skull on a kill open or refresh the grace period.
        /// </summary>
        public void AddTimer(CharacterBody attacker, DamageType damageType)
        {
            if ((damageType & DamageType.GiveSkullOnKill) == DamageType.Generic) return;

            entries.RemoveAll(entry => entry.attacker == attacker);
            entries.Add(new KillCacheEntry(attacker, attacker.skillLocator, Config.killGracePeriod.Value, damageType));
        }

        public void TriggerEffects(CharacterBody attacker, CharacterBody victim)
        {
            if (entries.RemoveAll(entry => entry.attacker == attacker) > 0 && attacker)
            {
                attacker.AddBuff(RoR2Content.Buffs.BanditSkull);
            }
        }

        private void FixedUpdate()
        {
            foreach (KillCacheEntry entry in entries)
            {
                entry.timer -= Time.fixedDeltaTime;
            }
            entries.RemoveAll(entry => entry.timer <= 0f);
        }
    }
}

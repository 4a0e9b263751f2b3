// Stand-in for R2API (DamageAPI, LanguageAPI, PrefabAPI, SoundAPI, NetworkingHelpers, the network
// compatibility attribute). Not the real R2API: a small working replacement. A modded damage type really
// travels from an attack to each DamageInfo it makes; language strings reach the game's Language.
using System;
using System.Collections.Generic;
using RoR2;
using StandIn;
using UnityEngine;

namespace R2API
{
    public static class DamageAPI
    {
        public enum ModdedDamageType { }

        private static int reserved;

        public static ModdedDamageType ReserveDamageType() => (ModdedDamageType)reserved++;

        public static void AddModdedDamageType(this DamageInfo damageInfo, ModdedDamageType type) => Add(damageInfo.moddedDamageTypes, type);
        public static void AddModdedDamageType(this BulletAttack bulletAttack, ModdedDamageType type) => Add(bulletAttack.moddedDamageTypes, type);
        public static void AddModdedDamageType(this OverlapAttack overlapAttack, ModdedDamageType type) => Add(overlapAttack.moddedDamageTypes, type);
        public static bool HasModdedDamageType(this DamageInfo damageInfo, ModdedDamageType type) => damageInfo.moddedDamageTypes.Contains((int)type);

        private static void Add(List<int> types, ModdedDamageType type)
        {
            if (!types.Contains((int)type)) types.Add((int)type);
        }
    }

    public static class LanguageAPI
    {
        public static void Add(string key, string value) => Language.strings[key] = value;
    }

    public static class PrefabAPI
    {
        /// <summary>A prefab copy of the object under a new name: not in the world.</summary>
        public static GameObject InstantiateClone(GameObject gameObject, string nameToSet, bool registerNetwork = true) => Engine.ClonePrefab(gameObject, nameToSet);
    }

    public static class SoundAPI
    {
        public static class SoundBanks
        {
            public static readonly List<byte[]> banks = new List<byte[]>();

            public static void Add(byte[] bank) => banks.Add(bank);
        }
    }
}

namespace R2API.Networking
{
    public static class NetworkingHelpers
    {
        /// <summary>A negative duration sets the stack count; otherwise adds that many timed stacks.</summary>
        public static void ApplyBuff(this CharacterBody body, BuffIndex buffIndex, int stacks = 1, float duration = -1f)
        {
            if (duration < 0f)
            {
                body.SetBuffCount(buffIndex, stacks);
                return;
            }
            for (int i = 0; i < stacks; i++) body.AddTimedBuff(buffIndex, duration);
        }

        public static void DealDamage(this DamageInfo damageInfo, HurtBox target, bool callDamage, bool callHitEnemy, bool callHitWorld)
        {
            if (!target || !target.healthComponent) return;
            if (callDamage) target.healthComponent.TakeDamage(damageInfo);
            if (callHitEnemy) GlobalEventManager.instance.OnHitEnemy(damageInfo, target.healthComponent.gameObject);
        }
    }
}

namespace R2API.Networking.Interfaces
{
    /// <summary>Nothing here is called; the namespace exists for the mod's using directive.</summary>
    internal static class NamespaceMarker { }
}

namespace R2API.Utils
{
    public enum CompatibilityLevel { NoNeedForSync, EveryoneMustHaveMod }

    public enum VersionStrictness { DifferentModVersionsAreOk, EveryoneNeedSameModVersion }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class)]
    public class NetworkCompatibility : Attribute
    {
        public NetworkCompatibility(CompatibilityLevel compatibility = CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness versionStrictness = VersionStrictness.EveryoneNeedSameModVersion) { }
    }
}

/*
 * Creates the mod's network sound event definitions into static fields through
 * Assets.CreateNetworkSoundEventDef and provides small lookup and playback helpers.
 * RegisterNetworkSounds must run before any field is read, since the fields stay null until then.
 * EmitServer plays a definition on a target object, but only when running as the server.
 */
using RoR2;
using HG;
using UnityEngine;
using RoR2.Audio;         
using UnityEngine.Networking;

namespace TF2SoldierMod.Modules
{
    static class Sounds
    {
        internal static NetworkSoundEventDef miniCrit;
        internal static NetworkSoundEventDef mannTreadBoom;
        internal static NetworkSoundEventDef mannTreadSquish;

        internal static NetworkSoundEventDef shovelHit;

        internal static NetworkSoundEventDef critHit;

        internal static NetworkSoundEventDef whipHitEnemy;
        internal static NetworkSoundEventDef whipHitPlayer;
        internal static NetworkSoundEventDef katanaHit;

        internal static void RegisterNetworkSounds()
        {
            miniCrit = Assets.CreateNetworkSoundEventDef("MiniCritSound");
            mannTreadBoom = Assets.CreateNetworkSoundEventDef("MannTreadBoomSound");
            mannTreadSquish = Assets.CreateNetworkSoundEventDef("MannTreadSquishSound");

            shovelHit = Assets.CreateNetworkSoundEventDef("ShovelHitSound");

            critHit = Assets.CreateNetworkSoundEventDef("CritSound");

            whipHitEnemy = Assets.CreateNetworkSoundEventDef("WhipHitEnemySound");
            whipHitPlayer = Assets.CreateNetworkSoundEventDef("WhipHitPlayerSound");
            katanaHit = Assets.CreateNetworkSoundEventDef("KatanaHitSound");
        }

        // --- tiny helpers ---
        internal static NetworkSoundEventIndex IndexOf(string eventName)
        {
            // Returns Invalid for null or empty names without consulting the catalog; any other
            // name is looked up in NetworkSoundEventCatalog.
            if (string.IsNullOrEmpty(eventName)) return NetworkSoundEventIndex.Invalid;
            return NetworkSoundEventCatalog.FindNetworkSoundEventIndex(eventName);
        }

        internal static void EmitServer(NetworkSoundEventDef def, GameObject target)
        {
            // Returns silently on clients, when the def or target is missing, or when the def's
            // index is still Invalid; only then does it emit through EntitySoundManager.
            if (!NetworkServer.active || !def || !target || def.index == NetworkSoundEventIndex.Invalid) return;
            EntitySoundManager.EmitSoundServer(def.index, target);
        }
    }
}

// Stand-in for the game's effects, sounds and wards (RoR2.EffectManager, EffectCatalog, EffectComponent,
// NetworkSoundEventCatalog, RoR2.Audio.EntitySoundManager, BuffWard, DestroyOnTimer, ShakeEmitter). Not
// the real game: nothing is drawn or heard; what would be is printed. Wards and timers do their work.
using System.Collections.Generic;
using System.Linq;
using StandIn;
using UnityEngine;

namespace RoR2
{
    /// <summary>
    /// Effects and sounds are only printed through EventLog. DestroyOnTimer and BuffWard do act:
    /// the first removes its object, and the second hands timed buffs to nearby team members each
    /// interval.
    /// </summary>
    public enum EffectIndex { Invalid = -1 }

    public class EffectData
    {
        public Vector3 origin;
        public float scale = 1f;
    }

    public class EffectComponent : MonoBehaviour
    {
        public EffectIndex effectIndex = EffectIndex.Invalid;
        public bool applyScale;
        public bool parentToReferencedTransform;
        public bool positionAtReferencedTransform;
        public string soundName;
    }

    public class EffectDef
    {
        public GameObject prefab;
        public EffectComponent prefabEffectComponent;
        public string prefabName;
        public VFXAttributes prefabVfxAttributes;
        public string spawnSoundEventName;
        public EffectIndex index = EffectIndex.Invalid;
    }

    public static class EffectCatalog
    {
        public static EffectDef[] effectDefs = new EffectDef[0];

        public static void SetEffectDefs(EffectDef[] defs)
        {
            effectDefs = defs;
            for (int i = 0; i < defs.Length; i++)
            {
                defs[i].index = (EffectIndex)i;
                if (defs[i].prefabEffectComponent) defs[i].prefabEffectComponent.effectIndex = (EffectIndex)i;
            }
        }
    }

    public static class EffectManager
    {
        /// <summary>
        /// Instantiates nothing and ignores transmit; the game spawns the prefab as an effect.
        /// </summary>
        public static void SpawnEffect(GameObject effectPrefab, EffectData effectData, bool transmit)
        {
            if (!effectPrefab) return;
            EventLog.Write($"effect {effectPrefab.name} at {effectData.origin}");
            EffectComponent component = effectPrefab.GetComponent<EffectComponent>();
            if (component && !string.IsNullOrEmpty(component.soundName)) Util.PlaySound(component.soundName, effectPrefab);
        }

        public static void SimpleMuzzleFlash(GameObject effectPrefab, GameObject obj, string muzzleName, bool transmit)
        {
            ModelLocator modelLocator = obj ? obj.GetComponent<ModelLocator>() : null;
            ChildLocator childLocator = modelLocator && modelLocator.modelTransform ? modelLocator.modelTransform.GetComponent<ChildLocator>() : null;
            Transform muzzle = childLocator ? childLocator.FindChild(muzzleName) : null;
            if (muzzle) SpawnEffect(effectPrefab, new EffectData { origin = muzzle.position }, transmit);
        }
    }

    public class VFXAttributes : MonoBehaviour
    {
        public enum VFXPriority { Low, Medium, Always }

        public VFXPriority vfxPriority;
    }

    public struct Wave
    {
        public float amplitude;
        public float frequency;
        public float cycleOffset;
    }

    public class ShakeEmitter : MonoBehaviour
    {
        public bool shakeOnStart;
        public bool amplitudeTimeDecay;
        public float duration;
        public float radius;
        public bool scaleShakeRadiusWithLocalScale;
        public Wave wave;
    }

    public class DestroyOnTimer : MonoBehaviour
    {
        public float duration;
        private float age;

        private void FixedUpdate()
        {
            age += Time.fixedDeltaTime;
            if (age >= duration) Destroy(gameObject);
        }
    }

    /// <summary>Every interval gives its buff for buffDuration to its team's bodies within radius.</summary>
    public class BuffWard : MonoBehaviour
    {
        public BuffDef buffDef;
        public float buffDuration;
        public float interval = 1f;
        public float radius;
        public bool floorWard;
        public bool expires;
        public float expireDuration;
        public bool invertTeamFilter;
        public bool animateRadius;
        public bool requireGrounded;
        private float buffTimer;
        private float stopwatch;

        /// <summary>
        /// floorWard, invertTeamFilter, animateRadius and requireGrounded are read nowhere here,
        /// though the game's ward uses them.
        /// </summary>
        private void FixedUpdate()
        {
            stopwatch += Time.fixedDeltaTime;
            if (expires && stopwatch >= expireDuration)
            {
                Destroy(gameObject);
                return;
            }
            buffTimer -= Time.fixedDeltaTime;
            if (buffTimer > 0f) return;
            buffTimer = interval;
            foreach (TeamComponent member in TeamComponent.GetTeamMembers(GetComponent<TeamFilter>().teamIndex))
                if (Vector3.Distance(member.transform.position, transform.position) <= radius)
                    member.body.AddTimedBuff(buffDef, buffDuration);
        }
    }

    public enum NetworkSoundEventIndex { Invalid = -1 }

    public class NetworkSoundEventDef : ScriptableObject
    {
        public string eventName;
        public NetworkSoundEventIndex index = NetworkSoundEventIndex.Invalid;
    }

    public static class NetworkSoundEventCatalog
    {
        private static NetworkSoundEventDef[] defs = new NetworkSoundEventDef[0];

        public static void SetNetworkSoundEventDefs(NetworkSoundEventDef[] newDefs)
        {
            defs = newDefs;
            for (int i = 0; i < defs.Length; i++) defs[i].index = (NetworkSoundEventIndex)i;
        }

        public static NetworkSoundEventIndex FindNetworkSoundEventIndex(string eventName) =>
            defs.FirstOrDefault(d => d.eventName == eventName)?.index ?? NetworkSoundEventIndex.Invalid;

        public static NetworkSoundEventDef GetNetworkSoundEventDef(NetworkSoundEventIndex index) =>
            index >= 0 && (int)index < defs.Length ? defs[(int)index] : null;
    }
}

namespace RoR2.Audio
{
    public static class EntitySoundManager
    {
        public static void EmitSoundServer(NetworkSoundEventIndex index, GameObject gameObject)
        {
            NetworkSoundEventDef def = NetworkSoundEventCatalog.GetNetworkSoundEventDef(index);
            if (def) Util.PlaySound(def.eventName, gameObject);
        }
    }
}

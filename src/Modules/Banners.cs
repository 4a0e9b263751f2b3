/*
 * Builds three buff ward prefabs by cloning the base game's WarbannerWard prefab, and spawns a
 * ward on a character when a banner is deployed. RegisterBanners reads BuffDefs from Buffs, so
 * Buffs.RegisterBuffs has to run first or the wards get null buffs. Each clone has its banner
 * model hidden and both its ward expiry and its self-destruct timer set to the configured banner
 * duration.
 */
using UnityEngine;
using UnityEngine.Networking;
using RoR2;
using RoR2.Audio;
using RoR2.Projectile;
using HG.BlendableTypes;
using EntityStates;
using R2API;
using System.Reflection.Emit;

namespace TF2SoldierMod.Modules
{
	internal static class Banners
    {
        internal static GameObject conchBuffBanner;

        internal static GameObject critBuffBanner;

        internal static GameObject battalionBuffBanner;

        internal static void RegisterBanners()
        {
            conchBuffBanner = CreateWardPrefab("SoldierConchBannerWard", Buffs.conchBuff);
            critBuffBanner = CreateWardPrefab("SoldierBuffBannerWard", Buffs.buffBannerBuff);
            battalionBuffBanner = CreateWardPrefab("SoldierBattalionBannerWard", Buffs.battalionBuff);
        }

        private static GameObject CreateWardPrefab(string name, BuffDef buff)
        {
            // The clone is made with network registration turned off.
            GameObject wardPrefab = PrefabAPI.InstantiateClone(LegacyResourcesAPI.Load<GameObject>("Prefabs/NetworkedObjects/WarbannerWard"), name, false);
            BuffWard buffWard = wardPrefab.GetComponent<BuffWard>();
            if (buffWard)
            {
                buffWard.buffDef = buff;
                // The ward re-applies a 3 second buff every 0.5 seconds, so targets inside the
                // radius keep the buff until the ward expires.
                buffWard.buffDuration = 3f;
                buffWard.interval = 0.5f;
                buffWard.radius = StaticValues.bannerRadius;
                buffWard.floorWard = false;
                buffWard.expires = true;
                buffWard.expireDuration = StaticValues.bannerDuration;
                buffWard.invertTeamFilter = false;
                buffWard.animateRadius = false;
                buffWard.requireGrounded = false;
            }

            Transform displayObject = wardPrefab.transform.Find("mdlWarbanner");
            if (displayObject)
            {
                // Hiding the banner model leaves only the ward's effect visible.
                displayObject.gameObject.SetActive(false);
            }
            DestroyOnTimer dot = wardPrefab.GetComponent<DestroyOnTimer>();
            // The timer component is added only when the cloned prefab lacks one, so the object is
            // destroyed after bannerDuration either way.
            if (!dot)
            {
                dot = wardPrefab.AddComponent<DestroyOnTimer>();
            }
            dot.duration = StaticValues.bannerDuration;
            return wardPrefab;
        }

        /// <summary>
        /// Returns null without spawning anything when the prefab or the body is missing, for
        /// example when a ward prefab was never registered.
        /// </summary>
        internal static GameObject DeployWard(GameObject prefab, CharacterBody body)
        {
            if (!prefab || !body)
            {
                return null;
            }

            GameObject ward = UnityEngine.Object.Instantiate(prefab, body.transform.position, Quaternion.identity);
            // Parenting the ward to the body makes it follow the character instead of staying
            // where it was placed.
            ward.transform.SetParent(body.transform);
            TeamFilter teamFilter = ward.GetComponent<TeamFilter>();
            if (teamFilter && body.teamComponent)
            {
                // With invertTeamFilter set to false in the prefab, copying the body's team makes
                // the ward buff that team.
                teamFilter.teamIndex = body.teamComponent.teamIndex;
            }

            ward.SetActive(true);
            return ward;
        }
    }
}

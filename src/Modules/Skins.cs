/*
 * Builds a SkinDef whose renderer infos come from the caller. Its base skins and its activation,
 * mesh, ghost and minion replacement arrays are all empty, and skinName serves as both the asset
 * name and the name token.
 */
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace TF2SoldierMod.Modules
{
    static class Skins
    {
        internal static SkinDef CreateSkinDef(string skinName, Sprite skinIcon, CharacterModel.RendererInfo[] rendererInfos, GameObject root, UnlockableDef unlockableDef = null)
        {
            SkinDef newSkin = ScriptableObject.CreateInstance<SkinDef>();

            newSkin.name = skinName;
            newSkin.baseSkins = new SkinDef[0];
            newSkin.icon = skinIcon;
            newSkin.nameToken = skinName;
            newSkin.unlockableDef = unlockableDef;
            newSkin.rootObject = root;
            newSkin.rendererInfos = rendererInfos;
            newSkin.gameObjectActivations = new SkinDef.GameObjectActivation[0];
            newSkin.meshReplacements = new SkinDef.MeshReplacement[0];
            newSkin.projectileGhostReplacements = new SkinDef.ProjectileGhostReplacement[0];
            newSkin.minionSkinReplacements = new SkinDef.MinionSkinReplacement[0];

            return newSkin;
        }
    }
}

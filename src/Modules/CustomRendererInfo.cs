/*
 * Holds a model child name, the material for it, and an ignore-overlays flag.
 */
using UnityEngine;

namespace TF2SoldierMod.Modules
{
    internal class CustomRendererInfo
    {
        internal string childName;
        internal Material material;
        internal bool ignoreOverlays;
    }
}

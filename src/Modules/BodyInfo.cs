using UnityEngine;

namespace TF2SoldierMod.Modules
{
    /// <summary>
    /// Plain settings holder for a survivor's body; Prefabs.CreatePrefab copies each field onto the
    /// body prefab.
    /// </summary>
    internal class BodyInfo
    {
        public string bodyName;
        public string bodyNameToken;
        public string subtitleNameToken;

        public Color bodyColor;
        public Texture characterPortrait;
        public GameObject crosshair;
        public GameObject podPrefab;

        public float maxHealth;
        public float healthGrowth;
        public float healthRegen;
        public float damage;
        public float armor;
        public float armorGrowth;
        public int jumpCount;
    }
}

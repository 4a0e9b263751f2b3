/*
 * Marks itself ready once in Unity's Start callback through InitAnims; isReady keeps
 * initialization from running twice.
 */
using EntityStates;
using RoR2;
using UnityEngine;

namespace TF2SoldierMod.SkillStates
{
    public class ParachuteAnimController : MonoBehaviour
    {
        private bool isReady = false;

        private void Start()
        {
            if (!isReady)
            {
                InitAnims();
            }
        }
        void InitAnims()
        {
            isReady = true;
        }
    }
}

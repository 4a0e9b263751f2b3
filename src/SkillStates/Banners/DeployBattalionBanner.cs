/*
 * Deploys the battalion banner by setting its ward prefab and horn sound before the base state's
 * OnEnter uses them.
 */
using UnityEngine;
using TF2SoldierMod.SkillStates.BaseStates;

namespace TF2SoldierMod.SkillStates.Banners
{
    public class DeployBattalionBanner : BaseDeployBanner
    {
        public override void OnEnter()
        {
            this.bannerPrefab = Modules.Banners.battalionBuffBanner;
            this.hornSoundString = "BattalionsBluSound";
            base.OnEnter();
        }
    }
}

/*
 * Collects the mod's entity state types into one static list. Every call to RegisterStates appends
 * all of them again, because nothing clears or checks the list.
 */
using System;
using System.Collections.Generic;
using EntityStates;
using TF2SoldierMod.Modules;
using TF2SoldierMod.SkillStates;
using TF2SoldierMod.SkillStates.BaseStates;
using TF2SoldierMod.SkillStates.Banners;

namespace TF2SoldierMod.Modules
{
    public static class States
    {
        /// <summary>
        /// Filled only by RegisterStates, in the order written below.
        /// </summary>
        internal static List<Type> entityStates = new List<Type>();

        internal static void RegisterStates()
        {
            // melee
            entityStates.Add(typeof(BaseMeleeAttack));
            entityStates.Add(typeof(MarketGardener));
            entityStates.Add(typeof(Zatoichi));
            entityStates.Add(typeof(DisciplinaryAction));

            // guns
            entityStates.Add(typeof(ShotgunShoot));
            entityStates.Add(typeof(ReserveShoot));

            //equipment
            entityStates.Add(typeof(Manntreads));
            entityStates.Add(typeof(BaseDeployBanner));
            entityStates.Add(typeof(DeployConchBanner));
            entityStates.Add(typeof(DeployBuffBanner));
            entityStates.Add(typeof(DeployBattalionBanner));

            //misc
            entityStates.Add(typeof(ParachuteToggle));
            entityStates.Add(typeof(RocketLauncher));
            entityStates.Add(typeof(BeggarsBazookaChargeUp));
            entityStates.Add(typeof(BeggarsBazookaFire));
            entityStates.Add(typeof(RocketJumper));
            entityStates.Add(typeof(AirStrike));
        
            // These are the same types the reloading skill defs in Skills use as reloadState.
            entityStates.Add(typeof(TF2SoldierMod.SkillStates.TF2Soldier.ReloadStates.RocketReload));
            entityStates.Add(typeof(TF2SoldierMod.SkillStates.TF2Soldier.ReloadStates.ShotgunReload));
        }
    }
}

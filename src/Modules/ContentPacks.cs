/*
 * Collects the mod's registered content into one ContentPack and hands it to Risk of Rain 2's
 * content manager. Initialize subscribes to collectContentPackProviders, and that callback
 * registers this provider. The manager then calls LoadStaticContentAsync, which fills the pack
 * from static lists kept by other modules, and then GenerateContentPackAsync, which copies the
 * pack into the output.
 */
using System.Collections;
using System.Collections.Generic;
using RoR2.ContentManagement;

namespace TF2SoldierMod.Modules
{
    internal class ContentPacks : IContentPackProvider
    {
        internal ContentPack contentPack = new ContentPack();

        public string identifier
        {
            get
            {
                return "com.Rentavo.TF2SoldierMod";
            }
        }

        public void Initialize()
        {
            // Initialize must run before the content manager collects providers, or this provider
            // is never added.
            ContentManager.collectContentPackProviders += ContentManager_collectContentPackProviders;
        }

        private void ContentManager_collectContentPackProviders(ContentManager.AddContentPackProviderDelegate addContentPackProvider)
        {
            addContentPackProvider(this);
        }

        public IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args)
        {
            contentPack.identifier = this.identifier;

            // ToArray copies each list as it stands now, so entries added to these lists after
            // loading never reach the pack.
            contentPack.bodyPrefabs.Add(Prefabs.bodyPrefabs.ToArray());
            contentPack.buffDefs.Add(Buffs.buffDefs.ToArray());
            contentPack.effectDefs.Add(Assets.effectDefs.ToArray());
            contentPack.entityStateTypes.Add(States.entityStates.ToArray());
            contentPack.masterPrefabs.Add(Prefabs.masterPrefabs.ToArray());
            contentPack.networkSoundEventDefs.Add(Assets.networkSoundEventDefs.ToArray());
            contentPack.projectilePrefabs.Add(Prefabs.projectilePrefabs.ToArray());
            contentPack.skillDefs.Add(Skills.skillDefs.ToArray());
            contentPack.skillFamilies.Add(Skills.skillFamilies.ToArray());
            contentPack.survivorDefs.Add(Prefabs.survivorDefinitions.ToArray());

            args.ReportProgress(1f);
            yield break;
        }

        public IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args)
        {
            // Copy is the only path from the pack to the game; an entry added to contentPack after
            // this call does not reach it.
            ContentPack.Copy(this.contentPack, args.output);
            args.ReportProgress(1f);
            yield break;
        }

        public IEnumerator FinalizeAsync(FinalizeAsyncArgs args)
        {
            args.ReportProgress(1f);
            yield break;
        }
    }
}

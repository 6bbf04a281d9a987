/*
 * Sets up logging and the config file, builds the survivor, then gives the game one content pack
 * holding everything collected in Modules.Content.pack. Of the provider's three loading steps,
 * only the generate step does work.
 */
using System.Collections;
using BepInEx;
using RoR2.ContentManagement;
using SasukeRinneganMod.Survivors.SasukeRinnegan;

namespace SasukeRinneganMod
{
    // The mod's entry: the loader creates this and calls Awake.
    [BepInPlugin("com.Quanenia.SasukeRinnegan", "SasukeRinnegan", "1.0.0")]
    public class SasukeRinneganPlugin : BaseUnityPlugin
    {
        private void Awake()
        {
            Log.Init(Logger);
            Modules.Config.MyConfig = Config;

            new SasukeRinneganSurvivor().Initialize();

            // Everything the character added goes to the game as one content pack.
            ContentManager.collectContentPackProviders += add => add(new ContentPacks());
        }

        private class ContentPacks : IContentPackProvider
        {
            public string identifier => Modules.Content.pack.identifier;

            /// <summary>
            /// Nothing to load: Initialize has already filled the pack, so this step just reports
            /// itself complete.
            /// </summary>
            public IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args)
            {
                args.ReportProgress(1f);
                yield break;
            }

            public IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args)
            {
                ContentPack.Copy(Modules.Content.pack, args.output);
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
}

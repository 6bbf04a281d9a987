/*
 * Builds two skins for his character model: a default one and a Final Fight one that is tied to an
 * unlockable. Both are made from the same two part lists, passed to CreateSkinDef in swapped
 * order, and each part is looked up by child name through the model's ChildLocator. The resulting
 * SkinDef array is set on a controller added to the model and on the display prefab's controller.
 * Init needs a model that carries a ChildLocator; any child name that cannot be found is logged
 * and dropped.
 */
using RoR2;
using System.Collections.Generic;
using UnityEngine;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan
{
    /// Skins: the default and the Final Fight costume, which sits behind an unlockable.
    public static class SasukeSkins
    {
        /// <summary>
        /// These are the child names of the default look. Together with finalFight and
        /// finalFightMarks, they are every name that Parts looks up.
        /// </summary>
        private static readonly string[] own = { "SasukeRinneganBody", "SasukeRinneganMark" };
        public static readonly string[] finalFight = { "SasukeRinneganFinalBody", "SasukeRinneganFinalCloth", "SasukeRinneganFinalCloth2" };
        public static readonly string[] finalFightMarks = { "SasukeRinneganFinalMarkMud", "SasukeRinneganFinalMarkScratch", "SasukeRinneganFinalMarkDirt", "SasukeRinneganFinalMarkBlood", "SasukeRinneganFinalMarkBruise" };

        /// <summary>
        /// Init sets this field, and it is null before Init runs. Index 0 is the default skin and
        /// index 1 is the Final Fight skin.
        /// </summary>
        public static SkinDef[] skins;

        public static void Init(CharacterModel model, GameObject display, Sprite defaultIcon)
        {
            var children = model.GetComponent<ChildLocator>();

            // The default skin takes his own parts as the first list and the Final Fight body and
            // marks as the second, and it has no unlockable.
            SkinDef defaultSkin = SasukeRinneganMod.Modules.Skins.CreateSkinDef("DEFAULT_SKIN",
                defaultIcon, model.baseRendererInfos, model.gameObject, Parts(children, own), Parts(children, finalFight, finalFightMarks),
                null);

            string finalName = "QUANENIA_SASUKERINNEGAN_SKIN_FINAL_NAME";
            Sprite finalIcon = SasukeRinneganMod.Modules.Skins.CreateSkinIcon(new Color(0.15f, 0.17f, 0.27f), new Color(0.63f, 0.63f, 0.72f), new Color(0.18f, 0.19f, 0.32f), new Color(0.96f, 0.86f, 0.8f));
            // This is the same call with the two part lists swapped, plus an unlockable built from
            // the same name token and icon as the skin.
            SkinDef finalSkin = SasukeRinneganMod.Modules.Skins.CreateSkinDef(finalName,
                finalIcon, model.baseRendererInfos, model.gameObject, Parts(children, finalFight, finalFightMarks), Parts(children, own),
                SasukeMastery.Unlockable(finalName, finalIcon));

            skins = new SkinDef[] { defaultSkin, finalSkin };
            model.gameObject.AddComponent<ModelSkinController>().skins = skins;

            // ...and to the display prefab, which carries its own ModelSkinController.
            if (display)
            {
                // An existing controller on the display is reused, and one is added only when it
                // is missing. Either way, it receives the very array instance the model's
                // controller holds.
                var displayController = display.GetComponent<ModelSkinController>();
                if (!displayController) displayController = display.AddComponent<ModelSkinController>();
                displayController.skins = skins;
            }
        }

        /// <summary>
        /// Flattens the name groups, in order, into the GameObjects the locator finds. A missing
        /// name is logged and skipped, so if one child of own is absent the result has 1 entry
        /// instead of 2. Duplicate names give duplicate entries, and passing no groups returns an
        /// empty array.
        /// </summary>
        private static GameObject[] Parts(ChildLocator children, params string[][] names)
        {
            var parts = new List<GameObject>();
            foreach (var group in names)
            {
                foreach (var name in group)
                {
                    Transform t = children.FindChild(name);
                    if (t) parts.Add(t.gameObject);
                    else Log.Error($"skins: his model has no {name}");
                }
            }
            return parts.ToArray();
        }
    }
}

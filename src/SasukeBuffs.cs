/*
 * Creates Sasuke's buff definitions, registers them and stores them in static fields. Init must
 * run before anything checks them, such as the Amaterasu burn condition in SasukeAssets. Six of
 * the eight buffs are hidden markers that share one purple colour. Amaterasu and gravity stay
 * visible, with icons loaded from the bundle.
 */
using R2API;
using RoR2;
using SasukeRinneganMod.Modules;
using UnityEngine;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan
{
    // Every buff Sasuke applies or reacts to.
    public static class SasukeBuffs
    {
        public static BuffDef slowedBuff;
        public static BuffDef susanooBuff;
        public static BuffDef indraBuff;
        public static BuffDef amaterasuBuff;
        public static BuffDef tomoeBuff;
        public static BuffDef manifestationBuff;
        public static BuffDef gravityBuff;
        public static BuffDef chibakuCaughtBuff;

        public static void Init(AssetBundle assetBundle)
        {
            // This one colour is used for every buff except Amaterasu, which gets a greyish tint;
            // on hidden buffs the colour is never displayed.
            Color purple = new Color(0.62f, 0.40f, 1.0f);

            slowedBuff = Content.CreateAndAddBuff("SasukeRinneganSlowed",
                null,
                purple,
                false,
                false);
            // isHidden is set after creation, so these buffs act as internal flags that code can
            // test with HasBuff without cluttering the buff bar.
            slowedBuff.isHidden = true;

            susanooBuff = Content.CreateAndAddBuff("SasukeRinneganSusanoo",
                null,
                purple,
                false,
                false);
            susanooBuff.isHidden = true;

            indraBuff = Content.CreateAndAddBuff("SasukeRinneganIndra",
                null,
                purple,
                false,
                false);
            indraBuff.isHidden = true;

            // Visible, with the secondary skill's icon as its sprite; if the sprite is missing
            // from the bundle, it loads as null.
            amaterasuBuff = Content.CreateAndAddBuff("SasukeRinneganAmaterasu",
                assetBundle.LoadAsset<Sprite>("texSasukeRinneganSecondaryIcon"),
                new Color(0.35f, 0.30f, 0.40f),
                false,
                true);

            // The fourth argument is true only for tomoe, manifestation and chibakuCaught. The
            // fifth is true only for Amaterasu and gravity.
            tomoeBuff = Content.CreateAndAddBuff("SasukeRinneganTomoe",
                null,
                purple,
                true,
                false);
            tomoeBuff.isHidden = true;

            manifestationBuff = Content.CreateAndAddBuff("SasukeRinneganManifestation",
                null,
                purple,
                true,
                false);
            manifestationBuff.isHidden = true;

            // Gravity reuses the special skill's icon and uses the same flag pair as Amaterasu.
            gravityBuff = Content.CreateAndAddBuff("SasukeRinneganGravity",
                assetBundle.LoadAsset<Sprite>("texSasukeRinneganSpecialIcon"),
                purple,
                false,
                true);

            chibakuCaughtBuff = Content.CreateAndAddBuff("SasukeRinneganChibakuCaught",
                null,
                purple,
                true,
                false);
            chibakuCaughtBuff.isHidden = true;
        }
    }
}

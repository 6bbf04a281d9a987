/*
 * Builds skin defs and their icons. CreateSkinDef turns the shown and hidden part lists into
 * object activations, copies the renderer infos and leaves the skin with no mesh replacements or
 * base skins. CreateSkinIcon paints a round 128-pixel texture in four colours and wraps it in a
 * sprite.
 */
using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace SasukeRinneganMod.Modules
{
    // Skin defs: which renderers and materials a skin wears, and which model parts it shows or hides.
    public static class Skins
    {
        public static SkinDef CreateSkinDef(string skinName, Sprite skinIcon, CharacterModel.RendererInfo[] defaultRendererInfos,
            GameObject root, GameObject[] shown, GameObject[] hidden, UnlockableDef unlockableDef)
        {
            List<SkinDef.GameObjectActivation> activations = new List<SkinDef.GameObjectActivation>();
            // Both lists must be non-null, though either may be empty; the shown parts come before
            // the hidden ones.
            foreach (GameObject part in shown) activations.Add(new SkinDef.GameObjectActivation { gameObject = part, shouldActivate = true });
            foreach (GameObject part in hidden) activations.Add(new SkinDef.GameObjectActivation { gameObject = part, shouldActivate = false });

            SkinDef skinDef = ScriptableObject.CreateInstance<SkinDef>();
            skinDef.name = skinName;
            // The skin name doubles as its language token.
            skinDef.nameToken = skinName;
            skinDef.icon = skinIcon;
            skinDef.rootObject = root;
            skinDef.unlockableDef = unlockableDef;
            // a copy, so changing one skin's materials leaves the other's alone
            skinDef.rendererInfos = (CharacterModel.RendererInfo[])defaultRendererInfos.Clone();
            skinDef.gameObjectActivations = activations.ToArray();
            skinDef.meshReplacements = new SkinDef.MeshReplacement[0];
            skinDef.baseSkins = new SkinDef[0];
            return skinDef;
        }

        // A round icon split in four quarters: top, right, bottom and left.
        public static Sprite CreateSkinIcon(Color top, Color right, Color bottom, Color left)
        {
            const int size = 128;
            Texture2D texture = new Texture2D(size, size, TextureFormat.RGBA32, false);
            Vector2 centre = new Vector2(size / 2f, size / 2f);
            for (int x = 0; x < size; x++)
            {
                for (int y = 0; y < size; y++)
                {
                    // Each pixel's centre is measured from the texture's centre; pixel (0, 64)
                    // sits at (-63.5, 0.5).
                    Vector2 offset = new Vector2(x + 0.5f, y + 0.5f) - centre;
                    Color color;
                    // Corner pixels such as (0, 0), about 89.8 from the centre, fall outside the
                    // radius of 64 and stay clear; on the diagonals the top or bottom colour wins.
                    if (offset.magnitude > size / 2f) color = Color.clear;
                    else if (Mathf.Abs(offset.y) >= Mathf.Abs(offset.x)) color = offset.y >= 0f ? top : bottom;
                    else color = offset.x >= 0f ? right : left;
                    texture.SetPixel(x, y, color);
                }
            }
            // Apply uploads the painted pixels so the sprite shows them.
            texture.Apply();
            // The sprite covers the whole texture, with its pivot in the middle.
            return Sprite.Create(texture, new Rect(0f, 0f, size, size), new Vector2(0.5f, 0.5f));
        }
    }
}

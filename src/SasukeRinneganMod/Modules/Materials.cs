using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace SasukeRinneganMod.Modules
{
    // Bundle materials moved onto the game's standard shader, plus a few setters for the lit look.
    public static class Materials
    {
        private static Shader gameShader;

        // Every converted material is kept, so a second load of the same one is not converted twice.
        private static readonly List<Material> loaded = new List<Material>();

        public static Material LoadMaterial(AssetBundle bundle, string materialName)
        {
            Material material = bundle.LoadAsset<Material>(materialName);
            if (!material)
            {
                Log.ErrorAssetBundle(materialName, bundle.name);
                return null;
            }
            if (loaded.Contains(material)) return material;
            loaded.Add(material);

            // A material left on Unity's standard shader takes the game's one, carrying its normal and
            // emission maps over to the names the game's shader reads.
            if (material.shader && material.shader.name == "Standard")
            {
                if (!gameShader) gameShader = Addressables.LoadAssetAsync<Shader>("RoR2/Base/Shaders/HGStandard.shader").WaitForCompletion();
                if (gameShader)
                {
                    Texture normal = material.GetTexture("_BumpMap");
                    Texture emission = material.GetTexture("_EmissionMap");
                    Color emissionColor = material.GetColor("_EmissionColor");

                    material.shader = gameShader;
                    material.SetTexture("_NormalTex", normal);
                    material.SetTexture("_EmTex", emission);
                    material.SetColor("_EmColor", emissionColor);
                }
            }
            return material;
        }

        // cull false draws both faces (cloth)
        public static Material SetCull(Material material, bool cull)
        {
            if (material) material.SetFloat("_Cull", cull ? 2f : 0f);
            return material;
        }

        public static void SetEmission(Material material, float emission, Color emissionColor)
        {
            if (!material) return;
            material.EnableKeyword("_EMISSION");
            material.SetColor("_EmColor", emissionColor);
            material.SetFloat("_EmPower", emission);
        }
    }
}

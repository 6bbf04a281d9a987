using UnityEngine;

namespace SasukeRinneganMod.Modules.Characters
{
    // The body's stats and looks, read once when the body prefab is built.
    public class BodyInfo
    {
        public string bodyName = "";
        public string bodyNameToken = "";
        public string subtitleNameToken = "";

        public Texture characterPortrait;
        public Color bodyColor = Color.white;
        public float sortPosition = 100f;

        public GameObject crosshair;
        public GameObject podPrefab;

        // level 1 values; each level adds the game's usual share (see SurvivorBase)
        public float maxHealth = 100f;
        public float healthRegen = 1f;
        public float armor;
        public float damage = 12f;
        public float moveSpeed = 7f;
        public int jumpCount = 1;
    }
}

using UnityEngine;

namespace SasukeRinneganMod.Modules
{
    // One renderer of the model, found by its ChildLocator name, and the material it wears.
    public class CustomRendererInfo
    {
        public string childName;
        public Material material;
        public bool ignoreOverlays;
    }
}

namespace SasukeRinneganMod.Modules.Characters
{
    // A body's item display rules; no character of the mod has its own yet.
    public abstract class ItemDisplaysBase
    {
    }
}

namespace SasukeRinneganMod.Overlays
{
    // Holds the namespace the Perfect Susanoo files import; no overlay lives here yet.
    internal static class OverlaysNamespace { }
}

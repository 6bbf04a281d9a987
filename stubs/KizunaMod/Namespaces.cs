// Stand-in for KizunaMod's survivor-content namespace: the mod imports it but uses no type from it.
namespace KizunaMod.Survivors.Sasuke.Content { public static class NsSasukeContent { } }

namespace SasukeRinneganMod.Ogi
{
    /// <summary>
    /// State that can be told to run again through Again.
    /// </summary>
    public interface IOgiState
    {
        void Again();
    }
}

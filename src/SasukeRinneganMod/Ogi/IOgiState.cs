namespace SasukeRinneganMod.Ogi
{
    // An Ogi state: a press of the key while it runs is passed on to it (see OgiController).
    public interface IOgiState
    {
        void Again();
    }
}

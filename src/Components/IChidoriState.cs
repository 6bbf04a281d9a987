namespace SasukeRinneganMod.Survivors.SasukeRinnegan.Components
{
    // Marks the Body states during which the hand Chidori may stay lit (see SasukeCast).
    public interface IChidoriState { }
}

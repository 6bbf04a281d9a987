namespace SasukeRinneganMod.Forms
{
    // A state that belongs to a form: the form is not left while one of these runs.
    public interface IFormState
    {
    }
}

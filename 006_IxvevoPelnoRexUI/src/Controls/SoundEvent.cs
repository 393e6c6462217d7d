namespace Ixvevo.PelnoRex.UI.Controls
{
    /// <summary>
    /// The events SoundManager plays a sound for; each plays the .wav file of the same name.
    /// </summary>
    public enum SoundEvent
    {
        Startup,
        Alert,
        Selection,
        NewContent,
        Maximize,
        Minimize,
        Throw,
        Carousel
    }
}

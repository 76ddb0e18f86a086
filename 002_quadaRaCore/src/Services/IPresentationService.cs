/*
 * Declares switching the screen between normal and full-screen presentation.
 */
namespace quadaRa.Core.Services
{
    public enum Presentation
    {
        Normal,
        FullScreen
    }

    public interface IPresentationService
    {
        void ChangeTo(Presentation presentation);
    }
}

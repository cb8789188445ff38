// Stand-in for UnityEngine's audio (Unity can't run here): only what the project calls. Nothing
// is heard; a source counts its plays so they can be read back.
namespace UnityEngine
{
    /// <summary>
    /// Plays a sound; here it only counts how often it was played.
    /// </summary>
    public class AudioSource : Component
    {
        internal int plays;

        public void Play()
        {
            plays++;
        }
    }
}

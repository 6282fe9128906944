using UnityEngine;

namespace Sound
{
    /// <summary>
    /// Starts the menu's track when this object is enabled and fades it out when it is
    /// disabled. Put it on an object that lives as long as its menu screen and fill in
    /// the track.
    /// </summary>
    public class MenuMusic : MonoBehaviour
    {
        [SerializeField] private MusicTrack _track = new MusicTrack();

        /// <summary>
        /// Passes this object as the owner of the request.
        /// </summary>
        private void OnEnable() { MusicPlayer.Play(_track, this); }

        /// <summary>
        /// Fades out using the track's own fade time and again passes this object as the owner.
        /// </summary>
        private void OnDisable() { MusicPlayer.FadeOut(_track.FadeOutSeconds, this); }
    }
}

/*
 * Plays each clip once on the AudioSource assigned here; that source has to be set before
 * playAudio is called.
 */
using UnityEngine;

namespace meldario
{
    public class AudioSourceController : MonoBehaviour
    {
        public AudioSource audioSource;

        public void playAudio(AudioClip clip)
        {
            audioSource.PlayOneShot(clip);
        }
    }
}

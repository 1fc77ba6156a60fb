using UnityEngine;

/// <summary>
/// Plays the hover and click sounds of the UI through the AudioSource on its object.
/// </summary>
public class ButtonSoundsPlayer : MonoBehaviour
{

    public AudioClip overSound;
    public AudioClip clickSound;
    private AudioSource audioSource;

    private void Awake() {
        audioSource = GetComponent<AudioSource>();
    }

    public void PlayOver() {
        Play(overSound);
    }

    public void PlayClick() {
        Play(clickSound);
    }

    private void Play(AudioClip clip) {
        audioSource.clip = clip;
        audioSource.Play();
    }

}

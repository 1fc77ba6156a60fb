/*
 * Mute toggle for the single AudioSource on musicObject rather than the MusicMixer. Start loads
 * the saved mute state, each Toggle flips the source's mute and saves it, and the Icon and Shadow
 * sprites follow.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class MuteButtonTogglerAudioSource : MonoBehaviour
{

    public Sprite iconMuted;
    public Sprite iconUnmuted;
    private Image icon;
    private Image shadow;

    public GameObject musicObject;
    private AudioSource audioSource;
    
    private MutePersister mutePersister;

    void Start()
    {
        audioSource = musicObject.GetComponent<AudioSource>();

        mutePersister = FindObjectOfType<MutePersister>();

        icon = transform.Find("Icon").GetComponent<Image>();
        shadow = transform.Find("Shadow").GetComponent<Image>();

        if (mutePersister != null) {
            // Without a MutePersister the source keeps its own mute setting, and toggles are not
            // saved.
            audioSource.mute = mutePersister.Get();
        }
        UpdateIcon();
    }
    
    public void Toggle() {
        audioSource.mute = !audioSource.mute;
        if (mutePersister != null) {
            mutePersister.Set(audioSource.mute);
        }
        UpdateIcon();
    }

    private void UpdateIcon() {
        // The sprite always follows the source's current mute flag.
        icon.sprite = audioSource.mute ? iconMuted : iconUnmuted;
        shadow.sprite = icon.sprite;
    }

}

/*
 * Toggles the shared MusicMixer's mute and shows the matching sprite on both the Icon and Shadow
 * child images. After each toggle the icon is read back from the mixer's state.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class MuteButtonToggler : MonoBehaviour
{

    public Sprite iconMuted;
    public Sprite iconUnmuted;
    private Image icon;
    private Image shadow;

    private MusicMixer musicMixer;

    void Start()
    {
        musicMixer = FindObjectOfType<MusicMixer>();
        icon = transform.Find("Icon").GetComponent<Image>();
        shadow = transform.Find("Shadow").GetComponent<Image>();
        UpdateIcon();
    }
    
    public void Toggle() {
        if (musicMixer.IsMuted()) {
            musicMixer.Unmute();
        } else {
            musicMixer.Mute();
        }
        UpdateIcon();
    }

    private void UpdateIcon() {
        icon.sprite = musicMixer.IsMuted() ? iconMuted : iconUnmuted;
        // The shadow copies the icon's sprite, so the two always match.
        shadow.sprite = icon.sprite;
    }

}

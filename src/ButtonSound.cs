/*
 * Plays a UI sound through the scene's ButtonSoundsPlayer when the pointer enters or presses this
 * element. Each sound has its own flag, and the player is looked up once in Awake.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ButtonSound : MonoBehaviour, IPointerEnterHandler, IPointerDownHandler
{
    private ButtonSoundsPlayer player;

    public bool soundOnOver = true;
    public bool soundOnClick = true;

    private void Awake() {
        player = FindObjectOfType<ButtonSoundsPlayer>();
    }

    public void OnPointerEnter(PointerEventData ped)
    {
        if (soundOnOver) {
            player.PlayOver();
        }
    }

    public void OnPointerDown(PointerEventData ped)
    {
        if (soundOnClick) {
            player.PlayClick();
        }
    }
}

using UnityEngine;

/// <summary>
/// Keeps the mute state across scene loads, so the menu's and the level's mute buttons agree.
/// </summary>
public class MutePersister : MonoBehaviour
{

    private bool muted;

    private void Awake() {
        // A copy that comes with a reloaded main menu removes itself, so callers always find the kept one.
        if (FindObjectsOfType<MutePersister>().Length > 1) {
            Destroy(gameObject);
        } else {
            DontDestroyOnLoad(gameObject);
        }
    }

    public void Set(bool value) {
        muted = value;
    }

    public bool Get() {
        return muted;
    }

}

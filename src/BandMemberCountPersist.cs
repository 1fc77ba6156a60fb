using UnityEngine;

/// <summary>
/// Keeps the band size chosen in the main menu across scene loads, for GameManager to read in the level.
/// </summary>
public class BandMemberCountPersist : MonoBehaviour
{

    // Without a choice the level uses six members, as GameManager does without a persister.
    private int bandMemberCount = 6;

    private void Awake() {
        // A copy that comes with a reloaded main menu removes itself, so callers always find the kept one.
        if (FindObjectsOfType<BandMemberCountPersist>().Length > 1) {
            Destroy(gameObject);
        } else {
            DontDestroyOnLoad(gameObject);
        }
    }

    public void Set(int count) {
        bandMemberCount = count;
    }

    public int Get() {
        return bandMemberCount;
    }

}

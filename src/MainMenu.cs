/*
 * Switches between the main, level-selection and band-selection panels, found by child name, and
 * loads the chosen level after storing the band size. The tutorial timeline restarts whenever
 * level selection is opened while it is not running, and it is held at time zero every frame while
 * not running.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;

public class MainMenu : MonoBehaviour
{

    public GameObject tutorialTimeline;

    private GameObject main;
    private GameObject levelSelection;
    private GameObject bandSelection;

    private PlayableDirector tutorialPlayable;
    private bool tutorialPlayableRunning;

    private string levelToLoad;

    private void Awake() {
        main = transform.Find("Main").gameObject;
        levelSelection = transform.Find("LevelSelection").gameObject;
        bandSelection = transform.Find("BandSelection").gameObject;
        tutorialPlayable = tutorialTimeline.GetComponent<PlayableDirector>();
    }

    void Start()
    {
        ShowMain();
    }

    public void ShowMain()
    {
        main.SetActive(true);
        levelSelection.SetActive(false);
        bandSelection.SetActive(false);
        tutorialPlayableRunning = false;
    }

    public void ShowLevelSelection()
    {
        main.SetActive(false);
        levelSelection.SetActive(true);
        bandSelection.SetActive(false);

        if (!tutorialPlayableRunning) {
            tutorialPlayableRunning = true;
            // Each time the tutorial starts, it plays from the beginning.
            tutorialPlayable.time = 0f;
            tutorialPlayable.Play();
        }
    }

    public void ShowBandSelection()
    {
        main.SetActive(false);
        levelSelection.SetActive(false);
        bandSelection.SetActive(true);
    }

    /// <summary>
    /// Must be called before LoadLevel, which loads the scene named here.
    /// </summary>
    public void SetLevelToLoad(string name) {
        levelToLoad = name;
        ShowBandSelection();
    }

    public void LoadLevel(int bandCount)
    {
        // Stores the band size for the loaded level's GameManager to read. Throws if there is no
        // BandMemberCountPersist.
        FindObjectOfType<BandMemberCountPersist>().Set(bandCount);
        SceneManager.LoadScene(levelToLoad);
    }

    private void Update() {
        if (!tutorialPlayableRunning) {
            tutorialPlayable.time = 0.0;
        }
    }

    public void Quit()
    {
        Debug.Log("Application.Quit();");
        Application.Quit();
    }

}

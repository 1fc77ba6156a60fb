/*
 * Runs one level. It keeps only the band members for the chosen band size, tracks how many of each
 * type are alive, and ends the game when none are left or when the camera route finishes. Start
 * reads the band size from BandMemberCountPersist, using 6 if none exists, and destroys members
 * whose name lacks "BM" plus that number. It then subscribes to the rest and sets each type's
 * track volume from its live and starting counts. Each death lowers the score, that type's count
 * and its volume.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;

public class GameManager : MonoBehaviour
{


    public static GameManager instance;

    private int conteggioBandMembers;
    /// <summary>
    /// Indexed by the int value of BandMemberType.
    /// </summary>
    private int[] startingMembersTypeCounts = new int[6];
    private int[] membersTypeCounts = new int[6];
    private bool gameOver;
    
    
    public GameObject scoreUI;
    public GameObject pauseUI;
    public GameObject gameOverUI;
    public GameObject winnerUI;
    public TextMeshProUGUI winnerText;
    private MusicMixer musicMixer;

    private ScoreManager scoreManager;

    private void Awake() {
        if (instance != null) {
            Destroy(gameObject);
        }
        instance = this;
    }

    // Start is called before the first frame update
    void Start()
    {
        musicMixer = FindObjectOfType<MusicMixer>();
        scoreManager = scoreUI.GetComponent<ScoreManager>(); 

        BandMemberManager[] allBandMembers = FindObjectsOfType<BandMemberManager>();
        Debug.Log("FOUND " + allBandMembers.Length);
        int n = 6;
        BandMemberCountPersist persister = FindObjectOfType<BandMemberCountPersist>();
        if (persister) {
            n = persister.Get();
        }
        // Filled in scene order as matching members are found.
        BandMemberManager[] activeBandMembers = new BandMemberManager[n];
        int i = 0;
        Debug.Log("N=" + n);
        foreach (BandMemberManager bm in allBandMembers) {
            if (bm.gameObject.name.Contains("BM" + n)) {
                Debug.Log(" --> ENABLING " + bm.gameObject.name);
                // Kept members get their collider enabled, so they can be clicked and hit.
                bm.gameObject.GetComponent<BoxCollider>().enabled = true;
                activeBandMembers[i++] = bm;
            } else {
                Debug.Log("DESTROYING " + bm.gameObject.name);
                Destroy(bm.gameObject);
            }
        }
        conteggioBandMembers = activeBandMembers.Length;
        scoreManager.SetPunteggioCorrente(conteggioBandMembers);

        foreach (BandMemberManager bandMember in activeBandMembers) {
            bandMember.onBandMemberDie += bandMemberDied;
            startingMembersTypeCounts[(int)bandMember.bandMemberType]++;
            membersTypeCounts[(int)bandMember.bandMemberType]++;
            // Both counts rise together here, so each type present ends up at volume 1.
            musicMixer.SetTrackVolume((int)bandMember.bandMemberType, membersTypeCounts[(int)bandMember.bandMemberType], startingMembersTypeCounts[(int)bandMember.bandMemberType]);
        }

    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.P))
        {
            Pause();
        }
    }

    public void Pause()
    {
        // Time.timeScale is global and survives scene loads, which is why Retry and Quit set it
        // back to 1.
        Time.timeScale = 0f;
        musicMixer.Duck();
        pauseUI.SetActive(true);
    }

    public void Resume()
    {
        Time.timeScale = 1f;
        musicMixer.Unduck();
        pauseUI.SetActive(false);
    }

    void bandMemberDied(BandMemberManager bandMember) {
        Debug.Log("!! DIED " + bandMember.gameObject.name);
        // Unsubscribes so the handler holds no link to the destroyed member.
        bandMember.onBandMemberDie -= bandMemberDied;

        membersTypeCounts[(int)bandMember.bandMemberType]--;
        // For example, with 3 starting kicks, one death sets that track to 2/3 volume.
        musicMixer.SetTrackVolume((int)bandMember.bandMemberType, membersTypeCounts[(int)bandMember.bandMemberType], startingMembersTypeCounts[(int)bandMember.bandMemberType]);

        scoreManager.DiminuisciPunteggioCorrente();
        conteggioBandMembers--;
        if (conteggioBandMembers == 0) {
            GameOver(false);
        }
    }

    public void Retry()
    {
        Time.timeScale = 1f;
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }

    public void Quit()
    {
        Time.timeScale = 1f;
        SceneManager.LoadScene("MainMenu");
    }

    public void GameOver(bool won)
    {
        // Only the first call counts, whether it comes from the route ending or from the last
        // death.
        if (!gameOver) {
            gameOver = true;
            scoreManager.RegistraPunteggioCorrente();
            musicMixer.Duck();
            gameOverUI.SetActive(!won);
            winnerUI.SetActive(won);
            if (won) {
                int punteggioFinale = scoreManager.GetPunteggioCorrente();
                string punteggioString = "YOU MADE IT TILL THE END, WITH ";
                punteggioString += punteggioFinale;
                // Adds the plural "S" unless exactly one musician remains.
                punteggioString += " MUSICIAN" + (punteggioFinale == 1 ? string.Empty : "S") + "!";
                winnerText.SetText(punteggioString);
            }
            BandMemberManager[] remainingBandMembers = FindObjectsOfType<BandMemberManager>();
            foreach (BandMemberManager bandMember in remainingBandMembers) {
                // Survivors are halted in place on both outcomes.
                bandMember.stop();
            }
        }
    }
}

using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;

/// <summary>
/// Holds and shows the current score, the number of musicians left, and records it under the level's name.
/// </summary>
public class ScoreManager : MonoBehaviour
{

    private int punteggioCorrente;
    private TextMeshProUGUI punteggioText;

    private void Awake() {
        punteggioText = GetComponentInChildren<TextMeshProUGUI>();
    }

    public void SetPunteggioCorrente(int punteggio) {
        punteggioCorrente = punteggio;
        punteggioText.SetText(punteggioCorrente.ToString());
    }

    public void DiminuisciPunteggioCorrente() {
        SetPunteggioCorrente(punteggioCorrente - 1);
    }

    public void RegistraPunteggioCorrente() {
        PlayerPrefs.SetInt(SceneManager.GetActiveScene().name, punteggioCorrente);
    }

    public int GetPunteggioCorrente() {
        return punteggioCorrente;
    }

}

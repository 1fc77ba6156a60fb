using UnityEngine;
using UnityEngine.SceneManagement;

// The start: the host loads the main menu, clicks through to the level with the band size given (4 or 6), and runs
// frames at 60 a second until the win or the game-over screen shows.
int bandCount = args.Length > 0 ? int.Parse(args[0]) : 4;
Scenes.Register();
SceneManager.LoadScene("MainMenu");
Engine.RunFrame(1f / 60f);
MainMenu menu = Object.FindObjectOfType<MainMenu>();
menu.ShowLevelSelection();
Engine.RunFrame(1f / 60f);
menu.SetLevelToLoad(Scenes.Level);
menu.LoadLevel(bandCount);

GameManager game = GameManager.instance;
for (int frame = 0; frame < 60 * 120 && !game.winnerUI.activeSelf && !game.gameOverUI.activeSelf; frame++) {
    Engine.RunFrame(1f / 60f);
}
if (game.winnerUI.activeSelf) {
    Debug.Log("WIN SCREEN: " + game.winnerText.text);
} else {
    Debug.Log((game.gameOverUI.activeSelf ? "GAME OVER SCREEN" : "NO END SCREEN") + ", SCORE " + game.scoreUI.GetComponent<ScoreManager>().GetPunteggioCorrente());
}

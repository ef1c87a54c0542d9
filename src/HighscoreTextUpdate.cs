/*
 * Shows the final distance score when the label is enabled, and stores it as the new high score if
 * it beats the saved one.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class HighscoreTextUpdate : MonoBehaviour {

    GameManager gm;

    /// <summary>
    /// This runs each time the label is enabled, so the comparison uses the score at that moment.
    /// The GameManager lookup is cached after the first time.
    /// </summary>
    public void OnEnable() {
        if (gm == null)
            gm = FindObjectOfType<GameManager>();

        int highscore = PlayerPrefs.GetInt("HighScore");
        Text highScoreLabel = GetComponent<Text>();

        // A score equal to the saved high score counts as an ordinary score.
        if (gm.GetScore() > highscore) {
            PlayerPrefs.SetInt("HighScore", gm.GetScore());
            highScoreLabel.text = "New high score!\n" + gm.GetScore() + " meters";
        } else {
            highScoreLabel.text = "Score:\n" + gm.GetScore() + " meters";
        }
    }
}

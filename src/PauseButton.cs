/*
 * Forwards a UI pause request to the assigned GameManager and logs it first.
 */
using UnityEngine;

public class PauseButton : MonoBehaviour
{

    public GameManager gm;

    public void pauseGame()
    {
        Debug.Log("pausing game");
        gm.PauseGame();
    }

}

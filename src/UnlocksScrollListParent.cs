using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds the pawn buttons of the unlocks menu.
/// </summary>
public class UnlocksScrollListParent : MonoBehaviour {
    public Color pickedColor = Color.yellow;

    /// <summary>
    /// Checks each button's lock again and marks the picked pawn.
    /// </summary>
    public void Refresh() {
        string pawnPicked = PlayerPrefs.GetString("PawnPicked");
        foreach (OnUnlockButtonClick button in GetComponentsInChildren<OnUnlockButtonClick>()) {
            button.OnEnable();
            button.GetComponent<Image>().color = (button.unlockName == pawnPicked) ? pickedColor : Color.white;
        }
    }
}

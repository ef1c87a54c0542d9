using UnityEngine;

public class DialogBoxSystem : MonoBehaviour {
    public GameObject dialogboxGfx;

    /**
     * Automatically create a new dialogbox and position it in relation to a Transform
     **/

    public void CreateNewDialogBox(Transform parent, Vector3 offset, float _timeToDisplay, float _timeToStartDisplaying, string[] textes) {
        // Instantiated under the parent so the bubble follows it. Text starts after
        // _timeToStartDisplaying, and each line stays for _timeToDisplay seconds.
        GameObject newDialog = Instantiate(dialogboxGfx, parent);
        DialogBox newDialogBox = newDialog.GetComponent<DialogBox>();
        newDialogBox.Initialize(dialogboxGfx, parent, offset, _timeToDisplay, textes);
        newDialogBox.ShowDialog(_timeToStartDisplaying);
    }
}

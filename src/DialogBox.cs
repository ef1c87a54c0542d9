/*
 * A dialog bubble placed at an offset from a parent transform. Its children stay hidden until a
 * start delay passes, then it shows each string in turn for a fixed time and destroys itself.
 * Initialize must run before ShowDialog, because the coroutine uses the texts and Text component
 * that Initialize stores.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DialogBox : MonoBehaviour {
    Transform parent;
    string[] text;
    float TimeToDisplay;
    Vector3 offset;
    Text dialogText;

    // Use this for initialization
    private void Start() {
        // The bubble's graphics stay hidden until the start delay in startDialogSequence has
        // passed.
        for (int i = 0; i < transform.childCount; i++)
            transform.GetChild(i).gameObject.SetActive(false);
    }

    public void Initialize(GameObject _dialogPrefab, Transform _parent, Vector3 _offset, float _timeToDisplay, string[] textes) {
        text = textes;
        parent = _parent;
        offset = _offset;
        TimeToDisplay = _timeToDisplay;

        // The position is set once here and follows the parent only through the transform
        // hierarchy.
        transform.position = _parent.position + offset;
        dialogText = GetComponentInChildren<Text>();
    }

    public void ShowDialog(float _timeToStartDisplaying) {
        StartCoroutine(startDialogSequence(_timeToStartDisplaying));
    }

    IEnumerator startDialogSequence(float _timeToStartDisplaying) {
        yield return new WaitForSeconds(_timeToStartDisplaying);

        for (int i = 0; i < transform.childCount; i++)
            transform.GetChild(i).gameObject.SetActive(true);

        // Each string replaces the previous one. With an empty array the bubble is destroyed right
        // after it is shown.
        foreach (string dialogTextShow in text) {
            dialogText.text = dialogTextShow;
            yield return new WaitForSeconds(TimeToDisplay);
        }

        Destroy(gameObject);
    }
}

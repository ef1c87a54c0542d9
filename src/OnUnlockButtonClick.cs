/*
 * Locks or unlocks one entry of the unlocks list. On Awake and on each OnEnable it checks
 * achievementNeeded through googlePlayManager, then sets isPickable and the Image's raycastTarget
 * to match. Clicking a pickable entry saves unlockName under the PlayerPrefs key PawnPicked and
 * refreshes the parent UnlocksScrollListParent.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class OnUnlockButtonClick : MonoBehaviour, IPointerClickHandler
{
    public string unlockName = "Default";
    public string achievementNeeded = "";

    [HideInInspector]
    public bool isPickable = false;

    /// <summary>
    /// manage lock
    /// </summary>
    void Awake()
    {
        RefreshPanel();
    }

    private void RefreshPanel()
    {
        bool isUnlocked = false;
		if (googlePlayManager.Instance != null) 
		{
			isUnlocked = googlePlayManager.Instance.IsAchievementUnlocked (achievementNeeded);
		}

        // An empty achievementNeeded always unlocks the entry; otherwise a missing
        // googlePlayManager instance leaves it locked.
        if (isUnlocked || achievementNeeded == "")
        {
            Image LockA = this.gameObject.GetComponent<Image>();
            // With raycastTarget off, UI raycasts pass over this Image.
            LockA.raycastTarget = true;
            isPickable = true;
        }
        else
        {
            Image LockA = this.gameObject.GetComponent<Image>();
            LockA.raycastTarget = false;
            isPickable = false;
        }
    }

    public void OnEnable()
    {
        RefreshPanel();
    }

    /// <summary>
    /// manage on click event
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        if (isPickable)
        {
            PlayerPrefs.SetString("PawnPicked", unlockName);

            transform.GetComponentInParent<UnlocksScrollListParent>().Refresh();
        }
    }
}

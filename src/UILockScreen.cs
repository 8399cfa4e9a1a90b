/*
 * Locks and unlocks UI input by toggling every GraphicRaycaster. The message box controller locks
 * input while boxes fade and reopens it through the delayed coroutine.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class UILockScreen : MonoBehaviour {

    public static UILockScreen instance = null;

    private GraphicRaycaster graphicRaycaster;

    private void Awake() {
        instance = this;

        graphicRaycaster = FindObjectOfType<GraphicRaycaster>();
    }

    public void EnableInput(bool state) {
        graphicRaycaster.enabled = state;
        // Every canvas that takes input is locked.
        foreach (GraphicRaycaster raycaster in FindObjectsOfType<GraphicRaycaster>())
            raycaster.enabled = state;
    }

    /// <summary>
    /// Reads only the raycaster found in Awake, which EnableInput always sets along with the rest.
    /// </summary>
    public bool IsLocked() {
        return !graphicRaycaster.enabled;
    }

    public void EnableInputAfterPause(float pauseTime, bool state = true) {
        StartCoroutine(ChangeInputAfterPause(pauseTime, state));
    }

    private IEnumerator ChangeInputAfterPause(float pauseTime, bool state) {
        yield return new WaitForSeconds(pauseTime);
        EnableInput(state);
    }
}

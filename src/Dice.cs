/*
 * Lays out one die of a dice game and turns its visual model so the wanted score faces up.
 * Show(false) places the die near relaxPos, records a resting height and a raised height, rotates
 * the model through RotateToScore, then gives the whole die a random heading. Select flips the
 * selection, notifies the LevelController singleton, and uses iTween to move the die between the
 * two heights. A flag blocks further Select calls until the tween's completion callback clears it.
 */
using System;
using UnityEngine;

public class Dice : MonoBehaviour
{
    public Rigidbody body;
    public Collider box;
    public Transform model;
    [NonSerialized]
    public int physicsScore;
    [NonSerialized]
    public bool used = true;
    [NonSerialized]
    public Vector3 relaxPos = Vector3.zero;

    private int score;
    private bool selected;
    /// <summary>
    /// Starts true, so a first Show(true) does nothing and the first Show(false) runs the full
    /// layout.
    /// </summary>
    private bool show = true;
    private float spawnYPos;
    private float selectedYPos;
    /// <summary>
    /// Set while a selection tween runs and cleared by its completion callback.
    /// </summary>
    private bool playSelectAnimation;

    private AudioSource audioSrc;

    public void Init(bool isOwner)
    {
        // Replaces any collider assigned in the inspector. This is null when no BoxCollider
        // exists, hence the check.
        box = GetComponent<BoxCollider>();
        if (null != box && !isOwner)
            box.enabled = false;
    }

    public bool IsSelected()
    {
        return selected;
    }

    public int GetScore()
    {
        return score;
    }

    public void SetSelected(bool state)
    {
        selected = state;
    }

    public void Show(bool state)
    {
        // Repeating the current state does nothing, so the jitter and random heading are only
        // applied when the state changes.
        if (show == state)
            return;
        show = state;
        if (!show)
        {
            // Clearing selection here keeps the flag consistent with the die being placed at the
            // resting height.
            selected = false;
            transform.rotation = Quaternion.identity;

            Vector3 pos = relaxPos;
            pos.x += UnityEngine.Random.Range(-0.01f, 0.01f);
            transform.position = pos;

            spawnYPos = pos.y;
            // The raised height used by Select. For example, a rest y of 1.0 gives 1.11.
            selectedYPos = spawnYPos + 0.11f;

            // Forcing 6 makes RotateToScore use the table for 6. For example, a score of 3 gives
            // the model Euler(0, 0, 90).
            physicsScore = 6;
            RotateToScore(score);

            // The int overload excludes its maximum, so this yields 0 to 3 and all four cases are
            // reachable. The ranges cluster around 0, 90, -90 and 180 degrees, so the die gets a
            // near-axis-aligned random heading without changing the face that is up.
            int rndMode = UnityEngine.Random.Range(0, 4);
            switch (rndMode)
            {
                case 0:
                    // The pivot is the die's own position, so only the rotation changes.
                    transform.RotateAround(pos, Vector3.up, UnityEngine.Random.Range(-10, 10));
                    break;
                case 1:
                    transform.RotateAround(pos, Vector3.up, UnityEngine.Random.Range(80, 110));
                    break;
                case 2:
                    transform.RotateAround(pos, Vector3.up, UnityEngine.Random.Range(-110, -80));
                    break;
                default:
                    transform.RotateAround(pos, Vector3.up, UnityEngine.Random.Range(170, 190));
                    break;
            }
        }
        else
        {
            transform.rotation = Quaternion.identity;
        }
    }

    public void Hide()
    {
        // The show flag is left unchanged, so Show still treats the die as being in its last
        // state.
        transform.position = new Vector3(-10, 0, -10);
    }

    public void Select()
    {
        if (playSelectAnimation)
            return;
        playSelectAnimation = true;

        // Flipped before the LevelController calls, so anything they read from this die already
        // reflects the new state.
        selected = !selected;
        LevelController.instance.PlaySound_DiceSelect();
        LevelController.instance.UpdateThrowButton();
        LevelController.instance.RecalculatePlayerScores();
        Vector3 pos = transform.position;
        // Only y changes. If Show(false) has never run, both heights are 0 and the die does not
        // move.
        pos.y = selected ? selectedYPos : spawnYPos;
        // iTween calls the completion method by name, so renaming OnSelectAinamtionEnd also
        // requires changing this string.
        iTween.MoveTo(gameObject, iTween.Hash("x", pos.x, "y", pos.y, "z", pos.z, "time", 0.5f, "easeType", "easeInOutQuad",
                                                "oncompletetarget", gameObject,
                                                "oncomplete", "OnSelectAinamtionEnd"));
    }

    private void OnSelectAinamtionEnd()
    {
        playSelectAnimation = false;
    }

    public void Stop()
    {
    }

    /// <summary>
    /// Clears the root rotation as well, so Show's random heading has to be applied after this
    /// call, as it is. When to equals physicsScore, or either value is outside 1 to 6, no branch
    /// matches and the model keeps identity rotation.
    /// </summary>
    public void RotateToScore(int to)
    {
        //начальный поворот модели куба
        transform.localRotation = Quaternion.identity;
        score = to;
        model.localRotation = Quaternion.identity;
        // Each branch gives the model rotations for the five other faces. For example, with
        // physicsScore 1 and to 6, the model gets Euler(0, -180, -180).
        if (physicsScore == 1)
        {
            if (to == 2)
                model.localRotation = Quaternion.Euler(90, 0, 0);
            else if (to == 3)
                model.localRotation = Quaternion.Euler(0, 0, -90);
            else if (to == 4)
                model.localRotation = Quaternion.Euler(0, 0, 90);
            else if (to == 5)
                model.localRotation = Quaternion.Euler(-90, 0, 0);
            else if (to == 6)
                model.localRotation = Quaternion.Euler(0, -180, -180);
        }
        else if (physicsScore == 2)
        {
            if (to == 1)
                model.localRotation = Quaternion.Euler(-90, 0, 0);
            else if (to == 3)
                model.localRotation = Quaternion.Euler(0, -90, 0);
            else if (to == 4)
                model.localRotation = Quaternion.Euler(0, 90, 0);
            else if (to == 5)
                model.localRotation = Quaternion.Euler(0, -180, 0);
            else if (to == 6)
                model.localRotation = Quaternion.Euler(90, 0, 0);
        }
        else if (physicsScore == 3)
        {
            if (to == 1)
                model.localRotation = Quaternion.Euler(0, 0, 90);
            else if (to == 2)
                model.localRotation = Quaternion.Euler(0, 90, 0);
            else if (to == 4)
                model.localRotation = Quaternion.Euler(0, 180, 0);
            else if (to == 5)
                model.localRotation = Quaternion.Euler(0, -90, 0);
            else if (to == 6)
                model.localRotation = Quaternion.Euler(0, 0, -90);
        }
        else if (physicsScore == 4)
        {
            if (to == 1)
                model.localRotation = Quaternion.Euler(0, 0, -90);
            else if (to == 2)
                model.localRotation = Quaternion.Euler(0, -90, 0);
            else if (to == 3)
                model.localRotation = Quaternion.Euler(0, 180, 0);
            else if (to == 5)
                model.localRotation = Quaternion.Euler(0, 90, 0);
            else if (to == 6)
                model.localRotation = Quaternion.Euler(0, 0, 90);
        }
        else if (physicsScore == 5)
        {
            if (to == 1)
                model.localRotation = Quaternion.Euler(90, 0, 0);
            else if (to == 2)
                model.localRotation = Quaternion.Euler(0, 180, 0);
            else if (to == 3)
                model.localRotation = Quaternion.Euler(0, 90, 0);
            else if (to == 4)
                model.localRotation = Quaternion.Euler(0, -90, 0);
            else if (to == 6)
                model.localRotation = Quaternion.Euler(-90, 0, 0);
        }
        else if (physicsScore == 6)
        {
            if (to == 1)
                model.localRotation = Quaternion.Euler(0, -180, -180);
            else if (to == 2)
                model.localRotation = Quaternion.Euler(-90, 0, 0);
            else if (to == 3)
                model.localRotation = Quaternion.Euler(0, 0, 90);
            else if (to == 4)
                model.localRotation = Quaternion.Euler(0, 0, -90);
            else if (to == 5)
                model.localRotation = Quaternion.Euler(90, 0, 0);
        }
    }
}

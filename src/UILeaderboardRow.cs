/*
 * Unity component holding inspector references to a row's name and score labels and its
 * transition.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class UILeaderboardRow : MonoBehaviour
{
    public Text nameText;
    public Text scoreText;
    public UITransition transition;
}

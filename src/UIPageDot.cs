/*
 * Holds Inspector-assignable references to a UITransition and a UI Image, with no behavior of its
 * own.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPageDot : MonoBehaviour
{
    public UITransition transition;
    public Image image;
}

/*
 * Pairs a UI Text with an integer id as a copied value.
 */
using UnityEngine;
using UnityEngine.UI;

public struct ButtonRect
{
    public Text m_Text;
    public int m_Id;
}

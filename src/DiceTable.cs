using UnityEngine;

/// <summary>
/// Marks the table of an arena, the surface the dice are thrown onto. LevelController holds a
/// reference to it; the table's collision comes from the object tagged "Table".
/// </summary>
public class DiceTable : MonoBehaviour
{
}

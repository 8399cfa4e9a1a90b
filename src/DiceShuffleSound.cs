using UnityEngine;

/// <summary>
/// 양측 주사위 흔들기 애니매이션 연출 사운드 관리
/// </summary>
public struct DiceSoundPlayElement
{
    public int Index;
    public float Delay;
}

/// <summary>
/// Own is zero, so an unassigned ShuffleSoundType field reads as Own.
/// </summary>
internal enum ShuffleSoundType
{
    Own = 0,
    Rethrow,
    Opponent
}

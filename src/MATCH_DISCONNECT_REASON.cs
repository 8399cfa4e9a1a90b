public enum MATCH_DISCONNECT_REASON
{
    NONE = 0,
    /// <summary>
    /// Later members number upward from 1 in order; inserting one shifts them.
    /// </summary>
    LOSS_CONNECTION,                       // 서버에서 로컬의 연결이 끊어짐으로 감지함
    OPPONENT_DISCONNECTED_OWNER_WIN,       // 상대의 연결이 끊김(자신 승리, 자신은 연결됨)
    OPPONENT_DISCONNECTED,                 // 상대의 연결이 끊김 (Unity에서 강제종료, 계정 재로그인)
    OWNER_DISCONNECTED_LOSE,               // 자신의 연결이 끊김(패배)
    OWNER_DISCONNECTED_TIMEOUT             // 자신의 연결이 타임아웃에 걸림 (패배)
};

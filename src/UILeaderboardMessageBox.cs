/*
 * Fills a scroll view with one row per leaderboard entry and empties it whenever the box is shown
 * or closed. Rows are stacked 50 units apart from the top, and the content is resized to their
 * total height.
 */
using System.Collections.Generic;
using UnityEngine;
using GameSparks.Api.Responses;

public class UILeaderboardMessageBox : UIMessageBox {
    public RectTransform content;
    public GameObject rowPrefab;

    private int type;

    protected override void Show() {
        base.Show();
        UnloadScrollView();
    }

    public void SetType(int type, int subType) {
	}

    public override void Close() {
        UnloadScrollView();
        User.instance.ClearLeaderboard();
        base.Close();
    }

    /// <summary>
    /// Inactive rows are included too; Destroy takes effect at the end of the frame, so the rows
    /// still exist until then.
    /// </summary>
    public void UnloadScrollView() {
        UILeaderboardRow[] rows = content.GetComponentsInChildren<UILeaderboardRow>(true);
        for (int i = 0; i < rows.Length; i++) {
            Destroy(rows[i].gameObject);
        }
    }

    public void UpdateUI(List<LeaderboardDataResponse._LeaderboardData> leaderboard) {
        GameObject rowGO = null;
        UILeaderboardRow row = null;
        float contentH = 0f;
        int number = 1;
        for (int i = 0; i < leaderboard.Count; i++) {
            // Rows sit at y 0, -50, -100 and so on; with three entries contentH ends at -150 and
            // the content height becomes 150.
            rowGO = Instantiate(rowPrefab, new Vector3(0f, contentH, 0f), Quaternion.identity) as GameObject;
            rowGO.transform.SetParent(content.transform, false);
            row = rowGO.GetComponent<UILeaderboardRow>();
            row.nameText.text = string.Format("{0}. {1}", leaderboard[i].Rank, leaderboard[i].UserName);
			row.scoreText.text = leaderboard[i].JSONData["SCORE"].ToString();
			contentH -= 50f;
		}
        content.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Mathf.Abs(contentH));
    }
}

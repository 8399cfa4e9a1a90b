/*
 * Shows the global leaderboard as a scrolling list. Activation shows the activity indicator. If
 * the cached leaderboard is empty or flagged for update, it asks User to load it; otherwise it
 * builds the list at once from the cache. OnUpdateLeaderboard hides the indicator, replaces any
 * old rows and writes each entry's rank, name and score.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UILeaderboardsTab : UIBaseTab
{
    public RectTransform content;
    public GameObject rowPrefab;
    public Text scoreText;

    private UILeaderboardRow[] rows;
   
    public override void OnBecomeActive()
    {
        base.OnBecomeActive();
        ShowActivityIndicator(true);

        scoreText.text = string.Format("{0}\n{1}", LocalizationController.GetText("Leaderboards.Main.Text1"), LocalizationController.GetText("Leaderboards.Main.Text2"));

        // A cached leaderboard with entries is reused unless User marks it as needing an update.
        if (User.instance.GetLeaderboard().Count == 0 || User.instance.NeedUpdateLeaderboard)
        {            
            User.instance.LoadGloabalLeaderboard();
        }
        else
        {
            OnUpdateLeaderboard(User.instance.GetLeaderboard());
        }
    }

    public override void OnBecomeInactive()
    {
        base.OnBecomeInactive();
        UnloadScrollView();
    }

    public void UnloadScrollView()
    {
        if (rows != null)
        {
            for (int i = 0; i < rows.Length; i++)
                Destroy(rows[i].gameObject);
            rows = null;
        }
    }

    public void OnUpdateLeaderboard(List<GameSparks.Api.Responses.LeaderboardDataResponse._LeaderboardData> leaderboard)
    {
        ShowActivityIndicator(false);
        // Old rows are destroyed first, so repeated updates never stack lists.
        UnloadScrollView();

        GameObject item = null;
        UILeaderboardRow row = null;
        float posY = 0;
        int id = 1;

        rows = new UILeaderboardRow[leaderboard.Count];
        for (int i = 0; i < leaderboard.Count; i++)
        {
            item = (GameObject)Instantiate(rowPrefab, new Vector3(0, posY), Quaternion.identity);
            item.SetActive(true);
            item.transform.SetParent(content.transform, false);

            row = item.GetComponent<UILeaderboardRow>();
            row.transition.Init();
            row.transition.FadeIn(fadeInTime);
            rows[i] = row;

            // The name reads as rank, a dot, then the user name. The score comes from the SCORE
            // key of the entry's JSON data rather than a typed field.
            row.nameText.text = string.Format("{0}. {1}", leaderboard[i].Rank, leaderboard[i].UserName);
            row.scoreText.text = leaderboard[i].JSONData["SCORE"].ToString();
            // Rows are 50 units apart; 12 entries give posY -600 and a content height of 600.
            posY -= 50;
        }

        content.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Mathf.Abs(posY));
    }

    public override void FadeOut(float fadeTime, int subPanel)
    {
        base.FadeOut(fadeTime, subPanel);

        if (rows != null)
        {
            for (int i = 0; i < rows.Length; i++)
            {
                rows[i].transition.FadeOut(fadeTime);
            }
        }
    }
}

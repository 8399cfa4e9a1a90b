/*
 * Lets the player pick which chatter words are available in game. On activation it spawns one row
 * per word id from 1 to Utils.CHATTER_WORDS_COUNT. SelectWord toggles a word in the user's chatter
 * list, capped at Utils.CHAT_INGAME_COUNT, and redraws every row. After SelectWord has run,
 * deactivation sends user data before the rows are destroyed.
 */
using UnityEngine;

public class UIChatterWorkshop : UIBaseTab
{
    public RectTransform content;
    public GameObject rowPrefab;

    private UIChatterWordRow[] rows;
    /// <summary>
    /// Set by SelectWord. When true, OnBecomeInactive sends the user data.
    /// </summary>
    private bool somethingChanged = false;

    public override void OnBecomeActive()
    {
        base.OnBecomeActive();
        FillScrollView();
    }

    public override void OnBecomeInactive()
    {
        base.OnBecomeInactive();

        if (somethingChanged)
            User.instance.SendUserData();

        UnloadScrollView();
    }

    public void UnloadScrollView() // public for unit testing purpose
    {           
        if (rows != null)
        {
            for (int i = 0; i < rows.Length; i++)
                Destroy(rows[i].gameObject);
            rows = null;
        }       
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

    private void FillScrollView()
    {      
        GameObject item = null;
        UIChatterWordRow row = null;
        float posY = 0;
        int id = 1;

        UnloadScrollView();

        // Rows are stacked 50 units apart going down from 0. With 20 words, posY ends at -1000 and
        // the content is sized to 1000, so the scroll covers them all.
        rows = new UIChatterWordRow[Utils.CHATTER_WORDS_COUNT];

        for (int i = 0; i < Utils.CHATTER_WORDS_COUNT; i++)
        {
            item = (GameObject)Instantiate(rowPrefab, new Vector3(0, posY), Quaternion.identity);
            item.SetActive(true);
            item.transform.SetParent(content.transform, false);

            row = item.GetComponent<UIChatterWordRow>();
            // Each row fades in over the tab's last fade-in time stored by UIBaseTab.
            row.transition.Init();
            row.transition.FadeIn(fadeInTime);
            rows[i] = row;

            UpdateRow(rows[i], id);            
            posY -= 50;
            id++;
        }

        content.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Mathf.Abs(posY));
    }

    public void SelectWord(int id) // public for unit testing purpose
    {
        // A selected word can always be removed. An unselected word is added only while the list
        // is below the cap; otherwise no sound plays and the list is unchanged.
        if (User.instance.IsSelectedChatterWord(id))
        {
            User.instance.RemoveFromChatterList(id);
            UIMessageBoxController.instance.PlayButtonChatterEditorClickSound();
        }
        else if (User.instance.GetChatterList().Count < Utils.CHAT_INGAME_COUNT)
        {
            User.instance.AddToChatterList(id);
            UIMessageBoxController.instance.PlayButtonChatterEditorClickSound();
        }      

        UpdateUI();

        somethingChanged = true;
    }

    private int GetLastId()
    {
        for (int id = Utils.CHATTER_WORDS_COUNT; id > 0; id--)
        {
            if (User.instance.IsSelectedChatterWord(id))
                return id;
        }

        return 0;
    }

    /// <summary>
    /// Needs rows filled by FillScrollView. Array index i maps to word id i + 1.
    /// </summary>
    private void UpdateUI()
    { 
        int id = 1;

        for (int i = 0; i < Utils.CHATTER_WORDS_COUNT; i++)
        {
            UpdateRow(rows[i], id);
            id++;
        }       
    }

    private void UpdateRow(UIChatterWordRow row, int id)
    { 
        bool isSelected = false;
        isSelected = User.instance.IsSelectedChatterWord(id);

        row.nameText.text = LocalizationController.GetText(string.Format("Chatter.{0}", id));
        row.selectedIcon.gameObject.SetActive(isSelected);
        row.wordId = id;
        // Highlighted color
        row.nameText.color = Color.white;

        // When the list is full, unselected rows turn grey to show they cannot be added. Selected
        // rows stay white so they can still be removed.
        if ((User.instance.GetChatterList().Count == Utils.CHAT_INGAME_COUNT) && !isSelected)
        {
            // Not highlighted color
            row.nameText.color = Color.gray;
        }
    }
}

/*
 * Drives an info tab with three sections (game info, resource credits and privacy text) that three
 * buttons switch between. Each activation sets the version title and records each button's current
 * sprite. It fills the two text fields from Resources text assets only while they are still empty,
 * then selects section 0. SelectItem marks the chosen button with its pressed sprite and puts the
 * recorded sprites back on the other two. OnBecomeInactive restores all three, so the next
 * activation records unpressed sprites.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIAboutTab : UIBaseTab
{
    public Text appName;
    public Text privacyPolicy;
    public Text resourcesText;
    public RectTransform gamePanel;
    public Button button1Button;
    public Button button2Button;
    public Button button3Button;
    public ScrollRect scroll;

    /// <summary>
    /// Sprites the buttons show when not selected. They are captured in OnBecomeActive before
    /// SelectItem changes any of them, and are used to undo the pressed look.
    /// </summary>
    private Sprite button1OriginalSprite;
    private Sprite button2OriginalSprite;
    private Sprite button3OriginalSprite;

    private UnityEngine.Events.UnityEvent showOptionsEvent = new UnityEngine.Events.UnityEvent();


    public override void Init()
    {
        // Init runs from the base Awake, so MainMenu.instance must already be set by then.
        showOptionsEvent.AddListener(MainMenu.instance.OpenOptions);
    }

    public override void OnBecomeActive()
    {
        base.OnBecomeActive();

        appName.text = string.Format("Be Diced v{0}", Application.version);
                
        button1OriginalSprite = button1Button.image.sprite;
        button2OriginalSprite = button2Button.image.sprite;
        button3OriginalSprite = button3Button.image.sprite;

        // Texts are loaded only while empty, so each asset is read from Resources once per tab
        // object. A missing asset logs an error and ends the method at that point.
        if (string.IsNullOrEmpty(privacyPolicy.text))
        {
            TextAsset privacyTextAsset = Resources.Load("Localization/PrivacyPolicyEng") as TextAsset;
            if (privacyTextAsset == null)
            {
                Debug.LogError("Error - privacy not found!");
                return;
            }

            string privacyText = privacyTextAsset.text;
            privacyPolicy.text = privacyText;
        }

        if (string.IsNullOrEmpty(resourcesText.text))
        {
            TextAsset fontAsset = Resources.Load("Localization/ResourcesEng") as TextAsset;
            if (fontAsset == null)
            {
                Debug.LogError("Error - Lato font license not found!");
                return;
            }

            string fontText = fontAsset.text;
            resourcesText.text = fontText;
        }

        SelectItem(0);
    }

    public override void OnBecomeInactive()
    {
        // Null until the first activation. Checking one sprite stands for all three because they
        // are recorded together.
        if (button1OriginalSprite != null)
        {
            button1Button.image.sprite = button1OriginalSprite;
            button2Button.image.sprite = button2OriginalSprite;
            button3Button.image.sprite = button3OriginalSprite;
        }
        base.OnBecomeInactive();
    }

    public void OnRateUs()
    {
        Utils.RateUs();
    }

    public void OnWriteUs()
    {
        string email = "contact@mail.example";
        Application.OpenURL("mailto:" + email);
    }

    private void ShowGame(bool state)
    {
        gamePanel.gameObject.SetActive(state);
    }

    private void ShowResources(bool state)
    {
        resourcesText.gameObject.SetActive(state);
    }

    private void ShowPrivacy(bool state)
    {
        privacyPolicy.gameObject.SetActive(state);
    }

    public void SelectItem(int index)
    {
        // Jumps the scroll to the top (1 is the top in Unity's normalized vertical position) when
        // it sits strictly between the ends. For example, 0.4 becomes 1, but 0, the bottom end,
        // stays 0.
        if (scroll.verticalNormalizedPosition != 0.0f && scroll.verticalNormalizedPosition < 1.0f)
            scroll.verticalNormalizedPosition = 1.0f;

        // Indices other than 0, 1 and 2 leave the sprites and panels unchanged.
        if (index == 0)
        {
            button1Button.image.sprite = button1Button.spriteState.pressedSprite;
            button2Button.image.sprite = button2OriginalSprite;
            button3Button.image.sprite = button3OriginalSprite;
            ShowGame(true);
            ShowResources(false);
            ShowPrivacy(false);
        }
        else if (index == 1)
        {
            button2Button.image.sprite = button2Button.spriteState.pressedSprite;
            button1Button.image.sprite = button1OriginalSprite;
            button3Button.image.sprite = button3OriginalSprite;
            ShowGame(false);
            ShowResources(true);
            ShowPrivacy(false);
        }
        else if (index == 2)
        {
            button3Button.image.sprite = button3Button.spriteState.pressedSprite;
            button1Button.image.sprite = button1OriginalSprite;
            button2Button.image.sprite = button2OriginalSprite;
            ShowGame(false);
            ShowResources(false);
            ShowPrivacy(true);
        }            
    }
}

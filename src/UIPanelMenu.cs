using UnityEngine;
using System.Collections;
using UnityEngine.UI;

/// <summary>
/// Left panel with main menu items.
/// </summary>
public class UIPanelMenu : MonoBehaviour 
{
    /// <summary>
    /// Preview of magazine sub panel
    /// </summary>
    public Image magazineButton;

    /// <summary>
    /// Preview of workshop sub panel
    /// </summary>
    public Image workshopButton;

    /// <summary>
    /// Preview of chatter workshop sub panel
    /// </summary>
    public Image chatterWorkshopButton;

    /// <summary>
    /// Preview of options sub panel
    /// </summary>
    public Image optionsButton;

    /// <summary>
    /// Preview of about sub panel
    /// </summary>
    public Image aboutButton;

    /// <summary>
    /// Preview of play sub panel
    /// </summary>
    public Image playButton;

    /// <summary>
    /// Preview of rules sub panel
    /// </summary>
    public Image rulesButton;

    /// <summary>
    /// Transition component.
    /// </summary>
    [System.NonSerialized]
    public UITransition transition = null;



    /// <summary>
    /// Index of a current sub panel which can be highlighted with special color
    /// </summary>
    private int currentSubPanel = 0;


    /// <summary>
    /// Parent.
    /// </summary>
    private MainMenu mainMenu = null;

    /// <summary>
    /// Init may already have run from ShowMenu, which another object can call before this component
    /// wakes, so it is only done once.
    /// </summary>
    private void Awake()
    {
        if (!IsInit())
        {
            Init();
        }
    }

    /// <summary>
    /// Determines whether this instance is init.
    /// </summary>
    /// <returns><c>true</c> if this instance is init; otherwise, <c>false</c>.</returns>
    private bool IsInit()
    {
        return transition != null;
    }

    /// <summary>
    /// The panel starts inactive and is only switched on by ShowMenu.
    /// </summary>
    private void Init()
    {
        transition = GetComponent<UITransition>();
        mainMenu = FindObjectOfType<MainMenu>();

        // Deactivating here means Awake is reached only once the object is first enabled, which is
        // why ShowMenu checks IsInit itself.
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Set highlight index.
    /// </summary>
    public void SetSubPanel(int index)
    {
        currentSubPanel = index;
    }

    /// <summary>
    /// Show menu
    /// </summary>
    public void ShowMenu(bool state, float fadeTime)
    {
        // ShowMenu can be called on an inactive panel whose Awake has not run yet, so the
        // transition must be looked up here.
        if (!IsInit())
        {
            Init();
        }

        if (state)
        {
            // Only indices 0, 1 and 2 give a highlight; any other index leaves every button white.
            Color magazineColor = currentSubPanel == 0 ? Utils.SUB_PANEL_BUTTON_COLOR : Color.white;
            Color workshopColor = currentSubPanel == 1 ? Utils.SUB_PANEL_BUTTON_COLOR : Color.white;
            Color chatterWorkshopColor = currentSubPanel == 2 ? Utils.SUB_PANEL_BUTTON_COLOR : Color.white;

            // Show
            if (optionsButton != null)
            {
                // Pairs of buttons from different groups share one colour, so index 0 highlights
                // options, workshop and play together, and index 1 highlights about, magazine and
                // rules.
                ChangeColor(optionsButton, magazineColor);
            }

            if (aboutButton != null)
            {
                ChangeColor(aboutButton, workshopColor);
            }

            if (workshopButton != null)                                         
            {
                ChangeColor(workshopButton, magazineColor);
            }

            if (magazineButton != null)
            {
                ChangeColor(magazineButton, workshopColor);
            }

            if (chatterWorkshopButton != null)
            {
                ChangeColor(chatterWorkshopButton, chatterWorkshopColor);
            }

            if (playButton != null)
            {
                ChangeColor(playButton, magazineColor);
            }

            if (rulesButton != null)
            {
                ChangeColor(rulesButton, workshopColor);
            }

            // A hide still pending from an earlier fade-out must not switch the shown menu off.
            StopAllCoroutines();
            // The object is activated before FadeIn so that UITransition's Update runs during the
            // fade.
            gameObject.SetActive(true);

            transition.FadeIn(fadeTime);
        }
        else
        {
            // Hide
            transition.FadeOut(fadeTime);
            // The extra 0.1 seconds lets the fade reach zero alpha before the object is
            // deactivated.
            StartCoroutine(Hide(fadeTime + 0.1f));
        }
    }

    /// <summary>
    /// Change buttons colour
    /// </summary>
    /// <param name="newColor"> New Image colour </param>
    private void ChangeColor(Image img, Color newColor)
    {
        // Only the RGB channels change; alpha is kept because UITransition drives it during fades.
        newColor.a = img.color.a;
        img.color = newColor;
    }

    /// <summary>
    /// Hide menu after a pause
    /// </summary>
    private IEnumerator Hide(float pauseTime)
    {
        yield return new WaitForSeconds(pauseTime);

        gameObject.SetActive(false);
    }

    /// <summary>
    /// Buttons for workshop - magazine sub panel
    /// </summary>
    /// <param name="index"></param>
    public void OpenMyPanelSubMenu(int index)
    {
        // Selecting the already active index does nothing, so the sub panel is not reopened.
        if (index == currentSubPanel)
        {
            return;
        }

        // Index 0 highlights the workshop button and opens the workshop panel; index 1 does the
        // same for the magazine. Other values only update currentSubPanel.
        if (index == 0)
        {
            if (workshopButton != null)
            {
                ChangeColor(workshopButton, Utils.SUB_PANEL_BUTTON_COLOR);
            }

            if (magazineButton != null)
            {
                ChangeColor(magazineButton, Color.white);
            }

            mainMenu.OpenSubPanelWorkshop();
        }
        else if (index == 1)
        {
            if (magazineButton != null)
            {
                ChangeColor(magazineButton, Utils.SUB_PANEL_BUTTON_COLOR);
            }

            if (workshopButton != null)
            {
                ChangeColor(workshopButton, Color.white);
            }

            mainMenu.OpenSubPanelMagazine();
        }       

        currentSubPanel = index;
    }

    /// <summary>
    /// Buttons for settings sub panel
    /// </summary>
    /// <param name="index"></param>
    public void OpenSettingsSubMenu(int index)
    {
        if (index == currentSubPanel)
        {
            return;
        }

        // Any index other than 0 or 1 opens the chatter workshop panel.
        if (index == 0)
        {
            if (optionsButton != null)
            {
                ChangeColor(optionsButton, Utils.SUB_PANEL_BUTTON_COLOR);
            }

            if (aboutButton != null)
            {
                ChangeColor(aboutButton, Color.white);
            }

            if (chatterWorkshopButton != null)
            {
                ChangeColor(chatterWorkshopButton, Color.white);
            }

            mainMenu.OpenSubPanelOptions();
        }
        else if (index == 1)
        {
            if (aboutButton != null)
            {
                ChangeColor(aboutButton, Utils.SUB_PANEL_BUTTON_COLOR);
            }

            if (optionsButton != null)
            {
                ChangeColor(optionsButton, Color.white);
            }

            if (chatterWorkshopButton != null)
            {
                ChangeColor(chatterWorkshopButton, Color.white);
            }

            mainMenu.OpenSubPanelAbout();
        }
        else
        {
            if (chatterWorkshopButton != null)
            {
                ChangeColor(chatterWorkshopButton, Utils.SUB_PANEL_BUTTON_COLOR);
            }

            if (aboutButton != null)
            {
                ChangeColor(aboutButton, Color.white);
            }

            if (optionsButton != null)
            {
                ChangeColor(optionsButton, Color.white);
            }

            mainMenu.OpenSubPanelChatterWorkshop();
        }

        currentSubPanel = index;
    }

    /// <summary>
    /// Switches between the play (index 0) and rules (any other index) sub panels.
    /// </summary>
    public void OpenPlaySubMenu(int index)
    {
        if (index == currentSubPanel)
        {
            return;
        }

        if (index == 0)
        {
            if (playButton != null)
            {
                // Assigning the colour directly replaces alpha too, unlike ChangeColor, so a fade
                // in progress gets overridden.
                playButton.color = Utils.SUB_PANEL_BUTTON_COLOR;
            }

            if (rulesButton != null)
            {
                rulesButton.color = Color.white;
            }

            mainMenu.OpenSubPanelPlay();
        }
        else
        {
            if (rulesButton != null)
                {
                    rulesButton.color = Utils.SUB_PANEL_BUTTON_COLOR;
                }

            if (playButton != null)
            {
                playButton.color = Color.white;
            }
            
            mainMenu.OpenSubPanelRules();
        }

        currentSubPanel = index;
    }
}

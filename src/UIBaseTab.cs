/*
 * Base behaviour for menu tabs. It picks up an optional UITransition for fading, looks up
 * MainMenu, and returns to the main menu on Escape unless a message box is open or the screen is
 * locked. Subclasses hook into Init, OnBecomeActive and OnBecomeInactive, and extend the fade
 * methods to fade their own rows.
 */
using UnityEngine;

public class UIBaseTab : MonoBehaviour
{
    protected MainMenu mainMenu;
    public RectTransform activityIndicator;

    public UIPanelMenu panelMenu;

    [System.NonSerialized]
    public UITransition transition;

    /// <summary>
    /// Duration of the last FadeIn, stored only when a transition exists. Subclasses reuse it to
    /// fade in rows they spawn later.
    /// </summary>
    protected float fadeInTime;

    private void Awake()
    {
        // Awake runs before Start, so Init overrides see transition set but mainMenu still null.
        transition = GetComponent<UITransition>();
        Init();
    }

    private void Start()
    {
        mainMenu = GameObject.FindObjectOfType<MainMenu>();
    }

    public virtual void Init()
    {
    }

    public virtual void OnBecomeActive()
    {
    }

    public virtual void OnBecomeInactive()
    {
        if (transition != null)
            transition.Hide();
    }

    protected void CheckBackKeyboardButton()
    {
        if (UnityEngine.Input.GetKeyUp(KeyCode.Escape) && UIMessageBoxController.instance.IsMessageBoxShowed() == false && UILockScreen.instance.IsLocked() == false)
            mainMenu.OpenMainMenu(false);
    }

    protected virtual void Update()
    {
        CheckBackKeyboardButton();
    }

    public void OnButtonBack()
    {
        mainMenu.OpenMainMenu(false);
    }

    protected virtual void ShowActivityIndicator(bool state)
    {
        if (activityIndicator != null)
            activityIndicator.gameObject.SetActive(state);
    }

    public virtual void FadeOut(float fadeTime, int subPanel)
    {
        if (transition != null)
            transition.FadeOut(fadeTime);
        // A negative subPanel means the whole tab is switching, so the panel menu fades too. Zero
        // or higher leaves the panel menu alone.
        if (subPanel < 0 && panelMenu != null)
            panelMenu.ShowMenu(false, fadeTime);
    }

    public virtual void FadeIn(float fadeTime, int subPanel)
    {
        if (transition != null)
        {
            fadeInTime = fadeTime;
            transition.FadeIn(fadeTime);
        }
        if (subPanel < 0 && panelMenu != null)
            panelMenu.ShowMenu(true, fadeTime);   
    }

    public virtual void FadeInElements(float fadeTime, int subPanel)
    {
        FadeIn(fadeTime, subPanel);
    }
}

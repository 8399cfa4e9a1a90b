/*
 * Options tab that edits language, sound and music volume, and the high-details switch. It reads
 * them from User on Init and on activation, and writes them back on deactivation. Language uses
 * index 0 for Russian and 1 for English. OnSelectLanguage loads the chosen language and refreshes
 * every UILocalizedText under the root; SetLaguage marks the chosen button with its pressed
 * sprite.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIOptionsTab : UIBaseTab
{
    public Button englishButton;
    public Button russianButton;
    public Slider soundVolumeSlider;
    public Slider musicVolumeSlider;
    public Text highDetailsText;
    public UISwitch highDetails;
    public Button rateUsButton;
    public Button shareButton;

    private Sprite englishButtonOriginalSprite;
    private Sprite russianButtonOriginalSprite;
    private int currentLanguage;

    public override void Init()
    {
        soundVolumeSlider.value = User.instance.GetSoundVolume();
        musicVolumeSlider.value = User.instance.GetMusicVolume();
        highDetails.stateOn = User.instance.IsHighDetails();
        shareButton.gameObject.SetActive(false);
       
    }

    public override void OnBecomeActive()
    {
        base.OnBecomeActive();

        englishButtonOriginalSprite = englishButton.image.sprite;
        russianButtonOriginalSprite = russianButton.image.sprite;

        // Any language other than English maps to 0, so the Russian button is marked.
        currentLanguage = LocalizationController.GetLanguage() == LocalizationController.ENGLISH ? 1 : 0;
        SetLaguage(currentLanguage);

        soundVolumeSlider.value = User.instance.GetSoundVolume();
        musicVolumeSlider.value = User.instance.GetMusicVolume();
        highDetails.stateOn = User.instance.IsHighDetails();
    }

    public override void OnBecomeInactive()
    {
        // Null before the first activation. Restoring them here means the next activation records
        // unpressed sprites.
        if (englishButtonOriginalSprite != null)
        { 
            englishButton.image.sprite = englishButtonOriginalSprite;
            russianButton.image.sprite = russianButtonOriginalSprite;
        }

        User.instance.SetSoundVolume(soundVolumeSlider.value);
        User.instance.SetMusicVolume(musicVolumeSlider.value);
        User.instance.SetHighDetails(highDetails.stateOn);
    }

    public void OnSelectLanguage(int id)
    {
        // Choosing the current language again does nothing, so the localization is not reloaded.
        if (id == currentLanguage) return;
        if (id == 0)
        {
            SetLanguage(LocalizationController.RUSSIAN);
        }
        else
        {
            SetLanguage(LocalizationController.ENGLISH);
        }
        SetLaguage(id);
    }

    public void OnChangeHighDetails()
    {
        highDetails.OnSwitch();
    }

    private void SetLaguage(int index) // hack
    {
        currentLanguage = index;

        if (index == 0)
        {
            englishButton.image.sprite = englishButtonOriginalSprite;
            russianButton.image.sprite = russianButton.spriteState.pressedSprite;
        }
        else
        {
            englishButton.image.sprite = englishButton.spriteState.pressedSprite;
            russianButton.image.sprite = russianButtonOriginalSprite;
        }
    }

    private void SetLanguage(string lang)
    {       
        LocalizationController.Load(lang);
        // The true argument includes inactive objects, so hidden panels also get the new language
        // before they are shown.
        UILocalizedText[] localizedTexts = transform.root.GetComponentsInChildren<UILocalizedText>(true);
        for (int i = 0; i < localizedTexts.Length; i++)
        {
            localizedTexts[i].UpdateTextLocalization();
        }
    }

    public void OnSoundVolumeChanged()
    {
        User.instance.SetSoundVolume(soundVolumeSlider.value);
    }

    /// <summary>
    /// Music volume is applied at once through MusicController; sound volume is only stored in
    /// User.
    /// </summary>
    public void OnMusicVolumeChanged()
    {
        User.instance.SetMusicVolume(musicVolumeSlider.value);
        MusicController.instance.UpdateVolume();
    }
}

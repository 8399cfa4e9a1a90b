/*
 * Gates rewarded video behind the user's allowance check, initialises Unity Ads on the first
 * request, and shows a loading message box while Update polls for an ad to become ready. Once one
 * is ready, the video plays only if the loading box is still visible. The result callback grants
 * the reward on a finished view and then opens the bank. waitForAds is both a deadline and a flag,
 * where zero means no polling.
 */
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;

public class AdsController : MonoBehaviour {
    public static AdsController instance = null;

    private bool initAds = false;
    private float waitForAds = 0f;

    private void Awake() {
        instance = this;
    }

    public void ShowVideo() {
        bool isAllow = User.instance.IsAllowVideoReward();
        if (!isAllow) {
            UIMessageBoxController.instance.ShowStandart(LocalizationController.GetText("LoadVideoAds.HeaderLimited"),
                                                         LocalizationController.GetText("LoadVideoAds.MessageLimited"));
            return;
        }

        // The first request only starts initialisation, so the loading box stays up until Update
        // finds an ad ready.
        if (!initAds) {
            InitAds();
            UIMessageBoxController.instance.ShowLoadVideoAds();
        } else {
            if (Advertisement.isInitialized && Advertisement.IsReady()) {
                ShowAds();
            } else {
                UIMessageBoxController.instance.ShowLoadVideoAds();
            }
        }
    }

    public void InitAds() {
        initAds = true;
        // The first readiness check waits for the message box fade-in and fade-out times plus one
        // more second.
        waitForAds = UnityEngine.Time.time + Utils.MESSAGEBOX_FADE_IN_TIME + Utils.MESSAGEBOX_FADE_OUT_TIME + 1f;
        bool testMode = false;
        string gameId = "YOUR_UNITY_ADS_GAME_ID";
        if (Advertisement.isSupported) {
            Advertisement.Initialize(gameId, testMode);
        }
    }

    private void Update() {
        if (waitForAds != 0f && waitForAds < Time.time) {
            if (!Advertisement.isInitialized || !Advertisement.IsReady()) {
                // When no ad is ready yet, it checks again every second with no limit on retries.
                waitForAds = Time.time + 1f;
            } else {
                waitForAds = 0f;
                // If the loading box was closed in the meantime, polling stops and no video is
                // shown.
                if (UIMessageBoxController.instance.loadVideo.isActiveAndEnabled) {
                    UIMessageBoxController.instance.HideAll();
                    ShowAds();
                }
            }
        }
    }

#region Video AD
    private void ShowAds() {
        var options = new ShowOptions { resultCallback = HandleShowResult };
        Advertisement.Show(null, options);
    }

    private void HandleShowResult(ShowResult result) {
        // Polling restarts shortly after each result, so another video would play only if the
        // loading box is active once ads report ready.
        waitForAds = UnityEngine.Time.time + 0.1f;
        switch (result) {
            case ShowResult.Finished:
                User.instance.VideoReward();
                break;
            case ShowResult.Skipped:
                break;
            case ShowResult.Failed:
                break;
        }

        // The bank opens after every result, including skipped or failed ones, unless it is
        // already active.
        if (!UIMessageBoxController.instance.bank.gameObject.activeSelf) {
            UIMessageBoxController.instance.ShowBank();
        }
    }
    #endregion
}

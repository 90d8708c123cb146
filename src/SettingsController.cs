/*
 * Drives the settings and no-ads popups. Haptic and sound flags are loaded from PlayerPrefs
 * (defaulting to on) into static fields, shown as button sprites, and written back on every
 * toggle. Privacy, restore, purchase, debug and leaderboard buttons pass straight through to SDK
 * or Social calls.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;

public class SettingsController : MonoBehaviour
{

    public GameObject settingsPopup;
    public GameObject privacyButton;

    public Button hapticButton;
    public Sprite hapticOn;
    public Sprite hapticOff;

    public GameObject noAdsPopup;
    public Button noAdsButton;

    public Button soundButton;
    public Sprite soundOnSprite;
    public Sprite soundOffSprite;

    /// <summary>
    /// Static so other code can read the flags. They hold their initial values until Start loads
    /// the stored settings.
    /// </summary>
    public static bool hapticEnabled = false;
    public static bool soundOn;
    void Start()
    {
        noAdsPopup.SetActive(false);
        settingsPopup.SetActive(false);
        hapticEnabled = PlayerPrefs.GetInt("haptic", 1) == 1;
        soundOn = PlayerPrefs.GetInt("sound", 1) == 1;
    }

    public void Show() {
        VoodooSauce.HideCrossPromo();
        settingsPopup.SetActive(true);
        // The privacy button starts hidden and is shown only if the asynchronous GDPR check
        // reports it applies.
        privacyButton.SetActive(false);

        if (hapticEnabled) {
            hapticButton.image.sprite = hapticOn;
        }
        else {
            hapticButton.image.sprite = hapticOff;
        }

         // The sound toggle is visible only under the sound test flag. Otherwise soundOn keeps its
         // stored value with no way to change it here.
         if (ABTestManager.TestingSounds) {
            soundButton.gameObject.SetActive(true);
            if (soundOn) {
                soundButton.image.sprite = soundOnSprite;
            }
            else {
                soundButton.image.sprite = soundOffSprite;
            }
        }
        else {
            soundButton.gameObject.SetActive(false);
        }

        VoodooSauce.RequestGdprApplicability(delegate(bool isApplicable) {
            if (isApplicable) {
                privacyButton.SetActive(true);
            } else {
                privacyButton.SetActive(false);
            }
        });

    }

    public void EditPrivacy() {
        VoodooSauce.ShowGDPRSettings(null);
    }

    public void ToggleHaptic() {
        // Flips the flag, updates the sprite and persists 1 or 0 under "haptic", the key Start
        // reads.
        hapticEnabled = !hapticEnabled;
        if (hapticEnabled) { 
            hapticButton.image.sprite = hapticOn;
            PlayerPrefs.SetInt("haptic", 1);
        }
        else {
            hapticButton.image.sprite = hapticOff;
            PlayerPrefs.SetInt("haptic", 0);
        }
    }

    public void ToggleSound() {
        soundOn = !soundOn;
        if (soundOn) { 
            soundButton.image.sprite = soundOnSprite;
            PlayerPrefs.SetInt("sound", 1);
        }
        else {
            soundButton.image.sprite = soundOffSprite;
            PlayerPrefs.SetInt("sound", 0);
        }
    }

    public void RestorePurchases() {
        VoodooSauce.RestorePurchases();
    }

    public void Hide() {
        settingsPopup.SetActive(false);
    }

    public void ShowNoAdsMenu() {

        noAdsPopup.SetActive(true);
        VoodooSauce.HideCrossPromo();

        // The buy button is usable only when the user is not premium and a purchaser instance
        // exists and reports ready.
        if (!VoodooSauce.IsPremium() && Purchaser.Instance != null && Purchaser.Instance.IsReady()) { 
            noAdsButton.interactable = true; 
        }
        else { 
            noAdsButton.interactable = false; 
        }
    }

    public void BuyNoAds() {
        // Closes the popup right after starting the purchase, without waiting for the result.
        VoodooSauce.Purchase("com.alriria.noads");
        HideNoAdsMenu();
    }
    public void HideNoAdsMenu() {
        noAdsPopup.SetActive(false);
    }

    public void ShowDebugMenu() {
        VoodooSauce.ShowCohortDebugMenu();
    }

    public void ShowGameCenter() {
        Social.ShowLeaderboardUI();
    }

    void Update()
    {
        
    }
}

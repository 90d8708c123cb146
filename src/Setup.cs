/*
 * Boot-scene step that sets interstitial ad pacing for the active test variant, shows the banner,
 * then loads PlayScene.
 */
using UnityEngine;

public class Setup : MonoBehaviour
{
    void Awake() {
        
    }

    void Start()
    {
        GoToPlayScene();
    }

    void GoToPlayScene() {

        // Picks the first matching variant. If none matches, the ad display conditions are left
        // unchanged.
        if (ABTestManager.TestingAd45_45_3) {
            VoodooSauce.SetInterstitialAdsDisplayConditions(45, 45, 3);
        }
        else if (ABTestManager.TestingAd120_30_3) {
            VoodooSauce.SetInterstitialAdsDisplayConditions(120, 30, 3);
        }
        else if (ABTestManager.TestingAd60_30_3) {
            VoodooSauce.SetInterstitialAdsDisplayConditions(60, 30, 3);
        }

        VoodooSauce.ShowBanner();
        UnityEngine.SceneManagement.SceneManager.LoadScene ("PlayScene");
    }

    void Update()
    {
        
    }
}

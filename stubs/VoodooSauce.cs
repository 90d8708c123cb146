// Stand-in for the VoodooSauce SDK (ads, A/B cohorts, GDPR consent, in-app store) and its
// IPurchaseDelegate. No ad, consent or store service is reached: each call is logged; the rewarded
// video is always there and watched to the end; GDPR applies; the store initializes and answers
// every purchase unpaid and every restore with nothing. Only a test may set storeAnswersPaid.
using System;
using UnityEngine;
using UnityEngine.Purchasing;

public interface IPurchaseDelegate
{
    void OnInitializeSuccess();
    void OnInitializeFailure(InitializationFailureReason reason);
    void OnPurchaseComplete(string productId);
    void OnPurchaseFailure(string productId, PurchaseFailureReason reason);
}

public static class VoodooSauce
{
    static IPurchaseDelegate store;
    static bool premium;
    public static bool storeAnswersPaid;

    static void Log(string call) => Debug.Log("[VoodooSauce] " + call);

    public static void SetInterstitialAdsDisplayConditions(int delayInSeconds, int delayBetweenAds, int gamesBeforeFirstAd) =>
        Log($"SetInterstitialAdsDisplayConditions({delayInSeconds}, {delayBetweenAds}, {gamesBeforeFirstAd})");

    public static void ShowBanner() => Log("ShowBanner");
    public static void ShowGDPRBanner() => Log("ShowGDPRBanner");
    public static void ShowCrossPromo() => Log("ShowCrossPromo");
    public static void HideCrossPromo() => Log("HideCrossPromo");
    public static void OnGameStarted() => Log("OnGameStarted");
    public static void OnGameFinished(bool levelComplete, float score) => Log($"OnGameFinished(complete: {levelComplete}, score: {score})");
    public static void ShowCohortDebugMenu() => Log("ShowCohortDebugMenu: the cohorts are set by --ab");

    public static bool IsRewardedVideoAvailable() => true;

    public static void ShowRewardedVideo(Action<bool> callback)
    {
        Log("ShowRewardedVideo: watched to the end");
        callback(true);
    }

    public static void ShowInterstitial(Action callback)
    {
        Log("ShowInterstitial");
        callback();
    }

    public static void RequestGdprApplicability(Action<bool> callback)
    {
        Log("RequestGdprApplicability: applies");
        callback(true);
    }

    public static void ShowGDPRSettings(Action onClosed)
    {
        Log("ShowGDPRSettings");
        onClosed?.Invoke();
    }

    public static void RegisterPurchaseDelegate(IPurchaseDelegate purchaseDelegate)
    {
        Log("RegisterPurchaseDelegate");
        store = purchaseDelegate;
        store.OnInitializeSuccess();
    }

    public static void Purchase(string productId)
    {
        Log("Purchase " + productId);
        if (storeAnswersPaid) store?.OnPurchaseComplete(productId);
        else store?.OnPurchaseFailure(productId, PurchaseFailureReason.PaymentDeclined);
    }

    public static void RestorePurchases() => Log("RestorePurchases: nothing to restore");

    public static void EnablePremium()
    {
        Log("EnablePremium");
        premium = true;
    }

    public static bool IsPremium() => premium;
}

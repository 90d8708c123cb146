/*
 * Persistent in-app purchase listener that registers itself as the purchase delegate, tracks
 * whether purchasing initialized, and enables premium when the no-ads product is bought.
 */
using UnityEngine;
using UnityEngine.Purchasing;



public class Purchaser : MonoBehaviour, IPurchaseDelegate
{

    private bool ready = false;
    public static Purchaser Instance { get; private set; }


    void Awake()
    {
        // Only the first instance registers; a later copy is neither registered nor destroyed.
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
            VoodooSauce.RegisterPurchaseDelegate(this);
        }
    }

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public bool IsReady()
    {
        return ready;
    }

    public void OnInitializeSuccess()
    {
        print("IAP OnInitializeSuccess");
        // ready becomes true only here; an initialization failure leaves it false.
        ready = true;
    }

    public void OnInitializeFailure(InitializationFailureReason reason)
    {
        print("IAP OnInitializeFailure: " + reason.ToString());
    }

    public void OnPurchaseComplete(string productId)
    {
        print("IAP OnPurchaseComplete:" + productId);

        // Other product ids are only logged.
        if (productId == "com.alriria.noads")
        {
            VoodooSauce.EnablePremium();
        }
    }

    public void OnPurchaseFailure(string productId, PurchaseFailureReason reason)
    {
        print("IAP OnPurchaseFailure: " + reason.ToString());
    }


}

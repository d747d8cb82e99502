/*
 * Contract for handling an in-app purchase started from an ad: validating a product id and
 * receiving the finished result.
 */
using UnityEngine;


namespace GoogleMobileAds.Api
{
    public interface IInAppPurchaseHandler
    {
        void OnInAppPurchaseFinished(IInAppPurchaseResult result);

        bool IsValidPurchase(string sku);

        string AndroidPublicKey { get; }
    }
}

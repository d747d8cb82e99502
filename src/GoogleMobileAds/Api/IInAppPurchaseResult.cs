/*
 * Result of an in-app purchase, exposing its product id and a call to complete it.
 */
using UnityEngine;

namespace GoogleMobileAds.Api
{
    public interface IInAppPurchaseResult
    {
        void FinishPurchase();

        string ProductId { get; }
    }
}

// Stand-in banner client (not SDK code): records what was asked of a banner; no ad is fetched or drawn.
using GoogleMobileAds.Api;

namespace GoogleMobileAds.Common
{
	public class StandInBannerClient : IGoogleMobileAdsBannerClient
	{
		public AdPosition Position { get; private set; }
		/// <summary>LoadAd was called (a load was asked for; nothing is fetched here).</summary>
		public bool IsLoaded { get; private set; }
		public bool IsDestroyed { get; private set; }

		public void CreateBannerView(string adUnitId, AdSize adSize, AdPosition position)
		{
			Position = position;
		}

		public void LoadAd(AdRequest request)
		{
			IsLoaded = true;
		}

		public void ShowBannerView() { }

		public void HideBannerView() { }

		public void DestroyBannerView()
		{
			IsDestroyed = true;
		}
	}
}

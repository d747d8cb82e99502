// Stand-in banner client (not SDK code): records what was asked of a banner; no ad is fetched or drawn.
using GoogleMobileAds.Api;

namespace GoogleMobileAds.Common
{
	public class StandInBannerClient : IGoogleMobileAdsBannerClient
	{
		public string AdUnitId { get; private set; }
		public AdSize Size { get; private set; }
		public AdPosition Position { get; private set; }
		/// <summary>The request of the last LoadAd call, or null.</summary>
		public AdRequest Request { get; private set; }
		/// <summary>LoadAd was called (a load was asked for; nothing is fetched here).</summary>
		public bool IsLoaded { get; private set; }
		public bool IsShown { get; private set; }
		public bool IsDestroyed { get; private set; }

		public void CreateBannerView(string adUnitId, AdSize adSize, AdPosition position)
		{
			AdUnitId = adUnitId;
			Size = adSize;
			Position = position;
		}

		public void LoadAd(AdRequest request)
		{
			Request = request;
			IsLoaded = true;
		}

		public void ShowBannerView() { IsShown = true; }

		public void HideBannerView() { IsShown = false; }

		public void DestroyBannerView()
		{
			IsShown = false;
			IsDestroyed = true;
		}
	}
}

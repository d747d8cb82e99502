// Stand-in for the Google Mobile Ads SDK (not its code): a banner that hands each call to its client.
using System.Collections.Generic;
using GoogleMobileAds.Common;

namespace GoogleMobileAds.Api
{
	public class BannerView
	{
		/// <summary>For tests: the client of every banner made, oldest first.</summary>
		public static readonly List<StandInBannerClient> Created = new List<StandInBannerClient>();

		private readonly IGoogleMobileAdsBannerClient client;

		public BannerView(string adUnitId, AdSize adSize, AdPosition position)
		{
			StandInBannerClient standIn = new StandInBannerClient();
			standIn.CreateBannerView(adUnitId, adSize, position);
			Created.Add(standIn);
			client = standIn;
		}

		public void LoadAd(AdRequest request) => client.LoadAd(request);

		public void Destroy() => client.DestroyBannerView();
	}
}

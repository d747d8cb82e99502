// Stand-in for the Google Mobile Ads SDK (not its code): banner sizes, only the one src/ uses.
namespace GoogleMobileAds.Api
{
	public sealed class AdSize
	{
		public static readonly AdSize SmartBanner = new AdSize();

		private AdSize() { }
	}
}

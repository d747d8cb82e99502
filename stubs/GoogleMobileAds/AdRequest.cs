// Stand-in for the Google Mobile Ads SDK (not its code): an ad request, built with its test devices.
using System.Collections.Generic;

namespace GoogleMobileAds.Api
{
	public class AdRequest
	{
		public IReadOnlyList<string> TestDevices { get; }

		private AdRequest(List<string> testDevices) { TestDevices = testDevices; }

		public class Builder
		{
			private readonly List<string> testDevices = new List<string>();

			public Builder AddTestDevice(string deviceId)
			{
				testDevices.Add(deviceId);
				return this;
			}

			public AdRequest Build() => new AdRequest(new List<string>(testDevices));
		}
	}
}

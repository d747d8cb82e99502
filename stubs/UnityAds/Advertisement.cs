// Stand-in for the Unity Ads SDK (not its code): only the members src/ calls. No ad network here, so
// nothing is ready unless a test sets Advertisement.readyForTest.
using System;

namespace UnityEngine.Advertisements
{
	public enum ShowResult
	{
		Failed,
		Skipped,
		Finished
	}

	public class ShowOptions
	{
		public Action<ShowResult> resultCallback;
	}

	public static class Advertisement
	{
		/// <summary>Test switch: every placement is ready. Off by default.</summary>
		public static bool readyForTest;
		/// <summary>Test switch: how showing a ready ad ends.</summary>
		public static ShowResult resultForTest = ShowResult.Finished;

		public static bool IsReady(string placementId) => readyForTest;

		/// <summary>Ends at once: resultForTest when ready, Failed when not.</summary>
		public static void Show(string placementId, ShowOptions options)
		{
			ShowResult result = readyForTest ? resultForTest : ShowResult.Failed;
			if (options != null && options.resultCallback != null) options.resultCallback(result);
		}
	}
}

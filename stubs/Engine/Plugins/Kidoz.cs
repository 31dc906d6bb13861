// Stand-in for the Kidoz ad SDK: showFeedView opens a feed view (viewOpened) that the host
// closes with CloseFeedView (viewClosed).
using System;
using UnityEngine;

namespace KidozSDK {
	public class Kidoz {
		public static event Action<string> viewOpened;
		public static event Action<string> viewClosed;

		public static void showFeedView () {
			Debug.Log("[Kidoz] showFeedView");
			viewOpened?.Invoke("feed");
		}

		/// <summary>
		/// Called by the host to close the feed view.
		/// </summary>
		public static void CloseFeedView () {
			Debug.Log("[Kidoz] CloseFeedView");
			viewClosed?.Invoke("feed");
		}
	}
}

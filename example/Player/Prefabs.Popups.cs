using System.Collections.Generic;
using UnityEngine;

public static partial class Prefabs
{
	/// <summary>The popups of AppMaster.PopupsList.</summary>
	static List<GameObject> MakePopups()
	{
		return new List<GameObject> {
			Layout.Prefab<ErrorPopup>("ErrorPopup").gameObject,
			Layout.Prefab<SubscriptionPopup>("SubscriptionPopup").gameObject,
			Layout.Prefab<Rating>("RatingPopup").gameObject,
			Layout.Prefab<Notifications>("NotificationsPopup").gameObject,
			Layout.Prefab<MainMenuRating>("MainMenuRatingPopup").gameObject,
			Layout.Prefab<ComingSoonPopupBehaviour>("ComingSoonPopup").gameObject,
			Layout.Prefab<ParentGate>("ParentsGate").gameObject,
		};
	}
}

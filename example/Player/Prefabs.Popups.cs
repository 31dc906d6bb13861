/*
 * Builds the popup prefabs. Each script's unset GameObject and engine-component fields become
 * child placeholders named after the field, through Layout.Prefab<T> or Layout.Fill, and each
 * button gets a persistent listener naming the script's handler. Fill skips any field that already
 * holds an object, so fields set by hand before Fill keep their place and state.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static partial class Prefabs
{
	/// <summary>The popups of AppMaster.PopupsList, their buttons wired to their handlers.</summary>
	static List<GameObject> MakePopups()
	{
		// Layout.Prefab<T> has already filled ButtonOK with a placeholder, and every placeholder
		// carries a Button, so Wire can attach the handler to it.
		ErrorPopup error = Layout.Prefab<ErrorPopup>("ErrorPopup");
		Layout.Wire(error.ButtonOK, error, "ButtonClicked");

		Rating rating = Layout.Prefab<Rating>("RatingPopup");
		Layout.Wire(rating.ButtonRate, rating, "Rate");
		Layout.Wire(rating.ButtonLater, rating, "MaybeLater");
		Layout.Wire(rating.ButtonNo, rating, "NoThanks");

		Notifications notifications = Layout.Prefab<Notifications>("NotificationsPopup");
		Layout.Wire(notifications.ButtonYes, notifications, "ClickYes");
		Layout.Wire(notifications.ButtonNo, notifications, "ClickNo");

		MainMenuRating menuRating = Layout.Prefab<MainMenuRating>("MainMenuRatingPopup");
		Layout.Wire(menuRating.ButtonRate, menuRating, "Rate");
		Layout.Wire(menuRating.ButtonNo, menuRating, "NoThanks");

		GameObject comingSoon = Layout.Prefab("ComingSoonPopup");
		ComingSoonPopupBehaviour carousel = comingSoon.AddComponent<ComingSoonPopupBehaviour>();
		// Both prefabs are set before Fill runs, so Fill leaves them as they are and does not make
		// plain child placeholders for them.
		carousel.ImagePrefab = Layout.Prefab<ComingSoonImageBehaviour>("ComingSoonImage").gameObject;
		carousel.BulletPrefab = Layout.Prefab("ComingSoonBullet");
		// Fill returns the script, so the ToggleGO placeholder it has just made gets a Toggle at
		// once.
		Layout.Fill(carousel).ToggleGO.AddComponent<Toggle>();

		GameObject parentsGate = Layout.Prefab("ParentsGate");
		ParentGate gate = parentsGate.AddComponent<ParentGate>();
		// This is set before Fill, so Fill keeps this inactive button, and the button cannot be
		// tapped until it is shown.
		gate.ContinueButton = Layout.Make("ContinueButton", parentsGate, null, false);
		Layout.Wire(Layout.Fill(gate).ContinueButton, gate, "SwipeComplete");

		return new List<GameObject> { error.gameObject, SubscriptionPopup(), rating.gameObject, notifications.gameObject, menuRating.gameObject, comingSoon, parentsGate };
	}

	/// <summary>
	/// The store popup: texts on top, the error, cancel and continue lines each in a box of its own
	/// (the script shows their parents), the purchase and restore buttons below.
	/// </summary>
	static GameObject SubscriptionPopup()
	{
		GameObject root = Layout.Prefab("SubscriptionPopup");
		SubscriptionPopup popup = root.AddComponent<SubscriptionPopup>();
		popup.Top = Layout.Make("Top", root);
		popup.Top.AddComponent<VerticalLayoutGroup>();
		popup.Title = Layout.Make("Title", popup.Top);
		popup.Description = Layout.Make("Description", popup.Top);
		popup.Description.AddComponent<LayoutElement>();
		popup.Error = Layout.Make("Error", Layout.Make("ErrorBox", popup.Top));
		popup.Cancel = Layout.Make("Cancel", Layout.Make("CancelBox", popup.Top));
		// The box starts inactive, so the continue button inside it is not active in the hierarchy
		// until the box is shown.
		GameObject continueBox = Layout.Make("ContinueBox", popup.Top, null, false);
		continueBox.AddComponent<LayoutElement>();
		popup.SuccessContinueButton = Layout.Make("SuccessContinueButton", continueBox);
		Layout.Wire(popup.SuccessContinueButton, popup, "ClosePopup");
		popup.Bottom = Layout.Make("Bottom", root);
		foreach (string purchase in new[] { "PurchaseWeek", "PurchaseMonth", "PurchaseAlltime" })
		{
			Layout.Wire(Layout.Make(purchase, popup.Bottom), popup, purchase);
		}
		// Child 2 of Bottom is PurchaseAlltime, the third button the loop adds. Adding children to
		// Bottom before the loop would put this text under another button.
		popup.RemoveAdsButtonText = Layout.Make("RemoveAdsButtonText", popup.Bottom.transform.GetChild(2).gameObject);
		popup.RestorePurchaseButton = Layout.Make("RestorePurchaseButton", popup.Bottom);
		Layout.Wire(popup.RestorePurchaseButton, popup, "RestorePurchases");
		Layout.Wire(Layout.Make("CloseButton", root), popup, "ClosePopup");
		popup.InnerShield = Layout.Make("InnerShield", root, null, false);
		return root;
	}
}

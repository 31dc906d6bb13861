/*
 * Builds the main menu scene on the shared canvas. It makes the tale list hierarchy with its
 * paging and arrows, then the main-menu controller, whose placeholder fields are moved under their
 * wrappers and buttons and wired to handlers, some with a fixed argument. The language menu, the
 * parents' area and the parrot follow, and the parrot layers are looked up last. Wifi fills and
 * hides a wifi button for this scene and the character house.
 */
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	/// <summary>
	/// The main menu: the tale list (mask, wrapper, the list of pages and its paging bullets, the
	/// arrows), the house with its glow, and the controller's buttons with their handlers.
	/// </summary>
	static void MainMenu()
	{
		GameObject canvas = Common();
		GameObject mask = Layout.Make("TaleListMask", canvas);
		GameObject wrapper = Layout.Make("TalesListWrapper", mask);
		GameObject list = Layout.Make("TalesList", wrapper, "TalesList");
		list.AddComponent<GridLayoutGroup>();
		TalesListBehaviour tales = list.AddComponent<TalesListBehaviour>();
		Layout.Make("TalesListPaging", canvas, "TalesListPaging");
		Layout.Wire(Layout.Make("LeftButton", canvas), tales, "ScrollLeft");
		Layout.Wire(Layout.Make("RightButton", canvas), tales, "ScrollRight");

		Controller_mainMenu controller = Controller<Controller_mainMenu>(canvas);
		controller.MainMenuCanvas = canvas;
		GameObject house = Layout.Make("HouseButton", canvas);
		Layout.Wire(house, controller, "CharacterHouseClick");
		Layout.Make("HouseGlow", house, "HouseGlow").GetComponent<Image>().enabled = false;
		// Host.Tap matches object names, so this button is tapped as ParentsButton, not by its
		// field's name.
		controller.ParentsMenuBtn.name = "ParentsButton";
		Layout.Wire(controller.ParentsMenuBtn, controller, "ShowParentsPopup", "OpenMenu");
		Layout.Wire(controller.CloseButton, controller, "CloseAppButton");
		Layout.Wire(controller.ComingSoonBtn, controller, "ShowComingSoonPopup");
		Layout.Wire(controller.CurrencyButton, controller, "ClickCurrencyButton");
		Layout.Wire(controller.SingleTalePromoShield, controller, "ClickSingleTalePromoShield");
		// Of these five objects, the loop wires only the first four: i = 1 wires SocialFb with the
		// argument Fb. SocialText gets no listener, so Host.Buttons does not list it.
		GameObject[] socials = { controller.SocialLike, controller.SocialFb, controller.SocialGp, controller.SocialTw, controller.SocialText };
		for (int i = 0; i < 4; i++) Layout.Wire(socials[i], controller, "ClickSocialBtn", new[] { "Like", "Fb", "Gp", "Tw" }[i]);
		foreach (GameObject go in socials) go.transform.SetParent(controller.SocialWrapper.transform);
		foreach (GameObject go in new[] { controller.AvailableOnButton, controller.AvailableOnTitle, controller.AvailableOnDescription }) go.transform.SetParent(controller.AvailableOnWrapper.transform);
		controller.FeedbackButtonText.transform.SetParent(controller.FeedbackButton.transform);
		controller.ComingSoonBtnText.transform.SetParent(controller.ComingSoonBtn.transform);
		controller.CurrencyCount.transform.SetParent(controller.CurrencyButton.transform);
		controller.CurrencyTooltipText.transform.SetParent(controller.CurrencyTooltip.transform);
		controller.PlusOneText.transform.SetParent(controller.PlusOneWrapper.transform);
		controller.PlusOnePositioner.transform.SetParent(controller.PlusOneWrapper.transform);
		// Hiding the wrapper also hides the three objects just moved under it, and Host sees only
		// objects that are active in the hierarchy.
		controller.AvailableOnWrapper.SetActive(false);
		controller.SingleTalePromoShield.SetActive(false);
		controller.PlusOnePositioner.AddComponent<LayoutElement>();
		Wifi(controller.WifiButton.AddComponent<WifiButtonBehaviour>());

		controller.LanguageMenu.name = "LanguageWrapper";
		// Fill makes the language menu's placeholders, CurrentButton and LanguageShield among
		// them, as children of LanguageWrapper.
		LanguageMenu languages = Layout.Fill(controller.LanguageMenu.AddComponent<LanguageMenu>());
		languages.ButtonPrefab = Prefabs.LanguageButton;
		LanguageButton current = Layout.Fill(languages.CurrentButton.AddComponent<LanguageButton>());
		Layout.Wire(current.gameObject, current, "ClickMe");
		languages.LanguageShield.SetActive(false);

		ParentsArea(canvas, controller.gameObject);
		Parrot(canvas);
		// These are looked up by name after Parrot(canvas) has run, so layers it adds under these
		// names can be found.
		controller.ParrotWrappers = new[] { GameObject.Find("ParrotLayerBottom"), GameObject.Find("ParrotLayerTop") };
	}

	/// <summary>The wifi button, hidden until offline, with its tooltip (and the tooltip's text) hidden.</summary>
	static GameObject Wifi(WifiButtonBehaviour wifi)
	{
		// Fill runs first so that Tooltip and TooltipText exist before the text is moved under the
		// tooltip.
		Layout.Wire(Layout.Fill(wifi).gameObject, wifi, "Click");
		wifi.TooltipText.transform.SetParent(wifi.Tooltip.transform);
		wifi.Tooltip.SetActive(false);
		wifi.gameObject.SetActive(false);
		return wifi.gameObject;
	}
}

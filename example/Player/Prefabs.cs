using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The prefabs the scripts instantiate, made once per start: placeholder objects carrying their
/// scripts, outside the scene until they are instantiated.
/// </summary>
public static partial class Prefabs
{
	public static GameObject TalesPage, TaleButton, TaleButtonKidoz, TalesBullet, LanguageButton, Lipsync, Reporter, IAPAgent, IAPListener, Games;
	public static List<GameObject> Popups;

	public static void Make()
	{
		TalesPage = Layout.Prefab("TalesPage");
		TaleButton = MakeTaleButton();
		// The Kidoz tile sits among the tale buttons of a page and carries their script, which it turns off.
		TaleButtonKidoz = Layout.Prefab<KidozButtonBehaviour>("TaleButtonKidoz").gameObject;
		TaleButtonKidoz.tag = "TaleButton";
		TaleButtonKidoz.AddComponent<TaleButtonBehaviour>();
		Layout.Wire(TaleButtonKidoz, TaleButtonKidoz.GetComponent<KidozButtonBehaviour>(), "ClickMe");
		TalesBullet = Layout.Prefab<TalePageBulletControls>("TalesBullet").gameObject;
		LanguageButton language = Layout.Prefab<LanguageButton>("LanguageButton");
		Layout.Wire(language.gameObject, language, "ClickMe");
		LanguageButton = language.gameObject;
		Lipsync = MakeLipsync();
		Reporter = Layout.Prefab("Reporter");
		IAPAgent = Layout.Prefab<SmartIAPAgent>("SmartIAPAgent").gameObject;
		IAPListener = Layout.Prefab<SmartIAPListener>("SmartIAPListener").gameObject;
		Games = MakeGames();
		Popups = MakePopups();
	}

	/// <summary>A tale button: its title text, the thumbnail image TaleImage, a "new" label, the VIP timer and the hidden wifi mark.</summary>
	static GameObject MakeTaleButton()
	{
		TaleButtonBehaviour button = Layout.Prefab<TaleButtonBehaviour>("TaleButton");
		button.tag = "TaleButton";
		Layout.Make("TaleImage", button.gameObject);
		Layout.Make("TaleLabelNew", button.gameObject, "TaleLabelNew");
		Layout.Fill(button.Timer.AddComponent<VipTimer>());
		button.Wifi.SetActive(false);
		Layout.Wire(button.gameObject, button, "ClickButton");
		return button.gameObject;
	}
}

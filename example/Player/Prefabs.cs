using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The prefabs the scripts instantiate, made once per start: placeholder objects carrying their
/// scripts, outside the scene until they are instantiated.
/// </summary>
public static partial class Prefabs
{
	public static GameObject TalesPage, TaleButton, TaleButtonKidoz, TalesBullet, Lipsync, Reporter, IAPAgent, IAPListener, Games;
	public static List<GameObject> Popups;

	public static void Make()
	{
		TalesPage = Layout.Prefab("TalesPage");
		TaleButton = Layout.Prefab<TaleButtonBehaviour>("TaleButton").gameObject;
		TaleButton.tag = "TaleButton";
		TaleButtonKidoz = Layout.Prefab<KidozButtonBehaviour>("TaleButtonKidoz").gameObject;
		TalesBullet = Layout.Prefab<TalePageBulletControls>("TalesBullet").gameObject;
		Lipsync = Layout.Prefab<Lipsync>("Lipsync").gameObject;
		Reporter = Layout.Prefab("Reporter");
		IAPAgent = Layout.Prefab<SmartIAPAgent>("SmartIAPAgent").gameObject;
		IAPListener = Layout.Prefab<SmartIAPListener>("SmartIAPListener").gameObject;
		Games = MakeGames();
		Popups = MakePopups();
	}
}

using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The scenes the game loads by name, laid out with placeholder objects. Each holds what every
/// scene has (the app master, camera, canvases and the scene loader with its curtain, loading bar,
/// popup shield and parental gate) and its own controller tagged ScriptController.
/// </summary>
public static partial class Scenes
{
	public static void Register()
	{
		Prefabs.Make();
		Engine.Scenes["singleTale"] = SingleTale;
		Engine.Scenes["mainMenu"] = MainMenu;
		Engine.Scenes["talePlayer"] = TalePlayer;
		Engine.Scenes["characterHouse"] = CharacterHouse;
	}

	/// <summary>The parts every scene has; returns the scene canvas.</summary>
	static GameObject Common()
	{
		AppMaster master = Layout.Make("AppMaster").AddComponent<AppMaster>();
		master.TalesPage = Prefabs.TalesPage;
		master.TaleButton = Prefabs.TaleButton;
		master.TaleButtonKidoz = Prefabs.TaleButtonKidoz;
		master.TalesBullet = Prefabs.TalesBullet;
		master.LipsyncPrefab = Prefabs.Lipsync;
		master.Reporter = Prefabs.Reporter;
		master.PopupsList = new List<GameObject>(Prefabs.Popups);
		master.IAPAgent = Prefabs.IAPAgent;
		master.IAPListener = Prefabs.IAPListener;
		Layout.Fill(master);

		Layout.Make("NativeGCMListener").AddComponent<NativeGCMListener>();
		Layout.Make("NativeNotificationListener").AddComponent<NativeNotificationListener>();
		Layout.Make("Camera").AddComponent<Camera>();
		GameObject sceneCanvas = Layout.Make("SceneCanvas", null, "SceneCanvas");
		sceneCanvas.AddComponent<GraphicRaycaster>();
		GameObject curtainCanvas = Layout.Make("CurtainCanvas", null, "CurtainCanvas");
		curtainCanvas.AddComponent<GraphicRaycaster>();

		SceneLoader loader = Layout.Make("SceneLoader", curtainCanvas).AddComponent<SceneLoader>();
		loader.SceneLoaderCanvas = curtainCanvas;
		curtainCanvas.AddComponent<Canvas>();
		loader.background = Layout.Make("Curtain", loader.gameObject);
		loader.background.GetComponent<Animator>().runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>("Curtain");
		loader.background.AddComponent<CurtainAnimationsBehaviour>();
		loader.percentBarWrapper = Layout.Make("percentBarWrapper", loader.gameObject);
		loader.percentBar = Layout.Make("percentBar", loader.percentBarWrapper);
		loader.percentBar.AddComponent<LoadingBarBehaviour>();
		loader.percentBar.GetComponent<RectTransform>().sizeDelta = new Vector2(0, 44);
		loader.protipsContainer = Layout.Make("protipsContainer", loader.gameObject);
		Layout.Make("ProtipText", loader.protipsContainer);
		loader.ProtipsTextContainer = Layout.Make("ProtipsTextContainer", loader.protipsContainer);
		loader.ProtipsLogoContainer = Layout.Make("ProtipsLogoContainer", loader.protipsContainer);
		loader.PopupShield = Layout.Make("PopupShield", loader.gameObject, null, false);
		Layout.Wire(loader.PopupShield, loader, "ClosePopup");
		loader.GateShield = Layout.Make("GateShield", loader.gameObject, null, false);
		ParentalGate gate = Layout.Make("GatePopup", loader.gameObject, null, false).AddComponent<ParentalGate>();
		gate.TryAgainContainer = Layout.Make("TryAgainContainer", gate.gameObject);
		gate.TryAgain = Layout.Make("TryAgain", gate.TryAgainContainer);
		loader.GatePopup = Layout.Fill(gate).gameObject;
		Layout.Wire(gate.Triangle, gate, "ClickTriangle");
		Layout.Wire(gate.Circle, gate, "ClickCircle");
		Layout.Wire(gate.Square, gate, "ClickSquare");
		Layout.Fill(loader);
		return sceneCanvas;
	}

	/// <summary>The scene's controller on "Script Controller", its unset fields filled under the canvas.</summary>
	static T Controller<T>(GameObject canvas) where T : Component, new()
	{
		T controller = Layout.Make("Script Controller", null, "ScriptController").AddComponent<T>();
		foreach (System.Reflection.FieldInfo field in typeof(T).GetFields())
		{
			if (field.FieldType == typeof(GameObject) && (GameObject)field.GetValue(controller) == null) field.SetValue(controller, Layout.Make(field.Name, canvas));
		}
		return Layout.Fill(controller);
	}

	/// <summary>The parrot and its layers.</summary>
	static void Parrot(GameObject canvas)
	{
		Layout.Make("ParrotLayerBottom", canvas);
		GameObject parrot = Layout.Make("Parrot", canvas);
		parrot.AddComponent<ParrotAnimationBehaviour>();
		Layout.Wire(parrot, parrot.GetComponent<ParrotAnimationBehaviour>(), "ClickMe");
		Layout.Make("ParrotLayerTop", canvas);
	}

	static void SingleTale()
	{
		GameObject canvas = Common();
		Controller_singleTale controller = Layout.Make("Script Controller", null, "ScriptController").AddComponent<Controller_singleTale>();
		controller.GamesPrefab = Prefabs.Games;
		controller.MainMenuCanvas = canvas;
		// Active: on a return to the landing, Init finds it by name for the games wrapper before Start shows it.
		controller.SingleTaleControls = Layout.Make("SingleTaleControls", canvas);
		foreach (string name in new[] { "SingleTalePlay", "SingleTaleGamePuzzle", "SingleTaleGameMix", "SingleTaleTitle" })
		{
			typeof(Controller_singleTale).GetField(name).SetValue(controller, Layout.Make(name, controller.SingleTaleControls));
		}
		Layout.Wire(controller.SingleTalePlay, controller, "PlayTheTale");
		Layout.Make("MainMenuBgr", canvas).AddComponent<SpriteRenderer>();
		// Config.Init moves these aside in lipsync mode in whichever scene comes first.
		Layout.Make("TaleListMask", canvas);
		Layout.Make("ParentsButton", canvas);
		Parrot(canvas);
	}
}

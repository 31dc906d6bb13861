/*
 * Builds the tale player scene. A separate Script Controller object carries the controller, and
 * its fields are set to placeholders named as the fields, some by reflection on those names. Fill
 * then makes the remaining placeholders under the controller's own object. Buttons are wired last,
 * since Wire needs the Button on the objects the fields already hold.
 */
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	/// <summary>
	/// The tale player: the slide container, subtitles, the bottom bar with its slider and toggles,
	/// the swipe buttons, back, the preloader and the two tooltips. A tap on the container shows
	/// the controls; each slide is a copy of the Slide prefab.
	/// </summary>
	static void TalePlayer()
	{
		GameObject canvas = Common();
		GameObject player = Layout.Make("TalePlayerCanvas", canvas);
		Controller_talePlayer controller = Layout.Make("Script Controller", null, "ScriptController").AddComponent<Controller_talePlayer>();
		controller.talePlayerCanvas = player;
		controller.thePrefab = Layout.Prefab("Slide");
		controller.container = Layout.Make("container", player);
		controller.TaleTextWrapper = Layout.Make("TaleTextWrapper", player);
		controller.TaleText = Layout.Make("TaleText", controller.TaleTextWrapper);
		controller.Preloader = Layout.Make("Preloader", player, null, false);
		controller.BottomBar = Layout.Make("BottomBar", player);
		controller.slider = Layout.Make("slider", controller.BottomBar);
		controller.slider.AddComponent<Slider>();
		controller.BackButton = Layout.Make("BackButton", player);
		foreach (string name in new[] { "PlayButton", "SoundButton", "SubsButton", "SwipeControlsButton" })
		{
			// Each name must be a public field of Controller_talePlayer; otherwise GetField
			// returns null and the SetValue call throws.
			typeof(Controller_talePlayer).GetField(name).SetValue(controller, Layout.Make(name, controller.BottomBar));
		}
		controller.PrevSlideButton = Layout.Make("PrevSlideButton", player);
		controller.NextSlideButton = Layout.Make("NextSlideButton", player);
		foreach (string tooltip in new[] { "Subtitles", "Swipe" })
		{
			// For Subtitles this makes a hidden SubtitlesTooltip that holds SubtitlesTTTitle and
			// SubtitlesTTDescription.
			GameObject go = Layout.Make(tooltip + "Tooltip", player, null, false);
			go.AddComponent<PlayerTooltip>();
			typeof(Controller_talePlayer).GetField(tooltip + "Tooltip").SetValue(controller, go);
			typeof(Controller_talePlayer).GetField(tooltip + "TTTitle").SetValue(controller, Layout.Make(tooltip + "TTTitle", go));
			typeof(Controller_talePlayer).GetField(tooltip + "TTDescription").SetValue(controller, Layout.Make(tooltip + "TTDescription", go));
		}
		// Fill only fills fields that are still unset, so the placeholders set above keep their
		// parents.
		Layout.Fill(controller);

		// A tap on the container calls ShowTaleControls with 5.
		Layout.Wire(controller.container, controller, "ShowTaleControls", 5f);
		Layout.Wire(controller.PlayButton, controller, "pauseUnpause", true);
		Layout.Wire(controller.SoundButton, controller, "soundOnOff");
		Layout.Wire(controller.SubsButton, controller, "subsOnOff");
		Layout.Wire(controller.SwipeControlsButton, controller, "SwipeOnOff");
		// The argument is the step: -1 here and 1 on the next-slide button.
		Layout.Wire(controller.PrevSlideButton, controller, "JumpSlidesViaButtons", -1);
		Layout.Wire(controller.NextSlideButton, controller, "JumpSlidesViaButtons", 1);
		Layout.Wire(controller.BackButton, controller, "backButtonPressed");
	}
}

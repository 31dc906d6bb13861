/*
 * Builds a ParentalGate by hand, without a scene, and advances the engine directly. It checks that
 * a wrong tap marks that shape red, locks the buttons and restarts, and that the right order runs
 * the callback after a delay.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ParentalGateTests
{
	[Fact]
	public void TheShapesInTheShownOrderRunTheCallbackAndAWrongTapStartsOver()
	{
		// AppMaster.Config and Instance are static and are set anew here, so earlier values are
		// cleared first.
		Host.ResetStatics();
		AppMaster.Config = new GameObject("AppMaster").AddComponent<Config>();
		AppMaster.Instance = AppMaster.Config.gameObject.AddComponent<AppMaster>();
		SceneLoader loader = new GameObject("SceneLoader").AddComponent<SceneLoader>();
		loader.GateShield = new GameObject("GateShield");
		GameObject gate = new GameObject("GatePopup");
		ParentalGate parentalGate = gate.AddComponent<ParentalGate>();
		// Each field the gate reads gets an object carrying Text, Image and Button, set by
		// reflection under the field's own name.
		foreach (string field in new[] { "Title", "TaskOrder", "TryAgain", "TryAgainContainer", "HeadText", "Triangle", "Circle", "Square" })
		{
			GameObject part = new GameObject(field);
			part.AddComponent<Text>();
			part.AddComponent<Image>();
			part.AddComponent<Button>();
			typeof(ParentalGate).GetField(field).SetValue(parentalGate, part);
		}
		int calls = 0;
		parentalGate.ShowGate(() => calls++, false);

		// The second shape of the order is tapped first, out of order. Its field name is the
		// figure with its first letter upper-cased.
		string wrong = Order(parentalGate)[1];
		Image shape = ((GameObject)typeof(ParentalGate).GetField(char.ToUpper(wrong[0]) + wrong.Substring(1)).GetValue(parentalGate)).GetComponent<Image>();
		Tap(parentalGate, wrong);
		Assert.True(parentalGate.TryAgainContainer.activeSelf);
		Assert.Equal(new Color(1f, 6 / 255f, 6 / 255f), shape.color);
		Assert.False(parentalGate.Triangle.GetComponent<Button>().interactable);
		Step(1.1f);
		Assert.True(parentalGate.Triangle.GetComponent<Button>().interactable);
		Assert.Equal(Color.white, shape.color);

		foreach (string figure in Order(parentalGate)) Tap(parentalGate, figure);
		Assert.Equal(0, calls);
		// The callback runs only after the delay, and the popup is then hidden.
		Step(1.1f);
		Assert.Equal(1, calls);
		Assert.False(gate.activeSelf);
	}

	static List<string> Order(ParentalGate gate)
	{
		// Figures is private, so it is read by reflection; ToList returns a copy.
		return ((List<string>)typeof(ParentalGate).GetField("Figures", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(gate)).ToList();
	}

	static void Tap(ParentalGate gate, string figure)
	{
		if (figure == "triangle") gate.ClickTriangle();
		else if (figure == "square") gate.ClickSquare();
		else gate.ClickCircle();
	}

	static void Step(float seconds)
	{
		for (float t = 0; t < seconds; t += 0.1f) Engine.Step(0.1f);
	}
}

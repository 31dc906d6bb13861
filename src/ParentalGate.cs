/*
 * Runs a gate where the three shapes must be tapped in a randomly shuffled order that is spelled
 * out in TaskOrder. ShowGate stores the callback, sets the texts and reshuffles. Each click is
 * checked against the next expected figure: a correct one turns green, while a wrong one turns
 * red, locks the buttons and reshuffles after one second. After the third correct tap, Success
 * runs a second later, invokes the callback, hides the gate and calls AppMaster.Instance.HideGate.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;

using UnityEngine;
using UnityEngine.UI;

using Random = UnityEngine.Random;

public class ParentalGate : MonoBehaviour
{
	public GameObject Title;
	public GameObject TaskOrder;
	public GameObject TryAgain;
	public GameObject TryAgainContainer;
	public GameObject HeadText;

	public GameObject Triangle;
	public GameObject Circle;
	public GameObject Square;

	Color RedColor = new Color(255/255f, 6/255f, 6/255f);
	Color GreenColor = new Color(176/255f, 226/255f, 36/255f);
	Color DefaultColor = new Color(1f, 1f, 1f);
	

	Action GateCallback;

	/// <summary>
	/// Figures is the expected order and ClickedFigures holds the correct taps so far, so its Count
	/// indexes the next expected figure.
	/// </summary>
	List<string> Figures = new List<string>{"triangle", "square", "circle"};
	List<string> ClickedFigures = new List<string>();

	// Use this for initialization
	void Start()
	{
	}

	public void ClickTriangle()
	{
		ClickFigure("triangle");
	}

	public void ClickCircle()
	{
		ClickFigure("circle");
	}

	public void ClickSquare()
	{
		ClickFigure("square");
	}

	void ClickFigure(string WhichFigure)
	{
		// Each tapped button is disabled at once, so one figure cannot be counted twice.
		SetButtonEnabled(WhichFigure, false);
		if(Figures[ClickedFigures.Count] == WhichFigure) {
			TryAgainContainer.SetActive(false);
			if(WhichFigure == "triangle")
				Triangle.GetComponent<Image>().color = GreenColor;
			else if(WhichFigure == "square")
				Square.GetComponent<Image>().color = GreenColor;
			else
				Circle.GetComponent<Image>().color = GreenColor;
			ClickedFigures.Add(WhichFigure);	
			if(ClickedFigures.Count == 3) {
				// The one-second delay leaves the last green shape visible before the callback
				// runs.
				Invoke("Success", 1f);
			}
		} else {
			if(WhichFigure == "triangle")
				Triangle.GetComponent<Image>().color = RedColor;
			else if(WhichFigure == "square")
				Square.GetComponent<Image>().color = RedColor;
			else
				Circle.GetComponent<Image>().color = RedColor;

			SetAllButtonsEnabled(false);
			TryAgainContainer.SetActive(true);
			Invoke("ResetGateTask", 1f);
		}
	}

	void SetAllButtonsEnabled(bool Enabled)
	{
		SetButtonEnabled("triangle", Enabled);
		SetButtonEnabled("square", Enabled);
		SetButtonEnabled("circle", Enabled);
	}

	void SetButtonEnabled(string WhichFigure, bool Enabled)
	{
		if(WhichFigure == "triangle") 
			Triangle.GetComponent<Button>().interactable = Enabled;
		else if(WhichFigure == "square")
			Square.GetComponent<Button>().interactable = Enabled;
		else
			Circle.GetComponent<Button>().interactable = Enabled;
	}

	void ResetColors()
	{
		Triangle.GetComponent<Image>().color = DefaultColor;
		Circle.GetComponent<Image>().color = DefaultColor;
		Square.GetComponent<Image>().color = DefaultColor;
	}

	public void ResetGateTask()
	{
		ResetColors();
		SetAllButtonsEnabled(true);

		ClickedFigures = new List<string>();
		
		// This is a Fisher–Yates shuffle: position i swaps with a random index from i to the end,
		// since Random.Range's int upper bound is exclusive, so each of the six orders can come
		// up.
		for (int i = 0; i < Figures.Count; i++) {
			var temp = Figures[i];
			var randomIndex = Random.Range(i, Figures.Count);
			Figures[i] = Figures[randomIndex];
			Figures[randomIndex] = temp;
		}

		string GateTask = string.Empty;
		
		int Counter = 0;
		foreach (string Figure in Figures) {
			// Names come from config per figure and are joined with commas, so three names A, B
			// and C give "A, B, C".
			GateTask = GateTask + (Counter == 0 ? string.Empty : ", ") + AppMaster.Config.Text("figure_gate_figure_" + Figure);
			Counter++;
		}
			
		TaskOrder.GetComponent<Text>().text = GateTask;
	}

	public void ShowGate(Action Callback, bool Payment)
	{
		GateCallback = Callback;
		SetTexts(Payment);
			
		gameObject.SetActive(true);
	}

	public void Success()
	{
		// The callback runs before the gate is hidden and the stored callback cleared.
		GateCallback();
		this.gameObject.SetActive(false);
		GateCallback = null;
		AppMaster.Instance.HideGate();
    }

    public void SetTexts(bool Payment)
	{
		TryAgain.GetComponent<Text>().text = AppMaster.Config.Text("figure_gate_try_again");

		if(Payment) {
			Title.GetComponent<Text>().text = AppMaster.Config.Text("figure_gate_title"); 
			HeadText.GetComponent<Text>().text = AppMaster.Config.Text("figure_gate_subtitle");
		} else {
			Title.GetComponent<Text>().text = AppMaster.Config.Text("parents_popup_title"); 
			HeadText.GetComponent<Text>().text = AppMaster.Config.Text("parents_popup_text_main"); 
		}

		TryAgainContainer.SetActive(false);
		ResetGateTask();
	}

}

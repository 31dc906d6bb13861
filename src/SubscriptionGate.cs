/*
 * Runs a three-figure ordering puzzle that gates the subscription popup: the player must press the
 * triangle, square and circle buttons in the order shown in TaskOrder. SetTexts fills the labels
 * and calls ResetGateTask, which shuffles Figures, clears progress, restores grey colors and
 * re-enables the buttons. Each click goes through ClickFigure. A correct figure turns green, while
 * a wrong one turns red, locks every button and schedules a reset after one second. Three correct
 * clicks schedule Success, which calls GateSuccess on the popup.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class SubscriptionGate : MonoBehaviour 
{
	public GameObject SubscriptionPopupGO;
	public GameObject Title;
	public GameObject Subtitle;
	public GameObject TaskText;
	public GameObject TaskOrder;
	public GameObject TryAgain;
	public GameObject Triangle;
	public GameObject Circle;
	public GameObject Square;
	
	private Color RedColor = new Color(0.91764706f, 0.35294119f, 0.35294119f);
	private Color GreenColor = new Color(0.32156864f, 0.85882354f, 0.39215687f);
	private Color DefaultColor = new Color(0.7294118f, 0.7294118f, 0.7294118f);
	
	/// <summary>
	/// Required click order: the figure at index i is the one expected as the i-th correct click,
	/// reshuffled in place on every reset.
	/// </summary>
	private List<string> Figures = new List<string>{"triangle", "square", "circle"};
	// Current order of figures to click
	private List<string> ClickedFigures = new List<string>();

	// Use this for initialization
	void Start () 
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
	
	/// <summary>
	/// The clicked button is disabled first, so no figure can be counted twice, and after three
	/// correct clicks all are disabled, which keeps ClickedFigures.Count below 3 when indexing
	/// Figures.
	/// </summary>
	private void ClickFigure(string WhichFigure)
	{
		// Whichever button was clicked, make it no longer clickable
		SetButtonEnabled(WhichFigure, false);

		// They got it right!
		if (Figures[ClickedFigures.Count] == WhichFigure)
		{
			TryAgain.SetActive(false);
		
			// Make it green and add it to the clicked figures
			if (WhichFigure == "triangle")
			{
				Triangle.GetComponent<Image>().color = GreenColor;
			}
			else if (WhichFigure == "square")
			{
				Square.GetComponent<Image>().color = GreenColor;
			}
			else
			{
				Circle.GetComponent<Image>().color = GreenColor;
			}

			// Adding advances the expected index, so the next click is compared with the next
			// entry of Figures.
			ClickedFigures.Add(WhichFigure);
			
			// Check for success
			if (ClickedFigures.Count == 3)
			{
				// They've succeeded
				Invoke("Success", 1f);
			}
		}
		// Uh oh, wrong button
		else
		{
			// Make it red
			if (WhichFigure == "triangle")
			{
				Triangle.GetComponent<Image>().color = RedColor;
			}
			else if (WhichFigure == "square")
			{
				Square.GetComponent<Image>().color = RedColor;
			}
			else
			{
				Circle.GetComponent<Image>().color = RedColor;
			}
			
			// Make it impossible to keep clicking
			SetAllButtonsEnabled(false);
			TryAgain.SetActive(true);
					
			// A wrong click discards partial progress; the reset reshuffles, so the player gets a
			// new order rather than a retry of the same one.
			Invoke("ResetGateTask", 1f);
		}
	}
	
	private void SetAllButtonsEnabled(bool Enabled)
	{
		SetButtonEnabled("triangle", Enabled);
		SetButtonEnabled("square", Enabled);
		SetButtonEnabled("circle", Enabled);
	}
	
	private void SetButtonEnabled(string WhichFigure, bool Enabled)
	{
		// Any name other than triangle or square falls through to the circle button.
		if (WhichFigure == "triangle")
		{
			Triangle.GetComponent<Button>().interactable = Enabled;
		}
		else if (WhichFigure == "square")
		{
			Square.GetComponent<Button>().interactable = Enabled;
		}
		else
		{
			Circle.GetComponent<Button>().interactable = Enabled;
		}
	}
	
	private void ResetColors()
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
		
		// Shuffle them
		for (int i = 0; i < Figures.Count; i++)
		{
			string tmp = Figures[i];
			// The integer Random.Range excludes its upper bound, so rnd lies in [i, Count): at i =
			// 0 any of the 3 slots, at i = 2 only slot 2.
			int rnd = Random.Range(i, Figures.Count);
			Figures[i] = Figures[rnd];
			Figures[rnd] = tmp;
		}
		
		// Refresh the instructions
		string FigureString = string.Empty;
		int FigureNum = 0;
		foreach (string Figure in Figures)
		{
			// Joins localized names with ", ", with no separator before the first.
			FigureString += (FigureNum == 0 ? string.Empty : ", ") + AppMaster.Config.Text("figure_gate_figure_" + Figure);
			FigureNum++;
		}
		
		TaskOrder.GetComponent<Text>().text = FigureString;
	}
	
	public void Success()
	{
		SubscriptionPopupGO.GetComponent<SubscriptionPopup>().GateSuccess();
	}

	public void SetTexts()
	{
		Title.GetComponent<Text>().text = AppMaster.Config.Text("figure_gate_title");
		Subtitle.GetComponent<Text>().text = AppMaster.Config.Text("figure_gate_subtitle");
		TaskText.GetComponent<Text>().text = AppMaster.Config.Text("figure_gate_text");
		TryAgain.GetComponent<Text>().text = AppMaster.Config.Text("figure_gate_try_again");
		
		TryAgain.SetActive(false);
		
		// Also fill the figures and buttons
		ResetGateTask();
	}
}

/*
 * Panel bar label that is hidden while its text is empty. StartTimer makes Update show, every
 * frame, the time elapsed since the given moment, and StopTimer clears and hides it.
 */
using System;
using TMPro;
using UnityEngine;

public class PanelBarLabel : MonoBehaviour
{
	[SerializeField]
	private GameObject goLabel;
	[SerializeField]
	private TextMeshProUGUI txtLabel;
	private bool timing;
	private DateTime dtStart;
	public void ShowLabel(string value)
	{
		goLabel.SetActive(value != "");
		txtLabel.text = value;
	}
	public void StartTimer(DateTime date)
	{
		timing = true;
		dtStart = date;
	}
	public void StopTimer()
	{
		timing = false;
		ShowLabel("");
	}
	private void Update()
	{
		if(timing)
		{
			TimeSpan ts = DateTime.Now - dtStart;
			// mm is only the minutes component, so 1:02:05 elapsed shows "02:05".
			string text = ts.ToString(@"mm\:ss");
			ShowLabel(text);
		}
	}
}

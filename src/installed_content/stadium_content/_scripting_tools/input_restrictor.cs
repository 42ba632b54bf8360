/*
 * Filters what was typed into the UIInput on this object according to input_type, and writes the
 * result into the UIInput held in input.
 */
using UnityEngine;

public class input_restrictor : MonoBehaviour {
	
	public string input_type = "float";
	public UIInput input;
	public bool no_space = true;

	public void OnInput () {
		string text = transform.GetComponent<UIInput>().text;		
		switch(input_type) {
			case "ip":
				text = FilterOutAllNonNumbersIp(text);
				break;
			case "float":
				text = FilterOutAllNonNumbers(text);
				float number;
				// A lone "-" is kept so a negative number can be started; any other text that
				// fails to parse loses every minus sign, so "1-2" becomes "12".
				if (text != "-" && !float.TryParse(text, out number)) {
					text = FilterOut(new char[1]{'-'}, text);
				}
				if (no_space) {
					text = FilterOut(new char[1]{' '}, text);
				}
				break;
			case "int":
				text = FilterOutAllNonNumbersInt(text);
				int intnumber;
				if (text != "-" && !int.TryParse(text, out intnumber)) {
					text = FilterOut(new char[1]{'-'}, text);
				}
				if (no_space) {
					text = FilterOut(new char[1]{' '}, text);
				}
				break;
			case "string":
				// Strips the characters / * . , and -.
				text = FilterOut(new char[5]{'/', '*', '.', ',', '-'}, text);
				if (no_space) {
					text = FilterOut(new char[1]{' '}, text);
				}
				break;
		}
		// An unknown input_type leaves the text unchanged, but it is still written back.
		input.text = text;
	}
	
	private string FilterOut(char[] char_list, string text) {
		foreach (char ch in char_list) {
			text = text.Replace(ch.ToString(), string.Empty);
		}
		return text;
	}
	
	private string FilterOutAllNonNumbers(string text) {
		string allowed_list = "-0123456789.";
		string new_text = string.Empty;
		foreach (char ch in text) {
			if (allowed_list.Contains(ch.ToString())) new_text += ch.ToString();
		}
		
		return new_text;
	}
	
	private string FilterOutAllNonNumbersInt(string text) {
		string allowed_list = "-0123456789";
		string new_text = string.Empty;
		foreach (char ch in text) {
			if (allowed_list.Contains(ch.ToString())) new_text += ch.ToString();
		}
		
		return new_text;
	}
	
	/// <summary>
	/// Keeps the same characters as the float filter: digits, dot and minus.
	/// </summary>
	private string FilterOutAllNonNumbersIp(string text) {
		string allowed_list = "-0123456789.";
		string new_text = string.Empty;
		foreach (char ch in text) {
			if (allowed_list.Contains(ch.ToString())) new_text += ch.ToString();
		}
		
		return new_text;
	}
}

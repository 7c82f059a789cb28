/*
 * Each frame, treats any text on the Text component that it did not write itself as a localization
 * key and replaces it with that key's string for ACCOUNT.language; a language change re-translates
 * the stored key.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextLocalized : MonoBehaviour
{
	private string key;

	private string str;

	private Text text;

	private Language language;

	private void Update()
	{
		Check();
	}

	private void Check()
	{
		if (text == null)
		{
			text = GetComponent<Text>();
		}
		if (!(text != null) || (!(str != text.text) && language == ACCOUNT.language))
		{
			return;
		}
		language = ACCOUNT.language;
		if (str != text.text)
		{
			key = text.text;
		}
		str = RecordLocalization.getStringLoc(key).getString();
		text.text = str;
	}
}

/*
 * Holds one text in English and Russian under a key. Summ concatenates per language into a new
 * keyless instance, and getString picks the variant for ACCOUNT.language.
 */
using System;
using UnityEngine;

[Serializable]
public class StringLocalized
{
	public string key;

	public string en;

	public string ru;

	public static StringLocalized Summ(StringLocalized strLoc, string suff)
	{
		return new StringLocalized
		{
			en = strLoc.en + suff,
			ru = strLoc.ru + suff
		};
	}

	public static StringLocalized Summ(StringLocalized strLoc1, StringLocalized strLoc2)
	{
		return new StringLocalized
		{
			en = strLoc1.en + strLoc2.en,
			ru = strLoc1.ru + strLoc2.ru
		};
	}

	public string getString()
	{
		// Any language other than Russian falls back to English.
		string result = en;
		switch (ACCOUNT.language)
		{
		case Language.Russian:
			result = ru;
			break;
		case Language.English:
			result = en;
			break;
		}
		return result;
	}

	public string[] getStringSet()
	{
		return new string[2] { en, ru };
	}

	public override string ToString()
	{
		return "{key=" + key + ", en=" + en + ", ru=" + ru + "}";
	}
}

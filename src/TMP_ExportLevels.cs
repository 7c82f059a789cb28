/*
 * On Start, appends the id and the title, intro, finish and fail texts of every level from LEVELS,
 * in the chosen language, to a UTF-8 text file named after that language under
 * XMLStoreClass.getPath().
 */
using System.IO;
using System.Text;
using UnityEngine;

public class TMP_ExportLevels : ObjBase
{
	public Language language = Language.Russian;

	private void Start()
	{
		saveText("text-tasks-" + language.ToString() + ".txt", getTexts(language));
	}

	private string getStr(StringLocalized str, Language language)
	{
		// Returns null for a missing string or any language besides Russian and English, and
		// concatenation in getTexts prints null as empty.
		if (str == null)
		{
			return null;
		}
		if (language == Language.Russian)
		{
			return str.ru;
		}
		if (language == Language.English)
		{
			return str.en;
		}
		return null;
	}

	private string getTexts(Language language)
	{
		string text = "Levels:\n";
		foreach (RecordLevel item in LEVELS.GetLevels())
		{
			text = text + "\nid: " + item.id + "\ntitle: " + getStr(item.txt_title, language);
			text = text + "\nintro: " + getStr(item.txt_intro, language);
			text = text + "\nfinish: " + getStr(item.txt_finish, language);
			text = text + "\nfail: " + getStr(item.txt_fail, language);
			text += "\n";
		}
		return text;
	}

	private void saveText(string fileName, string text)
	{
		fileName = XMLStoreClass.getPath() + fileName;
		// Appending means a second run adds another copy to an existing file instead of replacing
		// it.
		File.AppendAllText(fileName, text, Encoding.UTF8);
	}
}

/*
 * RecordAdsData holds one ad entry: per-platform ad unit ids, the video, picture and store links,
 * a delay in minutes and a language code. RecordAds wraps an array of these entries. Both classes
 * build readable debug strings by hand. Their ToString methods use new rather than override, so
 * they run only when called through these types, and a call through an object reference gets the
 * default ToString.
 */
using System.Collections.Generic;

public class RecordAdsData
{
	public List<string> app_ids;

	public string id_Android_app_id;

	public string id_Android_banner;

	public string id_Android_interstitial;

	public string id_iOS_app_id;

	public string id_iOS_banner;

	public string id_iOS_interstitial;

	public string id_UnityAds_android;

	public string id_UnityAds_iOS;

	public string ads_id;

	public string video_url;

	public string pic_url;

	public string goto_url_ios;

	public string goto_url_android;

	public int delay_mins;

	public string language;

	/// <summary>
	/// The match is exact and case-sensitive: "ru" or "rus" give Russian and "en" or "eng" give
	/// English. "RU", null and anything else give Unknown.
	/// </summary>
	public Language GetLanguage()
	{
		switch (language)
		{
		case "ru":
		case "rus":
			return Language.Russian;
		case "en":
		case "eng":
			return Language.English;
		default:
			return Language.Unknown;
		}
	}

	public new string ToString()
	{
		string appIds = "[";
		// A null or empty list prints as "[]", and ["a", "b"] prints as "[a, b]".
		if (app_ids != null && app_ids.Count > 0)
		{
			for (int i = 0; i < app_ids.Count; i++)
			{
				if (i > 0)
				{
					appIds += ", ";
				}
				appIds += app_ids[i];
			}
		}
		appIds += "]";
		string result = "{id_Android_app_id=" + id_Android_app_id + ", id_Android_banner=" + id_Android_banner + ", id_Android_interstitial=" + id_Android_interstitial;
		result = result + ", id_iOS_app_id=" + id_iOS_app_id + ", id_iOS_banner=" + id_iOS_banner + ", id_iOS_interstitial=" + id_iOS_interstitial;
		result = result + ", id_UnityAds_android=" + id_UnityAds_android + ", id_UnityAds_iOS=" + id_UnityAds_iOS;
		result = result + ", ads_id=" + ads_id + ", app_ids=" + appIds + ", delay_mins=" + delay_mins + ", video_url=" + video_url + ", pic_url=" + pic_url + ", url_ios=" + goto_url_ios + ", url_android=" + goto_url_android;
		return result + ", language=" + language + "}";
	}
}

public class RecordAds
{
	public RecordAdsData[] ads;

	public new string ToString()
	{
		string text = "{[";
		// A null array prints as "{[null]}" and an empty one as "{[]}".
		if (ads != null)
		{
			for (int i = 0; i < ads.Length; i++)
			{
				if (i > 0)
				{
					text += ", ";
				}
				text += ads[i].ToString();
			}
		}
		else
		{
			text += "null";
		}
		return text + "]}";
	}
}

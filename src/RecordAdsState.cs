/*
 * Records an ad's id, whether it was clicked and when, as a UTC file time.
 */
using System;

public class RecordAdsState
{
	public string ads_id;

	public long date;

	public bool clicked;

	public override string ToString()
	{
		DateTime dateTime = DateTime.FromFileTimeUtc(date);
		TimeSpan timeSpan = DateTime.UtcNow - dateTime;
		// Minutes and Seconds are parts, not totals: 2 h 5 min 3 s shows mins=5, secs=3.
		return "{ads_id=" + ads_id + ", clicked=" + clicked + ", date=" + dateTime.ToString() + ", mins=" + timeSpan.Minutes + ", secs=" + timeSpan.Seconds + "}";
	}
}

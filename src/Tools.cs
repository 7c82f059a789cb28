/*
 * Static helpers for UI code: they format durations and counts into short localized strings,
 * convert points between world, viewport, canvas and screen space, find tagged objects under a
 * parent, and build a query suffix from the current time. The methods share no state. The duration
 * formatters read their unit labels through RecordLocalization on every call.
 */
using UnityEngine;
using System;
using System.Text;
using UnityEngine.EventSystems;
public class Tools
{


	/// <summary>
	/// Unit sizes in seconds. The formatters compare against them with strict greater-than, so
	/// exactly 60 s still counts as seconds and exactly 3600 s falls in the minute layout as 60:00.
	/// </summary>
	public const int minSecs = 60;
	public const int hourSecs = 3600;
	public const int daySecs = 86400;

	/// <summary>
	/// Picks a layout by size. Above a day it prints days and padded hours; above an hour, hours
	/// and padded minutes; above a minute, mm:ss; otherwise it prints whole seconds with a label.
	/// doubleDot affects only mm:ss, and longLabels affects only the labels.
	/// </summary>
	public static string SecondsToString( float timeSec, bool doubleDot = true, bool longLabels=false ){
		StringBuilder strBuild = new StringBuilder();
		string days;
		string hours;
		string mins;
		string secs;
		
		if( longLabels ){
			days = RecordLocalization.getStringLoc( "days_long_1" ).getString();
			hours = RecordLocalization.getStringLoc( "hours_long_1" ).getString();
			mins = RecordLocalization.getStringLoc( "mins_long" ).getString();
			secs = RecordLocalization.getStringLoc( "secs_long" ).getString();
		}else{
			days = RecordLocalization.getStringLoc( "days" ).getString();
			hours = RecordLocalization.getStringLoc( "hours_short" ).getString();
			mins = RecordLocalization.getStringLoc( "mins_short" ).getString();
			secs = RecordLocalization.getStringLoc( "secs" ).getString();
		}
		
		if( timeSec > hourSecs ){
			if( timeSec > daySecs ){
				// Example: 90061 s gives d = 1 and h = floor(25.02 - 24) = 1. The output is 1, the
				// day label, a space, 01 and the hour label, and anything below an hour is
				// dropped.
				int d = Mathf.FloorToInt( timeSec / daySecs );
				int h = Mathf.FloorToInt( timeSec/hourSecs - d*24 );
				
				if( longLabels ){
					// Long labels pick a plural form from the last digit: 0 or 5-9 use form 3, 2-4
					// use form 2, 1 keeps form 1 set above. 11 to 14 use form 3.
					int dd = d%100 > 10 && d%100 < 15 ? 0 : d%10;
					int dh = h%100 > 10 && h%100 < 15 ? 0 : h%10;
					if( dd == 0 ) days = RecordLocalization.getStringLoc( "days_long_3" ).getString();
					else if( dd > 1 && dd < 5 ) days = RecordLocalization.getStringLoc( "days_long_2" ).getString();
					else if( dd >= 5 ) days = RecordLocalization.getStringLoc( "days_long_3" ).getString();

					if( dh == 0 ) hours = RecordLocalization.getStringLoc( "hours_long_3" ).getString();
					else if( dh > 1 && dh < 5 ) hours = RecordLocalization.getStringLoc( "hours_long_2" ).getString();
					else if( dh >= 5 ) hours = RecordLocalization.getStringLoc( "hours_long_3" ).getString();
				}
				
				strBuild.Append( d.ToString() );
				strBuild.Append( days );

				strBuild.Append( " " );
				
				if( h < 10 ) strBuild.Append( "0" );
				strBuild.Append( h.ToString() );
				strBuild.Append( hours );
			} else {
				int h = Mathf.FloorToInt( timeSec/hourSecs );
				// Example: 3725 s gives h = 1 and m = floor(62.08 - 60) = 2. The output is 1, the
				// hour label, a space and 02 with the minute label, and leftover seconds are
				// dropped.
				int m = Mathf.FloorToInt( timeSec/minSecs - h*60 );
				
				if( longLabels ){
					int dh = h%100 > 10 && h%100 < 15 ? 0 : h%10;
					if( dh == 0 ) hours = RecordLocalization.getStringLoc( "hours_long_3" ).getString();
					else if( dh > 1 && dh < 5 ) hours = RecordLocalization.getStringLoc( "hours_long_2" ).getString();
					else if( dh >= 5 ) hours = RecordLocalization.getStringLoc( "hours_long_3" ).getString();
				}
				
				strBuild.Append( h.ToString() );
				strBuild.Append( hours );
				strBuild.Append( " " );

				if( m < 10 ) strBuild.Append( "0" );
				strBuild.Append( m.ToString() );
				strBuild.Append( mins );
			}
		} else if( timeSec > minSecs ){
			// Seconds round up before the minutes are taken, so 119.5 s is shown as "02:00".
			int t = Mathf.CeilToInt( timeSec );
			int m = t/minSecs;
			int s = t - m*minSecs;
			
			strBuild.Append( string.Format( "{0:D2}", m ) );
			
			if( doubleDot ) strBuild.Append( ":" );
			else strBuild.Append( " " );

			strBuild.Append( string.Format("{0:D2}", s));
		} else {
			// Rounds up, so 0.2 s shows as 1 and 59.5 s as 60. Negative input also lands in this
			// branch.
			strBuild.Append( Mathf.CeilToInt( timeSec ).ToString() );
			strBuild.Append( " ");
			
			strBuild.Append( secs );
		}
		
		return strBuild.ToString();
	}
	
	/// <summary>
	/// Splits a duration into two fields. Above a day, part1 holds the full days-and-hours text and
	/// part2 is null. Above an hour the parts are hours and padded minutes, and above a minute they
	/// are padded minutes and seconds. Otherwise the parts are "00" and the rounded-up seconds.
	/// </summary>
	public static void SecondsToString( float timeSec, out string part1, out string part2 ){
		if( timeSec > hourSecs ){
			if( timeSec > daySecs ){
				int d = Mathf.FloorToInt( timeSec / daySecs );
				int h = Mathf.FloorToInt( timeSec/hourSecs - d*24 );
				
				string days = RecordLocalization.getStringLoc( "days" ).getString();
				string hours = RecordLocalization.getStringLoc( "hours_short" ).getString();
				StringBuilder strBuild = new StringBuilder();
				
				strBuild.Append( d.ToString() );
				strBuild.Append( days );
				
				strBuild.Append( " " );
				
				if( h < 10 ) strBuild.Append( "0" );
				strBuild.Append( h.ToString() );
				strBuild.Append( hours );

				part1 = strBuild.ToString();
				part2 = null;
			} else {
				int h = Mathf.FloorToInt( timeSec/hourSecs );
				int m = Mathf.FloorToInt( timeSec/minSecs - h*60 );
				
				part1 = h.ToString();
				part2 = m.ToString("00");
			}
		} else if( timeSec > minSecs ){
			int t = Mathf.CeilToInt( timeSec );
			int m = t/minSecs;
			int s = t - m*minSecs;
			
			part1 = m.ToString("00");
			part2 = s.ToString("00");
		}else{
			part1 = "00";
			part2 = Mathf.CeilToInt( timeSec ).ToString("00");
		}
	}

	/// <summary>
	/// Cuts the decimal text of f, without rounding, so the digits before and after the point total
	/// count, then appends sfx. Example: 12.345 with count 3 keeps one fraction digit and gives
	/// 12.3. A whole part of count or more digits loses its fraction entirely.
	/// </summary>
	private static string FloatToString( float f, int count, string sfx ){
		StringBuilder sb = new StringBuilder();
		string str = f.ToString();
		if( str.Length <= count+1 ){
			sb.Append( str );
		}else{
			string[] strX = str.Split('.');
			if( strX[0].Length >= count ){
				sb.Append( strX[0] );
			}else{
				int l = count-strX[0].Length;
				if( strX[1].Length > l ){
					strX[1] = strX[1].Remove( l );
				}
				sb.Append( strX[0] );
				sb.Append( "." );
				sb.Append( strX[1] );
			}
		}
		sb.Append( sfx );
		return sb.ToString();
	}
	
	/// <summary>
	/// Values from 10000 up are shown in thousands or millions, truncated to three digits: 15000
	/// gives 15K, 1234567 gives 1.23M and 999999 gives 999K. Smaller values, negatives included,
	/// are printed in full.
	/// </summary>
	public static string IntToString( int val ){
		if( val >= 10000 ){
			if( val >= 1000000 ) return FloatToString( val/1000000f, 3, "M" );
			else return FloatToString( val/1000f, 3, "K" );
		}else{
			return val.ToString();
		}
	}
	
	/// <summary>
	/// Maps a world point through the main camera's 0-to-1 viewport onto a canvas whose origin is
	/// its centre. Example: on a 1920-wide canvas, viewport x 0.75 gives 1440 - 960 = 480.
	/// </summary>
	public static Vector2 PosInCanvas( RectTransform rectTrans, Vector3 posInWorld ){
		Vector3 viewportPoint = Camera.main.WorldToViewportPoint( posInWorld );
		return new Vector2( 
			viewportPoint.x * rectTrans.sizeDelta.x - rectTrans.sizeDelta.x*0.5f,
			viewportPoint.y * rectTrans.sizeDelta.y - rectTrans.sizeDelta.y*0.5f
		);
	}
	
	public static Vector2 PosInScreen( RectTransform rectTrans, Vector2 posInCanvas ){
		return new Vector2(
			posInCanvas.x*Screen.width/rectTrans.sizeDelta.x,
			posInCanvas.y*Screen.height/rectTrans.sizeDelta.y
		);
	}



	public static Vector2 PosInScreen( GameObject objInCanvas ){
		RectTransform rectTrans = objInCanvas.GetComponentInParent<Canvas>().GetComponent< RectTransform >();
		return PosInScreen( rectTrans, (Vector2)objInCanvas.transform.position );
	}
	
	public static Vector3 PosInWorld( GameObject objInCanvas ){
		Vector2 posScreen = PosInScreen( objInCanvas );
		return Camera.main.ScreenToWorldPoint( posScreen );
	}

	//-----------------------------//

	private static bool HasParent( Transform obj, Transform parent ){
		// Walks up the whole ancestor chain, so parent matches at any depth. With a null parent
		// every object matches, because each chain ends in a null parent.
		if( obj.transform.parent == parent ) return true;
		else if( obj.transform.parent != null ) return HasParent( obj.transform.parent, parent );
		return false;
	}

	/// <summary>
	/// Returns the first tagged object, in the order FindGameObjectsWithTag gives, that lies
	/// anywhere below parent. Returns null when none does.
	/// </summary>
	public static Transform FindObjectWithTag( Transform parent, string tag ){
		GameObject[] objs = GameObject.FindGameObjectsWithTag( tag );
		if( objs != null && objs.Length > 0 ){
			foreach( GameObject obj in objs ){
				if( obj != null && HasParent( obj.transform, parent ) ){
					return obj.transform;
				}
			}
		}
		return null;
	}

	//-----------------------------//

	public static string DefaultURLSfx(){
		TimeSpan tmspn = DateTime.UtcNow - new DateTime( 2019, 1, 1 );
		return "?p=" + Mathf.Round((float)tmspn.TotalMinutes).ToString();
	}
}

/*
 * Fetches the current time from a server once at Start and stores the resulting day number,
 * encrypted, for the daily bonus.
 */
using UnityEngine;
using System.Collections;
using System;

public class TimeManager : MonoBehaviour {
	public static TimeManager _timeManager;

	void Start () {
		_timeManager = this;
		StartCoroutine(GetServerTime(ProcessRecievedTime));
	}

	IEnumerator GetServerTime(System.Action<string> action) {
		// The TIME_SERVER_URL environment variable, when set, takes the place of the built-in
		// address.
		WWW www = new WWW(Environment.GetEnvironmentVariable("TIME_SERVER_URL") ?? "http://203.0.113.10/~gameserver/gettime.php");
		yield return www;
		if (www.error != null) {
			Debug.LogError("Daily bonus process: TIME REQUEST FAIL. ERROR: " + www.error);
		} else {
			action(www.text);
		}
	}

	void ProcessRecievedTime (string recievedTime) {
		float ctime = 0;	
		float.TryParse (recievedTime, out ctime);
		
		// A reply that fails to parse, or parses to 0, is logged and nothing is stored.
		if (ctime == 0) { //print error
			Debug.LogError("Daily bonus process: RECIEVED TIME PARSE FAIL. SOURCE: " + recievedTime);
			return;
		}
		
		// The reply is read as seconds and divided by 86400, the number of seconds in a day, so
		// 172800 becomes day 2.
		float thisAppRunDayF = Mathf.Floor (ctime / 86400);
		
		// The day is encrypted with DailyBonusManager.dateFormat as the key, so reading it back
		// needs that same key.
		PlayerPrefs.SetString (DailyBonusManager.thisLaunchedDayKey, Assets.Scripts.Common.B64X.Encrypt (thisAppRunDayF.ToString () + "", DailyBonusManager.dateFormat));
		PlayerPrefs.Save ();
	}
}

/*
 * Sends "statsUpdate" custom analytics events with playtime, death count, act and position, screen
 * resolution and platform. The static TrackPlayerDeath sends one per recorded death, and each
 * scene instance also sends them on a repeating timer. Both paths read PatientManager.instance and
 * share the static death counter.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Analytics;

public class AnalyticsMachine : MonoBehaviour
{
	/// <summary>
	/// Static, so it counts deaths from every caller and is read by both event builders.
	/// </summary>
	public static int playerDeaths = 0;
	
	void Start ()
	{
		// The first report is sent 60 seconds after Start and then every 320 seconds.
		InvokeRepeating("UpdateAnalytics", 60, 320);
	}

	public static void TrackPlayerDeath ()
	{
		playerDeaths++;

		string eventName = "statsUpdate";

		Dictionary<string, object> parameters = new Dictionary<string, object> ();
		// This is float minutes since the level loaded, so 90 seconds gives 1.5.
		parameters.Add("playtimeInMinutes", (Time.timeSinceLevelLoad / 60));
		parameters.Add("deaths", playerDeaths);
		
		parameters.Add("act", PatientManager.instance.currentAct);
		parameters.Add("position", PatientManager.instance.currentPosition);

		parameters.Add("screenRes", (Screen.width + " x " + Screen.height));
		parameters.Add("platform", Application.platform.ToString());

		Analytics.CustomEvent(eventName, parameters);
	}

	void UpdateAnalytics ()
	{
		string eventName = "statsUpdate";
		
		Dictionary<string, object> parameters = new Dictionary<string, object> ();
		
		parameters.Add("playtimeInMinutes", (Time.timeSinceLevelLoad / 60));
		parameters.Add("deaths", playerDeaths);

		// Act and position are packed into one number, so act 2 and position 7 give 207; values
		// stay distinct only while position is below 100.
		parameters.Add("actAndPosition", PatientManager.instance.currentAct * 100 + PatientManager.instance.currentPosition);

		parameters.Add("screenRes", (Screen.width + " x " + Screen.height));
		parameters.Add("platform", Application.platform.ToString());
		
		Analytics.CustomEvent(eventName, parameters);
	}
}

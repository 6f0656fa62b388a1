/*
 * Keeps a game clock in whole seconds, seeded from a server timestamp in milliseconds and advanced
 * locally once per second, and drives trophy slot countdowns from it. The first value assigned to
 * serverTimeStamp initialises the clock and starts the one-second tick, and later values only
 * resync it. Each tick raises everySecond, updates the shared static hour24, minute and second,
 * and raises timerExpired with the slot id of each timer whose end time has passed.
 * SetTrophyObjects needs the clock initialised first; it loads trophy slots from JSON, registers
 * their timers and subscribes each slot object to timerExpired. OpenTrophyByWWWString applies
 * reward JSON to the profile and shows it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Linq;
using System;

public class TrophyManager : MonoBehaviour {

	public StartTrophyDialogPopup startTrophyDialogPopup;

	public OpenTrophyPopup openTrophyPopup;

	public event TimerExpiredEvent timerExpired = delegate {};
	public event EverySecondEvent everySecond = delegate {};

	/// <summary>
	/// Pairs a slot id with an end time in seconds since the Unix epoch. The id is the string that
	/// RefreshTimer and RemoveTimer match and that timerExpired passes on.
	/// </summary>
	class Timer {

		private string _tID;
		private long endTime;

		public Timer (string _id, long _endTime) {
			_tID = _id;
			endTime = _endTime;
		}
		public string tID { get { return _tID; } }

		/// <summary>
		/// Expiry is inclusive: an end time of 1000 counts as expired once currentTime reaches
		/// 1000.
		/// </summary>
		public bool isExpired (long currentTime) {
			return currentTime >= endTime;
		}

	}
	List<Timer> timerList;

	private static System.DateTime _epochStart;
	public static int hour24 = 0;
	/// <summary>
	/// A default DateTime has year 1, so the first read builds the Unix epoch in UTC and later
	/// reads reuse it.
	/// </summary>
	public static System.DateTime epochStart {
		get {
			if (_epochStart.Year != 1970)
				_epochStart = new System.DateTime (1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);

			return _epochStart;
		}
	}

	System.DateTime time;
	
	string _serverTimeStamp;
	public string serverTimeStamp {
		get {
			return _serverTimeStamp;
		}

		// The value must be a decimal count of milliseconds. A value that does not parse logs an
		// error and shows the error popup instead of moving the clock.
		set {
			_serverTimeStamp = value;
			if (!isInitialised) {
				Initialise ();
			} else {
				SyncTime ();
			}
		}
	}
	/// <summary>
	/// Holds the current time in seconds since the epoch and grows by one each tick. serverTime
	/// keeps the last synced value, so their difference is the number of seconds since the last
	/// sync.
	/// </summary>
	public long localTime;
	long serverTime;
	public static int minute;
	public static int second;
	bool isInitialised;

	public TrophyObject freeTrophy;
	public TrophyObject winTrophy;
	public TrophyObject[] slotTrophy;

	private static TrophyManager _instance;
	public static TrophyManager instance {
		get {
			if (_instance == null) {
				_instance = FindObjectOfType <TrophyManager>();
			}
			return _instance;
		}
	}
	private void Awake () {
		isInitialised = false;
	}
	private void OnDestroy () {
		isInitialised = false;
		CancelInvoke ("everySecondInvoke");
	}


	/// <summary>
	/// Reads timeStamp as a duration in seconds and shows at most two units, leaving out a zero
	/// second unit. 3725 gives 1 hour and 2 minutes with the seconds left out, 65 gives 1 minute
	/// and 5 seconds, and 0 gives 0 seconds. Only the hour of day is read, so whole days are not
	/// shown: 90000 seconds shows as 1 hour.
	/// </summary>
	public static string TimeToString (long timeStamp) {
		string timeStr;
		System.DateTime timeToTranslate = epochStart.AddSeconds (timeStamp);
		if (timeToTranslate.Hour > 0) {
			timeStr = timeToTranslate.Hour + Localization.instance.GetTextByKey ("hour") + ".";
			if (timeToTranslate.Minute > 0) {
				timeStr += " " + timeToTranslate.Minute + Localization.instance.GetTextByKey ("minute") + ".";
			}
		} else if (timeToTranslate.Minute > 0) {
			timeStr = timeToTranslate.Minute + Localization.instance.GetTextByKey ("minute") + ".";
			if (timeToTranslate.Second > 0) {
				timeStr += " " + timeToTranslate.Second + Localization.instance.GetTextByKey ("second") + ".";
			}
		} else {
			timeStr = timeToTranslate.Second + Localization.instance.GetTextByKey ("second") + ".";
		}

		return timeStr;
	}

	void SyncTime () {
		if (!long.TryParse (serverTimeStamp, out serverTime)) {
			AnalytiAll.EventManager.LogEvent ("TrophyManager.cs Error", Main.toDictionary ("bad server_time string", serverTimeStamp));
			InfoPopupController.ThrowUnknownError (false);
			return;
		}
		// Server values are milliseconds, and integer division drops the remainder, so 12345678
		// becomes 12345 seconds.
		serverTime /= 1000;
		// Setting localTime back to the server value also clears the drift that everySecondInvoke
		// checks.
		localTime = serverTime;

		time = epochStart.AddSeconds (serverTime);
		Debug.Log ("ServerTime: " + time.ToShortTimeString ());

		hour24 = time.Hour;
		minute = time.Minute;
		second = time.Second;
	}

	/// <summary>
	/// A bad first timestamp leaves isInitialised false, so the next value initialises again.
	/// </summary>
	void Initialise () {
		isInitialised = true;
		timerList = new List<Timer>();

		if (!long.TryParse (serverTimeStamp, out serverTime)) {
			AnalytiAll.EventManager.LogEvent ("TrophyManager.cs Error", Main.toDictionary ("bad server_time string", serverTimeStamp));
			InfoPopupController.ThrowUnknownError (false);
			isInitialised = false;
			return;
		}
		serverTime /= 1000;
		localTime = serverTime;

		time = epochStart.AddSeconds (serverTime);

		hour24 = time.Hour;
		minute = time.Minute;
		second = time.Second;

				// The first call comes at once, then one every second. The method is named by a
				// string, so renaming everySecondInvoke breaks both this and the CancelInvoke in
				// OnDestroy.
				InvokeRepeating ("everySecondInvoke", 0, 1);
	}

	/// <summary>
	/// Needs timerList to exist, which Initialise or an earlier AddTimer ensures. The end time is a
	/// millisecond string like the server timestamp; for a new id, a bad string is logged by
	/// AddTimer and no timer is added.
	/// </summary>
	public void RefreshTimer (string _tID, string _endTimeStamp) {
		int index = timerList.FindIndex (x => x.tID == _tID);
		if (index == -1) {
			AddTimer (_tID, _endTimeStamp);
		} else {
			long endTimeStamp;
			if (!long.TryParse (_endTimeStamp, out endTimeStamp)) {
				Debug.LogError ("Bad EndTime string " + _endTimeStamp);
				return;
			}
			// An existing timer with the same id is replaced, not duplicated, so each slot keeps
			// one end time; like AddTimer it stores seconds.
			timerList[index] = new Timer (_tID, endTimeStamp / 1000);
		}
		LockAllIfOneIsInProgress ();
	}

	public void RemoveTimer (string _tID) {
		int index = timerList.FindIndex (x => x.tID == _tID);
		if (index != -1) {
			timerList.RemoveAt (index);
			LockAllIfOneIsInProgress();
		}
	}

	/// <summary>
	/// Creates the list lazily, so timers can be added before Initialise runs; Initialise then
	/// replaces the list and drops them.
	/// </summary>
	void AddTimer (string tID, string endTimeStamp) {
		if (this.timerList == null) {
			this.timerList = new List<Timer>();
		}
		long endTime;
		if (!long.TryParse (endTimeStamp, out endTime)) {
			Debug.LogError ("Bad EndTime string " + endTimeStamp);
			return;
		}
		// The end time is divided by 1000 here so it is in seconds like localTime.
		timerList.Add (new Timer (tID, endTime / 1000));
	}

	void everySecondInvoke () {
		everySecond ();
		// More than 900 seconds without a sync reloads the active scene. SyncTime closes the gap
		// by setting localTime to serverTime.
		if (localTime - serverTime > 900) {
			SceneManager.LoadScene (SceneManager.GetActiveScene().name); //Перезагружаем
		}
		// The clock advances after everySecond is raised, so subscribers still see the previous
		// second's hour24, minute and second.
		localTime++;
		this.time = epochStart.AddSeconds (localTime);
		hour24 = this.time.Hour;
		minute = this.time.Minute;
		second = this.time.Second;

		CheckAllTimers();
	}

	/// <summary>
	/// An expired timer stays in the list, so timerExpired fires for its id on every tick until
	/// RemoveTimer takes it out. The count is read once, and the empty catch swallows any exception
	/// from a handler, such as an index past the end after a handler removes a timer.
	/// </summary>
	void CheckAllTimers () {
		if (timerList != null && timerList.Count > 0) {
			int count = timerList.Count;
			for (int i = 0; i < count; i++) {
				try {
					if (timerList[i].isExpired (localTime)) {
						timerExpired (timerList[i].tID);
						LockAllIfOneIsInProgress();
					}
				} catch {}
			}
		}
	}

	/// <summary>
	/// Only the four slot trophies are counted. If any of them is InProgress, no trophy may start
	/// progress; otherwise starting is allowed.
	/// </summary>
	void LockAllIfOneIsInProgress () {
		if (slotTrophy == null) {
			TrophyObject.canStartProgress = true;
		}
		if (slotTrophy.Count (x => x.status == TrophyObject.ProgressStatus.InProgress) > 0) {
			TrophyObject.canStartProgress = false;
		} else {
			TrophyObject.canStartProgress = true;
		}
	}

	/// <summary>
	/// Requires an initialised clock, because the timers built here are checked against localTime.
	/// </summary>
	public void SetTrophyObjects (AMUtils.AMJSONObject trophyArray) {
		if (!isInitialised) {
			AnalytiAll.EventManager.LogEvent ("TrophyManager.cs Error", Main.toDictionary ("TimeManager is not initialised", "Throw Unknown Error"));
			InfoPopupController.ThrowUnknownError (false);
			return;
		}
		if (trophyArray.IsArray) {
			// Every element needs all six fields. The first element that lacks one stops the loop
			// with an error, and the elements before it stay applied.
			string[] fields = new string[6] {"TYPE", "SLOT_ID", "START_TIME", "END_TIME", "STATUS", "COUNT"};
			for (int i = 0; i < trophyArray.Count; i++) {
				if (trophyArray[i].HasFields (fields)) {
					Debug.Log (trophyArray[i].ToString ());
					int slotID = (int)trophyArray[i].GetField ("SLOT_ID").n;
					if (trophyArray[i].GetField ("STATUS").str.Equals ("InProgress")) {
						// Only an in-progress slot with a non-empty END_TIME gets a timer. The
						// timer is keyed by the slot id as a string, which is what slot objects
						// receive from timerExpired.
						if (!string.IsNullOrEmpty(trophyArray[i].GetField ("END_TIME").str)) {
							AddTimer (slotID.ToString(), trophyArray[i].GetField ("END_TIME").str);
						}
					}
					// Slot 0 is the free trophy and slot 1 the win trophy. Slots 2 to 5 map to
					// slotTrophy[slotID-2], so SLOT_ID 4 goes to slotTrophy[2].
					switch (slotID) {
						case 0:
							if (freeTrophy != null) {
								timerExpired += freeTrophy.OnExpire;
								freeTrophy.InitObject (
									slotID,
									trophyArray[i].GetField ("TYPE").str,
									trophyArray[i].GetField ("STATUS").str,
									trophyArray[i].GetField ("START_TIME").str,
									trophyArray[i].GetField ("END_TIME").str,
									((long)trophyArray[i].GetField ("COUNT").n).ToString(),
									-1, -1
								);
							} else {
								Debug.LogError("No freeTrophy gameObject!");
							}
							break;
						case 1:
							if (winTrophy != null) {
								timerExpired += winTrophy.OnExpire;
								// Win progress is passed only when both CURRENT_WIN and NEED_WIN
								// are present; otherwise the slot gets -1, -1 like the others.
								if (trophyArray[i].HasField ("CURRENT_WIN") && trophyArray[i].HasField ("NEED_WIN")) {
									winTrophy.InitObject (
										slotID,
										trophyArray[i].GetField ("TYPE").str,
										trophyArray[i].GetField ("STATUS").str,
										trophyArray[i].GetField ("START_TIME").str,
										trophyArray[i].GetField ("END_TIME").str,
										((long)trophyArray[i].GetField ("COUNT").n).ToString(),
										(int)trophyArray[i].GetField ("CURRENT_WIN").n,
										(int)trophyArray[i].GetField ("NEED_WIN").n
									);
								} else {
									winTrophy.InitObject (
										slotID,
										trophyArray[i].GetField ("TYPE").str,
										trophyArray[i].GetField ("STATUS").str,
										trophyArray[i].GetField ("START_TIME").str,
										trophyArray[i].GetField ("END_TIME").str,
										((long)trophyArray[i].GetField ("COUNT").n).ToString(),
										-1, -1
									);
								}
							} else {
								Debug.LogError("No winTrophy gameObject!");
							}
							break;
						case 2:
						case 3:
						case 4:
						case 5:
							if (slotTrophy[slotID-2] != null) {
								timerExpired += slotTrophy[slotID-2].OnExpire;
								slotTrophy[slotID-2].InitObject (
									slotID,
									trophyArray[i].GetField ("TYPE").str,
									trophyArray[i].GetField ("STATUS").str,
									trophyArray[i].GetField ("START_TIME").str,
									trophyArray[i].GetField ("END_TIME").str,
									((long)trophyArray[i].GetField ("COUNT").n).ToString(),
									-1, -1
								);
							} else {
								Debug.LogError("No slotTrophy[" + (slotID-2) + "] gameObject!");
							}
							break;
						default:
							Debug.Log ("Wrong SLOT_ID in trophy");
							break;
					}
					// Checking right after each slot is set up fires timerExpired at once for any
					// timer already past its end.
					CheckAllTimers();
				} else {
					AnalytiAll.EventManager.LogEvent ("TrophyManager.cs Error", Main.toDictionary ("bad string in TROPHY json (required fields is not present)", trophyArray[i].ToString()));
					InfoPopupController.ThrowUnknownError (false);
					return;
				}
			}
			LockAllIfOneIsInProgress();
			CheckAllTimers();
		} else {
			AnalytiAll.EventManager.LogEvent ("TrophyManager.cs Error", Main.toDictionary ("bad json (TROPHY field is not an Array)", trophyArray.ToString()));
			InfoPopupController.ThrowUnknownError (false);
			return;
		}
	}

	/// <summary>
	/// Each currency block carries user_value, the new total written to the profile, and add_value,
	/// the amount gained. The gains are collected for the popup under the key metal, gold or the
	/// card id.
	/// </summary>
	public void OpenTrophyByWWWString (string www) {
		AMUtils.AMJSONObject rootJson = new AMUtils.AMJSONObject (www, false);
		AMUtils.AMJSONObject json;
		Dictionary<string, int> carrency = new Dictionary<string, int>();
		if (rootJson.HasField ("metal")) {
			json = rootJson.GetField ("metal");
			if (json.HasField ("user_value")) {
				BaseProfile.instance.metal = (int)json.GetField ("user_value").n;	
			}
			if (json.HasField ("add_value")) {
				carrency.Add ("metal", (int)json.GetField ("add_value").n);
			}
		}
		if (rootJson.HasField ("gold")) {
			json = rootJson.GetField ("gold");
			if (json.HasField ("user_value")) {
				BaseProfile.instance.gold = (int)json.GetField ("user_value").n;	
			}
			if (json.HasField ("add_value")) {
				carrency.Add ("gold", (int)json.GetField ("add_value").n);
			}
		}
		if (rootJson.HasField ("cards")) {
			json = rootJson.GetField ("cards");
			string[] fields = new string[3] {"ID", "user_value", "add_value"};
			if (json.IsArray) {
				int cardID;
				int currentCount;
				int addValue;
				for (int i = 0; i < json.Count; i++) {
					// Cards whose ID string is not an integer are skipped, and a card id repeated
					// in the array makes Dictionary.Add throw.
					if (json[i].HasFields (fields)
						&& int.TryParse (json[i].GetField ("ID").str, out cardID)) {
						currentCount = (int)json[i].GetField ("user_value").n;
						addValue = (int)json[i].GetField ("add_value").n;
						BaseProfile.instance.playersDeck.SetCardCount (cardID, currentCount);
						carrency.Add (cardID.ToString(), addValue);
					}
				}
			}

		}
		if (openTrophyPopup != null) {
			openTrophyPopup.OpenTrophyPanel (carrency);
		}
		LockAllIfOneIsInProgress();
	}

}

/*
 * Loads the player's profile after each successful login. It fetches resources and army setups
 * from the server and fills gold, metal, experience, rating, the card deck, trophies and the
 * balance, shop and trophy tables, then raises LoadingDone. The reLoadProfile coroutine repeats
 * LoadProfile every three seconds until loadingDone becomes true, and each failure path clears
 * both loading flags and shows an error popup. ParseProfileCards reconciles card setups between
 * local storage and the server. CallSaveSetupsOnServer uploads setups only when they differ from
 * the cached server copy.
 */
using UnityEngine;
using System.Collections;
using System.Linq;

public class ProfileManager : MonoBehaviour
{
	/// <summary>
	/// Both events start with an empty delegate, so LoadProfile can raise them without a null
	/// check.
	/// </summary>
	public event profileLoadingDoneEvent LoadingDone = delegate { };
	public event onProfileLoadingEvent OnProfileLoading = delegate { };

	/// <summary>
	/// Set true only after every section of the resources response has been parsed; reLoadProfile
	/// loops until it is true.
	/// </summary>
	public bool loadingDone = false;

	private bool loadingInProgress = false;

	static ProfileManager _instance = null;
	public static ProfileManager instance
	{
		get
		{
			// Before Awake has run, the first caller triggers a scene search, and the result is
			// cached for later calls.
			if (_instance == null)
			{
				_instance = FindObjectOfType<ProfileManager>();
			}
			return _instance;
		}
	}

	public static BaseProfile profile
	{
		get { return BaseProfile.instance; }
	}
	
	void Awake()
	{
		_instance = this;

		// LoginManager.instance must already exist here; OnDestroy removes this subscription.
		LoginManager.instance.LoginSuccessful += OnLogin;
	}
	void OnLogin(bool exist)
	{
		// The exist flag is ignored; every login starts a retrying load.
		StartCoroutine(reLoadProfile());
	}
	IEnumerator LoadProfile()
	{
		loadingInProgress = true;

		// Connection Check
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			// With no network, the attempt fails at once without sending a request, and
			// reLoadProfile tries again after its delay.
			AnalytiAll.EventManager.LogEvent("Profile Loading Error - No Connection");
			InfoPopupController.ThrowConnectionError();
			loadingInProgress = false;
			loadingDone = false;
			yield break;
		}

		// [INFO] get resources
		WWWForm form = new WWWForm();
		// The player is identified to the server by the profile's unique id.
		form.AddField("UID", profile.uniqueid);
		WWW www = new WWW(LoginManager.serverURL + "api/method/get_resources", form);
		while (!www.isDone)
		{
			// The resources request reports a fixed 0.8 progress while it waits. The army request
			// fills the remaining 0.2, so an army download that is half done reports 0.9.
			OnProfileLoading(.8f);
			yield return null;
		}
		if (www.error == null)
		{
			InfoPopupController.HideErrors();

			//prepare data
			Debug.Log(www.text);
			// The parsed resources are kept, and the response is disposed so the same variable can
			// hold the army request.
			AMUtils.AMJSONObject jorg = new AMUtils.AMJSONObject(www.text, false);
			www.Dispose();
			AMUtils.AMJSONObject jarmy = null;

			// [INFO] get army
			form = new WWWForm();
			form.AddField("UID", BaseProfile.instance.uniqueid);
			www = new WWW(LoginManager.serverURL + "api/method/get_army", form);
			while (!www.isDone)
			{
				OnProfileLoading(.8f + .2f * www.progress);
				yield return null;
			}
			OnProfileLoading(1f);
			// A failed army request does not end the load. jarmy stays null, and ParseProfileCards
			// then builds default setups.
			if (www.error == null)
			{
				jarmy = new AMUtils.AMJSONObject(www.text, false);
			}
			www.Dispose();

			AMUtils.AMJSONObject jobj;
			if (jorg.HasField("profile"))
				jobj = jorg.GetField("profile");
			else
			{
				AnalytiAll.EventManager.LogEvent("Profile Loading Error - Bad JSON",
					Main.toDictionary("bad json (no profile)", jorg.ToString()));

				InfoPopupController.ThrowUnknownError();
				loadingInProgress = false;
				loadingDone = false;
				yield break;
			}

			// profile must be an array of entries that each have a TYPE. The four currency types
			// need a COUNT. Other types, such as cards, are skipped by the switch and handled in
			// ParseProfileCards.
			if (jobj.IsArray)
			{
				for (int i = 0; i < jobj.Count; i++)
				{
					if (jobj[i].HasField("TYPE"))
					{
						switch (jobj[i].GetField("TYPE").str)
						{
							case "GOLD":
								if (jobj[i].HasField("COUNT"))
								{
									// COUNT is a JSON number cast to int, so any fraction is
									// truncated.
									profile.gold = (int)jobj[i].GetField("COUNT").n;
								}
								else
								{
									AnalytiAll.EventManager.LogEvent("Profile Loading Error - Bad JSON",
										Main.toDictionary("bad json (no GOLD COUNT)", jobj[i].ToString()));

									InfoPopupController.ThrowUnknownError();
									loadingInProgress = false;
									loadingDone = false;
									yield break;
								}
								break;
							case "METALL":
								if (jobj[i].HasField("COUNT"))
								{
									profile.metal = (int)jobj[i].GetField("COUNT").n;
								}
								else
								{
									AnalytiAll.EventManager.LogEvent("Profile Loading Error - Bad JSON",
										Main.toDictionary("bad json (no METALL COUNT)", jobj[i].ToString()));

									InfoPopupController.ThrowUnknownError();
									loadingInProgress = false;
									loadingDone = false;
									yield break;
								}
								break;
							case "XP":
								if (jobj[i].HasField("COUNT"))
								{
									profile.exp = (int)jobj[i].GetField("COUNT").n;
								}
								else
								{
									AnalytiAll.EventManager.LogEvent("Profile Loading Error - Bad JSON",
										Main.toDictionary("bad json (no XP COUNT)", jobj[i].ToString()));

									InfoPopupController.ThrowUnknownError();
									loadingInProgress = false;
									loadingDone = false;
									yield break;
								}
								break;
							case "RATING":
								if (jobj[i].HasField("COUNT"))
								{
									profile.rating = (int)jobj[i].GetField("COUNT").n;
								}
								else
								{
									AnalytiAll.EventManager.LogEvent("Profile Loading Error - Bad JSON",
										Main.toDictionary("bad json (no RATING COUNT)", jobj[i].ToString()));

									InfoPopupController.ThrowUnknownError();
									loadingInProgress = false;
									loadingDone = false;
									yield break;
								}
								break;
							case "NOADS":
								// NOADS acts only when COUNT is exactly 1. It then disables
								// banners and records the first non-consumable product as
								// purchased. A missing COUNT is not treated as an error.
								if (jobj[i].HasField("COUNT") && (int)jobj[i].GetField("COUNT").n == 1)
								{
									if(!AMEvents.Ad.Banner.IsAdDisabled())
										AMEvents.Ad.Banner.DisableAd();

									PlayerPrefs.SetInt("IsPurchased_" + UnityIAPShop.idNonConsumable[0], 1);

									Debug.Log("Set ADS IsPurchased");
								}
								break;
						}
					}
					else
					{
						AnalytiAll.EventManager.LogEvent("Profile Loading Error - Bad JSON", Main.toDictionary("bad json (no TYPE)", jobj[i].ToString()));

						InfoPopupController.ThrowUnknownError();
						loadingInProgress = false;
						loadingDone = false;
						yield break;
					}
				}
				// This runs after the loop. A negative value in any of the four fields fails the
				// load, whether it was just received or was already held by the profile.
				if (profile.gold < 0 || profile.metal < 0 || profile.exp < 0 || profile.rating < 0)
				{
					AnalytiAll.EventManager.LogEvent("Profile Loading Error - Bad JSON",
						Main.toDictionary("bad json (no GOLD||METALL||XP||RATING)", jobj.ToString()));

					InfoPopupController.ThrowUnknownError();
					loadingInProgress = false;
					loadingDone = false;
					yield break;
				}
			}
			else
			{
				AnalytiAll.EventManager.LogEvent("Profile Loading Error - Bad JSON",
					Main.toDictionary("bad json (profile is not an Array)", jobj.ToString()));

				InfoPopupController.ThrowUnknownError();
				loadingInProgress = false;
				loadingDone = false;
				yield break;
			}

			// Cards are parsed before CardsFactory.init runs, and jarmy may be null at this point.
			ParseProfileCards(jobj, jarmy);

			if (!CardsFactory.instance.init(jorg))
			{
				AnalytiAll.EventManager.LogEvent("Profile Loading Error - Bad JSON",
					Main.toDictionary("bad json (bad or missing items field)", jorg.ToString()));

				InfoPopupController.ThrowUnknownError();
				loadingInProgress = false;
				loadingDone = false;
				yield break;
			}

			if (jorg.HasField("trophy"))
				jobj = jorg.GetField("trophy");
			else
			{
				AnalytiAll.EventManager.LogEvent("Profile Loading Error - Bad JSON",
					Main.toDictionary("bad json (no trophy field)", jorg.ToString()));

				InfoPopupController.ThrowUnknownError();
				loadingInProgress = false;
				loadingDone = false;
				yield break;
			}
			// server_time arrives as a string. It is stored as is for trophies and parsed as a
			// double to synchronize the game timer.
			if (jobj.HasField("server_time") && TrophyManager.instance != null)
			{
				TrophyManager.instance.serverTimeStamp = jobj.GetField("server_time").str;
				GameTimer.instance.SynchronizeTime(System.Double.Parse(jobj.GetField("server_time").str));
			}
			else
			{
				AnalytiAll.EventManager.LogEvent("Profile Loading Error - Bad JSON",
					Main.toDictionary("bad json (no server_time field or missing TrophyManager.cs)", jobj.ToString()));

				InfoPopupController.ThrowUnknownError();
				loadingInProgress = false;
				loadingDone = false;
				yield break;
			}
			if (jobj.HasField("items"))
				jobj = jobj.GetField("items");
			else
			{
				AnalytiAll.EventManager.LogEvent("Profile Loading Error - Bad JSON",
					Main.toDictionary("bad TROPHY json (no items field)", jobj.ToString()));

				InfoPopupController.ThrowUnknownError();
				loadingInProgress = false;
				loadingDone = false;
				yield break;
			}
			if (jobj.IsArray && TrophyManager.instance != null)
			{
				TrophyManager.instance.SetTrophyObjects(jobj);
			}
			else
			{
				AnalytiAll.EventManager.LogEvent("Profile Loading Error - Bad JSON",
					Main.toDictionary("bad TROPHY json (items field is not an Array) or missing TrophyManager.cs", jobj.ToString()));

				InfoPopupController.ThrowUnknownError();
				loadingInProgress = false;
				loadingDone = false;
				yield break;
			}

			//---- BALANCE ----

			if (jorg.HasField("balance"))
			{
				// The balance, shop and trophy_info sections fall back to bundled Resources files
				// when they are missing or not arrays; this is logged but does not fail the load.
				// A malformed entry inside any of them still fails the load.
				jobj = jorg.GetField("balance");

				if (!jobj.IsArray)
				{
					AnalytiAll.EventManager.LogEvent("Profile Loading Error - Bad JSON",
						Main.toDictionary("bad json (balance field is not an Array) - use local", jobj.ToString()));

					TextAsset localBalanceData = Resources.Load<TextAsset>("balance");
					jobj = new AMUtils.AMJSONObject(localBalanceData.text, false);
				}
			}
			else
			{
				AnalytiAll.EventManager.LogEvent("Profile Loading Error - Bad JSON",
					Main.toDictionary("bad json (no balance field) - use local", jorg.ToString()));

				TextAsset localBalanceData = Resources.Load<TextAsset>("balance");
				jobj = new AMUtils.AMJSONObject(localBalanceData.text, false);
			}

			string[] requiredFields = new[] { "level", "type", "count_cards", "cost_upgrade", "xp_upgrade" };

			// The table is cleared before it is refilled, so a retried load does not append
			// duplicates. A failure partway through leaves the table partly filled.
			Balance.ClearBalance();

			for (int i = 0; i < jobj.Count; i++)
			{
				if (jobj[i].HasFields(requiredFields))
				{
					Balance.AddString(
						(int)jobj[i].GetField("level").n,
						jobj[i].GetField("type").str,
						(int)jobj[i].GetField("count_cards").n,
						(int)jobj[i].GetField("cost_upgrade").n,
						(int)jobj[i].GetField("xp_upgrade").n
					);
				}
				else
				{
					AnalytiAll.EventManager.LogEvent("Profile Loading Error - Bad JSON",
						Main.toDictionary("bad balance json (required fields is not present)", jobj[i].ToString()));

					InfoPopupController.ThrowUnknownError();
					loadingInProgress = false;
					loadingDone = false;
					yield break;
				}
			}

			// ---- SHOP BALANCE ----

			if (jorg.HasField("shop"))
			{
				jobj = jorg.GetField("shop");

				if (!jobj.IsArray)
				{
					AnalytiAll.EventManager.LogEvent("Profile Loading Error - Bad JSON",
						Main.toDictionary("bad json (shop field is not an Array) - use local)", jobj.ToString()));

					TextAsset localShopData = Resources.Load<TextAsset>("shop");
					jobj = new AMUtils.AMJSONObject(localShopData.text, false);
				}
			}
			else
			{
				AnalytiAll.EventManager.LogEvent("Profile Loading Error - Bad JSON",
					Main.toDictionary("bad json (no shop field) - use local", jorg.ToString()));

				TextAsset localShopData = Resources.Load<TextAsset>("shop");
				jobj = new AMUtils.AMJSONObject(localShopData.text, false);
			}

			requiredFields = new[] { "id", "type", "cost", "count", "cost_type" };

			ShopBalance.ClearBalance();

			for (int i = 0; i < jobj.Count; i++)
			{
				if (jobj[i].HasFields(requiredFields))
				{
					string itemType = jobj[i].GetField("type").str;
					int cost = (int)jobj[i].GetField("cost").n;
					// For card items, the digits in the type give the card id, so CARD12 gives 12.
					// The cost becomes the base cost times that card's shop cost in the deck,
					// which needs the deck that ParseProfileCards filled earlier.
					if (itemType.Contains("CARD"))
					{
						int id = int.Parse(new string(itemType.Where(char.IsDigit).ToArray()));
						cost = cost * BaseProfile.instance.playersDeck.GetCardShopCost(id);
					}

					ShopBalance.AddString(
						(int)jobj[i].GetField("id").n,
						itemType,
						cost,
						(int)jobj[i].GetField("count").n,
						jobj[i].GetField("cost_type").str
					);
				}
				else
				{
					AnalytiAll.EventManager.LogEvent("Profile Loading Error - Bad JSON",
						Main.toDictionary("bad shop json (required fields is not present)", jobj[i].ToString()));

					InfoPopupController.ThrowUnknownError();
					loadingInProgress = false;
					loadingDone = false;
					yield break;
				}
			}

			// ---- TROPHY BALANCE ----

			if (jorg.HasField("trophy_info"))
			{
				jobj = jorg.GetField("trophy_info");

				if (!jobj.IsArray)
				{
					AnalytiAll.EventManager.LogEvent("Profile Loading Error - Bad JSON",
						Main.toDictionary("bad json (trophy_info field is not an Array) - use local)", jobj.ToString()));

					TextAsset localTrophyData = Resources.Load<TextAsset>("trophy_info");
					jobj = new AMUtils.AMJSONObject(localTrophyData.text, false);
				}
			}
			else
			{
				AnalytiAll.EventManager.LogEvent("Profile Loading Error - Bad JSON",
					Main.toDictionary("bad json (no trophy_info field) - use local", jorg.ToString()));

				TextAsset localTrophyData = Resources.Load<TextAsset>("trophy_info");
				jobj = new AMUtils.AMJSONObject(localTrophyData.text, false);
			}

			requiredFields = new[] { "trophy_id", "cards_count" };

			TrophyBalance.ClearBalance();

			for (int i = 0; i < jobj.Count; i++)
			{
				if (jobj[i].HasFields(requiredFields))
				{
					TrophyBalance.AddString(jobj[i]);
				}
				else
				{
					AnalytiAll.EventManager.LogEvent("Profile Loading Error - Bad JSON",
						Main.toDictionary("bad trophy_info json (required fields is not present)", jobj[i].ToString()));

					InfoPopupController.ThrowUnknownError();
					loadingInProgress = false;
					loadingDone = false;
					yield break;
				}
			}

			//done - all data parsed
			loadingDone = true;
			// loadingDone was set just above, so only the success branch runs. reLoadProfile still
			// waits its three seconds before it exits.
			if (loadingDone)
			{
				AnalytiAll.EventManager.LogEvent("Profile Loading Successful");
				InfoPopupController.HideErrors();
				LoadingDone();
			}
			else
			{
				AnalytiAll.EventManager.LogEvent("Profile Loading Error");
			}
			loadingInProgress = false;
		}
		else
		{
			// A failed resources request ends this attempt, and reLoadProfile retries after three
			// seconds.
			Debug.LogError(www.error);
			AnalytiAll.EventManager.LogEvent("Profile Loading Error",
				Main.toDictionary("connection error", www.error));

			www.Dispose();
			InfoPopupController.ThrowConnectionError();
			loadingInProgress = false;
			loadingDone = false;
		}
	}
	IEnumerator reLoadProfile()
	{
		// Each attempt, successful or failed, is followed by a three-second pause before
		// loadingDone is checked again.
		while (!loadingDone)
		{
			yield return StartCoroutine(LoadProfile());
			yield return new WaitForSeconds(3f);
		}
	}

	/// <summary>
	/// Adds each CARD entry to the player's deck and passes COST when it is present; an entry with
	/// a bad id or a missing COUNT or LEVEL is logged and skipped. It then adopts the server setups
	/// or keeps the local ones. If the server data is absent or too short, it fills empty setup
	/// slots from the available cards.
	/// </summary>
	private void ParseProfileCards(AMUtils.AMJSONObject jobj, AMUtils.AMJSONObject serverArmy = null)
	{
		string[] requiredFields = new[] { "COUNT", "LEVEL" };
		for (int i = 0; i < jobj.Count; i++)
		{
			if (jobj[i].HasField("TYPE"))
			{
				string strsrc = jobj[i].GetField("TYPE").str;
				if (strsrc.Contains("CARD"))
				{
					if (jobj[i].HasFields(requiredFields))
					{
						int id;
						// Replace removes every occurrence of CARD, so CARD7 gives 7, while CARDX
						// fails TryParse.
						if (System.Int32.TryParse(strsrc.Replace("CARD", string.Empty), out id))
						{
							if (jobj[i].HasField("COST"))
								BaseProfile.instance.playersDeck.AddCardToDeck(
								id,
								(int)jobj[i].GetField("COUNT").n,
								(int)jobj[i].GetField("LEVEL").n,
								(int)jobj[i].GetField("COST").n);
							else
								BaseProfile.instance.playersDeck.AddCardToDeck(
								id,
								(int)jobj[i].GetField("COUNT").n,
								(int)jobj[i].GetField("LEVEL").n
								);
						}
						else
						{
							Debug.Log("Bad card ID. Skip that card: " + jobj[i]);
						}
					}
					else
					{
						Debug.Log("Bad card info. Skip that card: " + jobj[i]);
					}
				}
			}
		}

		// get saved setups
		bool needSetSetups = serverArmy == null;
		if (!needSetSetups)
		{
			BaseProfile.instance.playersDeck.serverSetupsCache = serverArmy;

			// current is 1-based on the server and 0-based locally, so a server value of 1 selects
			// local set 0.
			if (serverArmy.HasField("current"))
				BaseProfile.instance.currentSet = (int)serverArmy.GetField("current").n - 1;

			if (serverArmy.HasField("items"))
			{
				serverArmy = serverArmy.GetField("items");

				if (serverArmy.IsArray && serverArmy.Count >= BaseProfile.instance.playersDeck.setup.Length)
				{
					// A first slot other than -1 means local setups already exist. They are kept
					// and uploaded only if they differ from the server copy.
					if (BaseProfile.instance.playersDeck.setup[0][0] != -1)
					{
						//local setups has more priority
						CallSaveSetupsOnServer();
					}
					else
					{
						for (int i = 0; i < BaseProfile.instance.playersDeck.setup.Length; i++)
						{
							// Server setups are copied one at a time. A short or non-array setup
							// stops the copying and triggers the fill step, but setups copied
							// before it stay, and all are saved below.
							if (serverArmy[i].IsArray && serverArmy[i].Count >= BaseProfile.instance.playersDeck.setup[i].Count)
							{
								for (int j = 0; j < BaseProfile.instance.playersDeck.setup[i].Count; j++)
								{
									BaseProfile.instance.playersDeck.setup[i][j] = (int)serverArmy[i][j].n;
								}
							}
							else
							{
								needSetSetups = true;
								break;
							}
						}
						BaseProfile.instance.playersDeck.SaveSetups();
					}
				}
				else
				{
					needSetSetups = true;
				}
			}
			else
			{
				needSetSetups = true;
			}
		}

		if (needSetSetups)
		{
			// Filling needs at least Deck.SETUP_SIZE available cards; otherwise only an error is
			// logged.
			if (BaseProfile.instance.playersDeck.allAvailableCards.Count >= Deck.SETUP_SIZE)
			{
				int saveIndex = -1;
				for (int s = 0; s < BaseProfile.instance.playersDeck.setup.Length; s++)
				{
					for (int sc = 0; sc < BaseProfile.instance.playersDeck.setup[s].Count; sc++)
					{
						if (BaseProfile.instance.playersDeck.setup[s][sc] == -1)
						{
							saveIndex = s;
							// An empty slot takes the available card at the same index, so an
							// empty slot 3 gets the fourth card in allAvailableCards. Slots that
							// were already set are left alone.
							BaseProfile.instance.playersDeck.setup[s][sc] = BaseProfile.instance.playersDeck.allAvailableCards[sc].id;
						}
					}
					if (saveIndex >= 0)
					{
						// Only a setup in which at least one slot was filled is shuffled and saved
						// on its own.
						BaseProfile.instance.playersDeck.setup[s] = RandomListTool.RandomizeIntegers(BaseProfile.instance.playersDeck.setup[s]);
						BaseProfile.instance.playersDeck.SaveSetups(s);
						saveIndex = -1;
					}
				}
			}
			else
			{
				Debug.LogError("Bad card info. Player have less than 8 cards!");
			}
		}
	}
	/// <summary>
	/// Returns true only when the given or cached server army has both current and items, its
	/// current set equals the local one, and every local slot equals the matching server value.
	/// Extra server setups or slots are ignored.
	/// </summary>
	private bool MatchLocalAndServerSetups(AMUtils.AMJSONObject serverArmy = null)
	{
		if (serverArmy == null)
			serverArmy = BaseProfile.instance.playersDeck.serverSetupsCache;

		if (serverArmy == null)
			return false;

		if (!serverArmy.HasField("current") || !serverArmy.HasField("items"))
			return false;

		if ((int)serverArmy.GetField("current").n - 1 != BaseProfile.instance.currentSet)
			return false;

		serverArmy = serverArmy.GetField("items");

		if (serverArmy.IsArray && serverArmy.Count >= BaseProfile.instance.playersDeck.setup.Length)
		{
			for (int i = 0; i < BaseProfile.instance.playersDeck.setup.Length; i++)
			{
				if (serverArmy[i].IsArray && serverArmy[i].Count >= BaseProfile.instance.playersDeck.setup[i].Count)
				{
					for (int j = 0; j < BaseProfile.instance.playersDeck.setup[i].Count; j++)
					{
						if ((int)serverArmy[i][j].n != BaseProfile.instance.playersDeck.setup[i][j])
							return false;
					}
				}
				else
				{
					return false;
				}
			}
		}
		else
		{
			return false;
		}

		return true;
	}
	/// <summary>
	/// The upload is skipped when the cached server copy already matches the local setups.
	/// </summary>
	public void CallSaveSetupsOnServer()
	{
		if (!MatchLocalAndServerSetups())
		{
			StartCoroutine(SaveSetupsOnServer());
		}
	}
	IEnumerator SaveSetupsOnServer()
	{
		WWWForm form = new WWWForm();
		form.AddField("UID", BaseProfile.instance.uniqueid);
		// Converted back to the server's 1-based index.
		form.AddField("CURRENT", BaseProfile.instance.currentSet + 1);

		AMUtils.AMJSONObject items = new AMUtils.AMJSONObject();

		for (int i = 0; i < BaseProfile.instance.playersDeck.setup.Length; i++)
		{
			AMUtils.AMJSONObject innerItems = new AMUtils.AMJSONObject();
			for (int j = 0; j < BaseProfile.instance.playersDeck.setup[i].Count; j++)
			{
				innerItems.Add(BaseProfile.instance.playersDeck.setup[i][j]);
			}
			items.Add(innerItems);
		}
		// ITEMS is sent as a JSON array of arrays, with one array of card ids per setup.
		form.AddField("ITEMS", items.ToString());

		WWW www = new WWW(LoginManager.serverURL + "api/method/set_army", form);

		while (!www.isDone)
		{
			yield return null;
		}

		if (www.error == null)
		{
			// The response replaces the cached server army that MatchLocalAndServerSetups compares
			// against. On error the cache stays as it was, so a later call uploads again.
			BaseProfile.instance.playersDeck.serverSetupsCache = new AMUtils.AMJSONObject(www.text, false);
		}
		else
		{
			Debug.Log(www.error);
		}
		www.Dispose();
	}

	void OnDestroy()
	{
		// LoginManager.instance must still exist when this object is destroyed.
		LoginManager.instance.LoginSuccessful -= OnLogin;
	}
}

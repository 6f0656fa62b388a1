/*
 * Keeps the garage screen in step with the profile: one grid per deck setup, a grid of owned cards
 * and a grid of locked cards. RefreshCollection is the entry point, run when the profile finishes
 * loading, after a swipe is released and from RefreshAndSetNotifySpot. It refreshes decks, then
 * owned cards, then locked cards, and that order matters because the locked pass reads the rebuilt
 * owned list. Card views are pooled: they are cloned from cardTemplate when a grid has too few,
 * and the surplus is hidden. The notify spot shows how many owned cards are upgradable.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

public class GaragePanelController : MonoBehaviour
{
	/// <summary>
	/// The last page that played the swipe sound; starting at -1 makes the first release always
	/// play it.
	/// </summary>
	private int prevPage = -1;
	
	private static GaragePanelController _instance = null;
	/// <summary>
	/// Lazy lookup; Start later overwrites it with this instance.
	/// </summary>
	public static GaragePanelController instance
	{
		get 
		{
			if (_instance == null) {
				_instance = FindObjectOfType<GaragePanelController>();
			} 
			return _instance;
		}
	}
	
	/// <summary>
	/// Hides the spot, rebuilds every grid, then shows it again half a second later with a count
	/// taken from the rebuilt views.
	/// </summary>
	public void RefreshAndSetNotifySpot()
	{
		if (notifySpot != null && notifySpot.valid && notifySpot.isShowing) {
			notifySpot.Disappear(true);
		}
		
		RefreshCollection();
		
		// Invoke finds the method by its name string, so renaming SetNotifySpot silently stops
		// this call.
		Invoke("SetNotifySpot",0.5f);
	}
	
	public RectTransform scrollBodyTransform;
	public ScrollSnap scrollSnap;
	public Transform[] deckGrids;
	public Transform collectionGrid;
	public Transform lockedCardsGrid;
	public CardInCollectionScript cardTemplate;
	/// <summary>
	/// Owned-card views in the order of allAvailableCards, trimmed to that count on each refresh;
	/// RefreshLockedCards and GetHighLightedItemsCount rely on this.
	/// </summary>
	List<CardInCollectionScript> cardsUIList;
	List<CardInCollectionScript> lockedCardsUIList;
	List<CardInCollectionScript> deckCardsUIList;
	
	public CardInfoPopupPanel cardInfoPopup;
	
	public NotifySpotScript notifySpot;
	
	public Text avgCostText;
		
	void Start()
	{		
		_instance = this;
		// Removed again in OnDestroy.
		ProfileManager.instance.LoadingDone += RefreshCollection;

		if (scrollSnap != null) {
			scrollSnap.startingIndex = BaseProfile.instance.currentSet;

			scrollSnap.onRelease.AddListener(ChangeCurrentSetup);
		}

		Invoke("SetNotifySpot",1f);
	}
	
	private void SetNotifySpot()
	{
		if (notifySpot!= null && notifySpot.valid) {
			notifySpot.Appear(GetHighLightedItemsCount());
		}
	}
	
	public void DismissNotifySpot()
	{
		if (notifySpot != null && notifySpot.isShowing) {
			notifySpot.Disappear(false);
		}
	}
	
	int GetHighLightedItemsCount()
	{
		if (cardsUIList != null && cardsUIList.Count > 0) {
			return cardsUIList.Count(x => x.isUpgradable == true);
		} else {
			return 0;
		}
	}
	
	/// <summary>
	/// Pages at or past the setup count leave currentSet unchanged but still refresh, and
	/// RefreshCollection then snaps back to currentSet if the index differs. Example: with 3
	/// setups, releasing on page 3 returns to the saved set.
	/// </summary>
	void ChangeCurrentSetup(int value)
	{
		PlaySnapSound(value);
		
		if (value < BaseProfile.instance.playersDeck.setup.Length) {
			BaseProfile.instance.currentSet = value;
			ProfileManager.instance.CallSaveSetupsOnServer();
		}
		
		RefreshCollection();
	}
	
	/// <summary>
	/// Plays the sound only when the page changes, so releasing on the same page stays silent.
	/// </summary>
	void PlaySnapSound(int page)
	{
		if (prevPage != page) {
			prevPage = page;
			NTSound.PlayOneShot("swipe");

		}

	}
		
	/// <summary>
	/// Fills each setup grid with views for setup[i], padding it up to Deck.SETUP_SIZE. The cost
	/// average covers only the current deck.
	/// </summary>
	void RefreshDecks()
	{
		float avgCost = 0;
		int currentDeck = BaseProfile.instance.currentSet;
		
		for (int i=0; i<BaseProfile.instance.playersDeck.setup.Length; i++) {
			if (deckGrids[i] == null) {
				continue;
			}
			
			deckCardsUIList = deckGrids[i].GetComponentsInChildren<CardInCollectionScript>(true).ToList();
			int totalCount = Deck.SETUP_SIZE - deckCardsUIList.Count;
			if (totalCount > 0) {
				CardInCollectionScript card;
				for (int z=0; z<totalCount; z++) {
					card = Instantiate (cardTemplate);
					card.transform.SetParent(deckGrids[i]);
					deckCardsUIList.Add(card);
				}
			}
			
			// The fill loop runs over every view in the grid, so setup[i] needs at least that many
			// ids.
			totalCount = deckCardsUIList.Count;
			
			for (int x=0; x<totalCount; x++) {
				int id = BaseProfile.instance.playersDeck.setup[i][x];
				CardInfo cInfo = CardsFactory.instance.GetCardInfo (id,BaseProfile.instance.playersDeck.GetCardLevel(id));
				// cInfo and the view are captured per iteration, so each click opens its own card.
				CardInCollectionScript cInCollection = deckCardsUIList[x];
				
				deckCardsUIList[x].InitCardInCollection (id, BaseProfile.instance.playersDeck.GetCardLevel(id), BaseProfile.instance.playersDeck.GetCardCount(id), cInfo);
				deckCardsUIList[x].button.onClick.RemoveAllListeners();
				deckCardsUIList[x].button.onClick.AddListener
				(
					()=>
					{
						NTSound.PlayOneShot("card");
						OpenCardInfoPopup(cInfo, cInCollection);
					}
				);

				// Views hidden on an earlier pass are shown again.
				if (!deckCardsUIList[x].gameObject.activeSelf) {
					deckCardsUIList[x].gameObject.SetActive(true);
				}
				
				if (i == currentDeck) {
					avgCost += cInfo.cost;
				}
			}
		}

		// Divides by SETUP_SIZE, not by the number of views. Example: a size of 8 and total cost
		// 28 give 3.5, shown as "3.5"; a result of 4.0 shows as "4".
		avgCost = avgCost / Deck.SETUP_SIZE;

		if (avgCostText != null)
		{
			avgCostText.text = string.Format("{0:0.#}", avgCost);
		}
	}

	public void ScrollToTheTop()
	{
		if (scrollBodyTransform != null) {
			scrollBodyTransform.anchoredPosition = Vector2.zero;
		}
	}

	/// <summary>
	/// Moves the snap to the saved set first, so the page shown matches the deck being filled.
	/// </summary>
	public void RefreshCollection()
	{
		if (scrollSnap != null && scrollSnap.CurrentIndex != BaseProfile.instance.currentSet) {
			scrollSnap.MoveToIndex(BaseProfile.instance.currentSet, true);
		}

		RefreshDecks();
		RefreshOpenedCards();
		RefreshLockedCards();
	}
		
	
	void RefreshOpenedCards()
	{
		if (cardsUIList == null) {
			// Collected only once and without inactive children; after that, only this list is
			// grown or trimmed.
			cardsUIList = collectionGrid.GetComponentsInChildren<CardInCollectionScript>().ToList();
		}

		int totalCount = BaseProfile.instance.playersDeck.allAvailableCards.Count;

		if (cardsUIList.Count < totalCount) {
			totalCount -= cardsUIList.Count;
			CardInCollectionScript card;
			for (int i=0; i<totalCount; i++) {
				card = Instantiate (cardTemplate);
				card.transform.SetParent(collectionGrid);
				cardsUIList.Add(card);
			}
		}

		totalCount = BaseProfile.instance.playersDeck.allAvailableCards.Count;
		int iterator = 0;
		for (int i=0; i<totalCount; i++) {
			
			// The lambda looks up cardsUIList[ind] when clicked, so after a later refresh it opens
			// whatever view sits at that index.
			int ind = i;
			
			CardInfo cInfo = CardsFactory.instance.GetCardInfo(
				BaseProfile.instance.playersDeck.allAvailableCards[i].id, 
			    BaseProfile.instance.playersDeck.allAvailableCards[i].level);

			cardsUIList[i].InitCardInCollection(
				BaseProfile.instance.playersDeck.allAvailableCards[i].id, 
				BaseProfile.instance.playersDeck.allAvailableCards[i].level, 
				BaseProfile.instance.playersDeck.allAvailableCards[i].count,
			    cInfo);

			
			cardsUIList[i].button.onClick.RemoveAllListeners();
			cardsUIList[i].button.onClick.AddListener
			(
				()=>
				{
					NTSound.PlayOneShot("card");
					OpenCardInfoPopup(cInfo, cardsUIList[ind]);
				}
			);
			
			iterator++;
		}

		// Surplus views are hidden and dropped from the list, but they stay children of the grid.
		totalCount = cardsUIList.Count;
		if (iterator < totalCount) {
			for	(int i=iterator;i<totalCount;i++) {
				cardsUIList[i].gameObject.SetActive(false);
			}
			cardsUIList.RemoveRange(iterator,totalCount - iterator);
		}

		FilterCollection();
	}
	
	void RefreshLockedCards()
	{
		// Re-reads all children each time, hidden ones included, so views hidden on an earlier
		// refresh, or under the closed panel, are reused.
		lockedCardsUIList = lockedCardsGrid.GetComponentsInChildren<CardInCollectionScript>(true).ToList();
		
		// Example: 40 card ids and 25 owned views mean 15 locked views are needed.
		int totalCount = CardsFactory.instance.allCardIDList.Count - cardsUIList.Count;
		if (lockedCardsUIList.Count < totalCount) {
			totalCount -= lockedCardsUIList.Count;
			CardInCollectionScript card;
			for (int i=0; i<totalCount; i++) {
				card = Instantiate (cardTemplate);
				card.transform.SetParent(lockedCardsGrid);
				lockedCardsUIList.Add(card);
			}
		}
		
		totalCount = CardsFactory.instance.allCardIDList.Count;
		int iterator = 0;
		for (int i=0; i<totalCount; i++) {
			
			// A linear search per id; owned ids are skipped, so iterator counts only locked cards.
			int index = cardsUIList.FindIndex(x => x.id == CardsFactory.instance.allCardIDList[i]);
			
			if(index != -1) continue; 
			
			// Level and count of -1 and a null info mark the view as locked.
			lockedCardsUIList [iterator].InitCardInCollection(
				CardsFactory.instance.allCardIDList[i], 
				-1, 
				-1,
				null
				);

			lockedCardsUIList [iterator].button.onClick.RemoveAllListeners();
			lockedCardsUIList [iterator].button.onClick.AddListener
			(
				()=>
				{
					NTSound.PlayOneShot("wrong");
				}
			);

			if (!lockedCardsUIList[iterator].gameObject.activeSelf) {
				lockedCardsUIList[iterator].gameObject.SetActive(true);
			}

			iterator++;
		}

		// Surplus views are only hidden here, since the list is read again from the grid on each
		// refresh.
		if (iterator < lockedCardsUIList.Count) {
			for (int i=iterator; i<lockedCardsUIList.Count; i++) {
				lockedCardsUIList[i].gameObject.SetActive(false);
			}
		}
	}	
	
	/// <summary>
	/// Clicks are ignored while the popup is already showing.
	/// </summary>
	void OpenCardInfoPopup(CardInfo cInfo, CardInCollectionScript cRes)
	{
		if (cardInfoPopup.isShowing) {
			return;
		} else {
			cardInfoPopup.InitiateOpenPanel(cInfo, cRes,false);
		}
	}
	
	/// <summary>
	/// Hides owned cards already in the current setup and cards with no sprite, and shows the rest;
	/// it is toggled only when the state differs.
	/// </summary>
	public void FilterCollection()
	{
		foreach (CardInCollectionScript cardRes in cardsUIList) {
			if (BaseProfile.instance.playersDeck.setup[BaseProfile.instance.currentSet].Contains(cardRes.id)) {
				if (cardRes.gameObject.activeSelf) {
					cardRes.gameObject.SetActive(false);
				}
				continue;
			}
			
			if (CardInCollectionScript.GetSpriteByID(cardRes.id) != null) {
				if (!cardRes.gameObject.activeSelf) {
					cardRes.gameObject.SetActive(true);
				}
			} else {
				if (cardRes.gameObject.activeSelf) {
					cardRes.gameObject.SetActive(false);
				}
			}
		}
	}
	
	/// <summary>
	/// Each source is checked for null before unsubscribing.
	/// </summary>
	void OnDestroy()
	{
		if (ProfileManager.instance != null) {
	ProfileManager.instance.LoadingDone -= RefreshCollection;		
		} 
		if (scrollSnap != null) {
			scrollSnap.onRelease.RemoveListener(ChangeCurrentSetup);
		} 
	}
}

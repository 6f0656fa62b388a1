/*
 * Fills lootGrid with one LootInTrophy per loot entry, then opens the popup. Cells are reused from
 * the grid's children, inactive ones included; new cells are cloned from lootSpacer when entries
 * outnumber them, and leftover cells are hidden. E.g. 5 entries and 3 cells create 2 more; a later
 * call with 2 entries hides the other 3.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

public class OpenTrophyPopup : PopupPanel {
	public LootInTrophy lootSpacer;
	public Transform lootGrid;
	List <LootInTrophy> lootList;

	public void OpenTrophyPanel(Dictionary <string, int> loot)
	{
		lootList = lootGrid.GetComponentsInChildren<LootInTrophy>(true).ToList<LootInTrophy>();

		int count = 0;
		int shownCount = 0;
		if (loot != null && loot.Count > 0)
		{
			count = loot.Count - lootList.Count;
			if (count > 0)
			{
				for (int i = 0; i < count; i++)
				{
					LootInTrophy li = Instantiate(lootSpacer);
					li.transform.SetParent(lootGrid);
					li.transform.localScale = Vector3.one;
					Vector3 position = li.transform.localPosition;
					position.z = 0f;
					li.transform.localPosition = position;
					lootList.Add(li);
				}
			}
			count = loot.Count;
			for (int i = 0; i < count; i++)
			{
				shownCount++;
				lootList[i].SetLoot(loot.Keys.ElementAt(i), loot.Values.ElementAt(i));
				lootList[i].gameObject.SetActive(true);
			}
		}
		if (shownCount < lootList.Count)
		{
			count = lootList.Count;
			for (int i = shownCount; i < count; i++)
			{
				lootList[i].gameObject.SetActive(false);
			}
		}
		
		OpenPanel();
	}
}

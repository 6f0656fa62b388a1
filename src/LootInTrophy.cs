/*
 * Fills one loot cell: a numeric lootID is looked up as a card sprite, any other ID loads the
 * Resources sprite cards/<lootID>, and the image is hidden when no sprite is found.
 */
using UnityEngine;
using UnityEngine.UI;

public class LootInTrophy : MonoBehaviour
{
    public Image lootImage;
    public Text lootCount;

    public void SetLoot(string lootID, int addCount)
    {
        if (lootImage != null)
        {
            int cardID;
            if (int.TryParse(lootID, out cardID))
            {
                lootImage.sprite = CardInCollectionScript.GetSpriteByID(cardID);
            }
            else
            {
                lootImage.sprite = Resources.Load<Sprite>("cards/" + lootID);
            }

            lootImage.enabled = lootImage.sprite != null;
        }

        if (lootCount != null) lootCount.text = "+" + addCount.ToString();
    }

}

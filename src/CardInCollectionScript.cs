using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One card view of the garage: picture, level and copies; level -1 shows a locked card.
/// </summary>
public class CardInCollectionScript : MonoBehaviour
{
    public Button button;
    public Image cardImage;
    public Text levelText;
    public Text countText;
    public GameObject lockedMark;

    public int id = -1;
    public bool isUpgradable;

    public static Sprite GetSpriteByID(int id)
    {
        return Resources.Load<Sprite>("cards/" + id);
    }

    /// <summary>
    /// A card can be upgraded once its copies reach the upgrade table's count for its level and rarity.
    /// </summary>
    public void InitCardInCollection(int id, int level, int count, CardInfo info)
    {
        this.id = id;
        cardImage.sprite = GetSpriteByID(id);
        bool locked = level < 0;
        lockedMark.SetActive(locked);
        Balance.Row row = info == null ? null : Balance.GetString(level, info.rarity);
        isUpgradable = !locked && row != null && count >= row.count_cards;
        levelText.text = locked ? string.Empty : Localization.GetText("level") + " " + level;
        countText.text = locked ? string.Empty : (row != null ? count + "/" + row.count_cards : count.ToString());
    }
}

/*
 * Shows one card's picture and stats in a popup: the caller passes the card's info and its
 * collection view, and the panel fills its texts and then opens.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Popup with one card's picture and stats at its level.
/// </summary>
public class CardInfoPopupPanel : PopupPanel
{
    public Image cardImage;
    public Text nameText;
    public Text statsText;

    public void InitiateOpenPanel(CardInfo info, CardInCollectionScript card, bool noTween)
    {
        cardImage.sprite = CardInCollectionScript.GetSpriteByID(info.id);
        nameText.text = info.name;
        // Copies are looked up in the player's deck by the collection view's id rather than the
        // info's id, and read 0 for a card the deck lacks.
        statsText.text = "level " + info.level + ", cost " + info.cost + ", hp " + info.hp + ", damage " + info.damage
            + ", copies " + BaseProfile.instance.playersDeck.GetCardCount(card.id);
        OpenPanel(noTween);
    }
}

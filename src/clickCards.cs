/*
 * Handles one draggable card in the player's battle hand. After a start delay it reads its slot
 * index from its GameObject name, takes that card from the army and enables its collider. Update
 * then covers the card by the share of oil still missing. Dragging above the hand turns the card
 * into a small unit image. On release the drop is checked against the field grid and the oil. A
 * valid play spawns units, records the move, draws the replacement and advances the tutorial; any
 * other release returns the card to its slot.
 */
using UnityEngine;
using UnityEngine.UI;

public class clickCards : MonoBehaviour {
    public Text textCard;
    public Canvas canvasCard;
    public SpriteRenderer selfSprite;
    public Collider2D selfCollider2D;
    public SpriteRenderer selfParent, load;

    /// <summary>
    /// Set once card() has run. Update does nothing before then, while info is still unset.
    /// </summary>
    private bool go;
    private float availableOil;

    private Vector2 coordinates, oldPosition, spawnPosition, deltaPosition;
    private int cardIndex;
    private CardInfo info;
    private System.Collections.Generic.List<UnitInfo> infoUnits;
    // Use this for initialization
    private void Start () {
        // Cards become usable after 3 s normally and after 1 s in the tutorial.
        if (!BaseProfile.instance.tutorial)
        {
            Invoke("card", 3);
        } else {
            Invoke("card", 1f);
        }
    }

    private void card()
    {
        // The GameObject name must parse as an integer, the card's slot in army.cards.
        cardIndex = int.Parse(gameObject.name);
        info = MyGame.instance.army.cards[cardIndex];
        selfCollider2D.enabled = true;
        go = true;
    }

    private void Update(){
        
        if (go)
        {
            // While oil is short, the load overlay covers the missing share: cost 5 with 2 oil
            // gives a scale of 0.6. With enough oil it is cleared.
            if (info.cost > BattleManager.instance.GetPlayerOil(MyGame.instance.playerIndex))
            {
                availableOil = BattleManager.instance.GetPlayerOil(MyGame.instance.playerIndex) < info.cost ? BattleManager.instance.GetPlayerOil(MyGame.instance.playerIndex) : info.cost;
                load.transform.localScale = new Vector2(1, 1f - (availableOil / info.cost));
            }
            else
            {
                load.transform.localScale = new Vector2(1, 0);
            }
        }
    }

    private void OnMouseDown()
    {
        NTSound.GetSound("Tap").PlayOneShot();
        oldPosition = transform.position;
        // Raised by 2 while held so the card draws above the others. OnMouseUp lowers it by the
        // same amount, so the two changes must stay paired.
        selfSprite.sortingOrder += 2;
        canvasCard.sortingOrder += 2;
        load.sortingOrder += 2;

        if (MyGame.instance.tutorialHand.activeSelf)
        {
            MyGame.instance.tutorialHand.SetActive(false);
        }
        LeanTween.cancel(MyGame.instance.tutorialHand);
        MyGame.instance.tutorialHand.transform.position = new Vector2(-2.06f, -7.92f);

        // The arena highlight appears only for cards placed on the field; support, power_up and
        // air_troops skip it.
        if (info.cclass != "support" && info.cclass != "power_up" && info.name != "air_troops")
        {
            MyGame.instance.ArenaCard.SetActive(true);
        }
    }

    private void OnMouseDrag()
    {
        coordinates = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        transform.position = new Vector3(coordinates.x, coordinates.y, -3);

        // Above the top edge of the hand area the card shrinks and shows the unit sprite. Back
        // inside, it grows and restores the face, whose sprite name is parsed as the card id.
        if (coordinates.y > selfParent.transform.position.y + selfParent.bounds.size.y / 2)
        {
            LeanTween.scale(gameObject, new Vector2(0.6f, 0.6f), 0.2f).onComplete = () => {
                canvasCard.gameObject.SetActive(false);
                load.gameObject.SetActive(false);
                selfSprite.sprite = Resources.Load<Sprite>("heroes/" + selfSprite.sprite.name);
            };
        } else {
            LeanTween.scale(gameObject, Vector2.one, 0.2f).onComplete = () => {
                canvasCard.gameObject.SetActive(true);
                load.gameObject.SetActive(true);
                selfSprite.sprite = CardInCollectionScript.GetSpriteByID(int.Parse(selfSprite.sprite.name));
            };
        }
    }

    private void OnMouseUp () {
        load.gameObject.SetActive(true);
        spawnPosition = MyGame.instance.SceneToFieldPosition(transform.position);
        cardIndex = int.Parse(gameObject.name);
        bool canCreate = CanCreateUnit(MyGame.instance.army.cards[cardIndex], spawnPosition);
        info = MyGame.instance.army.cards[cardIndex];
        if (canCreate && BattleManager.instance.GetPlayerOil(MyGame.instance.playerIndex) >= info.cost)
        {
            infoUnits = CardsFactory.instance.GetUnitInfo(MyGame.instance.playerIndex, info,  spawnPosition);
            UnitFactory.instance.CreateUnits(infoUnits);
            // tutorCnt counts plays during the tutorial. The first play shows the text; the second
            // hides it and sets 100, so later plays leave it alone.
            if(MyGame.instance.tutorCnt < 100 && BaseProfile.instance.tutorial)
            {
                MyGame.instance.tutorCnt++;
            }
            if(MyGame.instance.tutorCnt == 1)
            {
                MyGame.instance.tutorialText.SetActive(true);

            } else if (MyGame.instance.tutorCnt == 2)
            {
                MyGame.instance.tutorialText.SetActive(false);
                MyGame.instance.tutorCnt = 100;
            }
            NewCard();
        }
        else
        {
			// A failed drop before any tutorial play brings back the pointing hand.
			if (MyGame.instance.tutorCnt == 0 && BaseProfile.instance.tutorial)
            {
                MyGame.instance.tutorialHand.SetActive(true);
                MyGame.instance.MoveHand();
            }
            BackCard();
        }
        MyGame.instance.ArenaCard.SetActive(false);
        selfSprite.sortingOrder -= 2;
        canvasCard.sortingOrder -= 2;
        load.sortingOrder -= 2;
    }

    private bool CanCreateUnit(CardInfo info, Vector2 position)
    {
        // Support and power-up cards can be placed anywhere above the hand area. This uses the
        // last drag point, not the field position.
        if (info.cclass == "support" || info.cclass == "power_up")
        {
            if (coordinates.y > selfParent.transform.position.y + selfParent.bounds.size.y / 2)
            {
                return true;
            }
        }
        else if (position.x > 0 && position.y > 0 && position.x < 21f && position.y < 29f)
        {
            // Other cards must land inside the 21 by 29 field, where air_troops may take any
            // point.
            if(info.name == "air_troops")
            {
                return true;
            }
            // The grid is indexed [y, x]; values 1 and 3 are placeable, and otherwise a cell
            // higher up the column is searched.
            if (MyGame.instance.clickCards[(int)position.y, (int)position.x] == 1 || MyGame.instance.clickCards[(int)position.y, (int)position.x] == 3)
            {
                return true;
            }
            else {
                return newUnitPosition(position);
            }
        }
        return false;
    }

    /// <summary>
    /// ищет свободное место в том же столбце, начиная с y клика и выше
    /// </summary>
    /// <param name="position"></param>
    /// <returns></returns>
    private bool newUnitPosition(Vector2 position)
    {
        // Moves spawnPosition to the first allowed cell going up to row 28. A click at (4.7, 10.2)
        // with rows 10 and 11 blocked and row 12 free spawns at (4, 12).
        for(int y = (int)position.y; y < 29; y++)
        {
            if (MyGame.instance.clickCards[y, (int)position.x] == 1 || MyGame.instance.clickCards[y, (int)position.x] == 3)
            {
                //нашел место
                spawnPosition = new Vector2((int)position.x, y);
                return true;
            }
        }
        return false;
    }

    private void BackCard()
    {
        LeanTween.cancel(gameObject);
        transform.localScale = new Vector2(1, 1);
        transform.position = oldPosition;
        selfSprite.sprite = CardInCollectionScript.GetSpriteByID(int.Parse(selfSprite.sprite.name));
        canvasCard.gameObject.SetActive(true);
    }

    private void NewCard()
    {
        selfSprite.sprite = Resources.Load<Sprite>(" ");
        transform.position = oldPosition;
        LeanTween.cancel(gameObject);
        transform.localScale = new Vector2(1, 1);
        // The play is recorded at the current battle time before the slot is refilled.
        BattleManager.instance.MakeMove(new CardMove(infoUnits, GameTimer.instance.GetBattleTime()));
        // The slot is refilled, then the sprite, the cost label and the cards[4] preview are
        // redrawn from the updated army.
        MyGame.instance.army.RollBackCard(cardIndex);
        selfSprite.sprite = CardInCollectionScript.GetSpriteByID(MyGame.instance.army.cards[cardIndex].id);
        MyGame.instance.fiveCard.sprite = CardInCollectionScript.GetSpriteByID(MyGame.instance.army.cards[4].id);

        textCard.text = MyGame.instance.army.cards[cardIndex].cost + "";
        canvasCard.gameObject.SetActive(true);
        // Rerunning card() loads info for the new card and enables input again.
        card();
    }
}

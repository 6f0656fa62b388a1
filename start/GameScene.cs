// The start's builder of the battle scene: the field with the six towers, the hand of four cards, the interface, the
// finish popup and a prefab for every unit class that UnitPrefabManager names.
using System;
using System.Collections.Generic;
using System.Linq;
using SpriteColorFX;
using UnityEngine;
using UnityEngine.UI;

class GameScene : Build
{
    public static void Scene()
    {
        Camera();
        MyGame game = Add<MyGame>("Game", null);
        game.nextScene = NTScene.Menu;
        Canvas ui = Add<Canvas>("GameUI", null);

        game.FieldAll = Obj("Field", null);
        game.polya = Enumerable.Range(0, 4).Select(i => Blank("field" + i, 10.5f, 14.5f)).ToArray();
        game.ArenaCard = Sprite("Arena", game.FieldAll.transform, game.polya[0], false).gameObject;
        game.StarPath = Enumerable.Range(0, 5).Select(i => Obj("StarPath" + i, game.FieldAll.transform, false)).ToArray();
        game.kol = Enumerable.Range(0, 3).Select(i => Obj("TutorialArrow" + i, game.FieldAll.transform, false)).ToArray();
        string[] names = { "left", "main", "right" };
        game.towers = Enumerable.Range(0, 6).Select(i => Tower(names[i % 3] + (i / 3), game.FieldAll.transform, i % 3 == 1)).ToArray();

        game.Timer = Label("Timer", ui, "3:00");
        game.Score = new[] { Label("Score0", ui, "0"), Label("Score1", ui, "0") };
        game.bottleSlider = Slider("Oil", ui);
        game.fiveCard = Add<Image>("NextCard", ui);
        game.Medal = Enumerable.Range(0, 2).Select(i => Add<Image>("Medal" + i, Add<Image>("MedalFrame" + i, ui, false)).gameObject).ToArray();
        game.tutorialText = Label("TutorialText", ui, "Drag cards onto your half of the field to beat the enemy towers!").gameObject;
        game.tutorialText.SetActive(false);
        game.tutorialHand = Sprite("TutorialHand", null, Blank("hand"), false).gameObject;
        game.tutorialHand.transform.position = new Vector3(-2.06f, -7.92f, 0f);

        SpriteRenderer hand = Sprite("Hand", null, Blank("hand_panel", 11f, 3f));
        hand.transform.position = new Vector3(0f, -8f, 0f);
        for (int i = 0; i < 4; i++)
        {
            Card(i, hand);
        }

        game.finishPopup = Popup<PopupPanel>("FinishPopup", ui);
        StarFinishPopup finish = game.finishPopup.gameObject.AddComponent<StarFinishPopup>();
        finish.resultText = Label("Result", finish);
        finish.scoreText = Label("MyScore", finish);
        finish.enemyScoreText = Label("EnemyScore", finish);
        finish.menuButton = Button("ToMenu", finish);

        UnitPrefabManager prefabs = Add<UnitPrefabManager>("UnitPrefabs", null);
        foreach (PrefabDictionary entry in (PrefabDictionary[])Get(prefabs, "UnitPrefabs"))
        {
            entry.Second = UnitPrefab(entry.First);
        }
    }

    /// <summary>
    /// A card slot of the hand, named by its index; it unlocks (enables its collider) once the battle begins.
    /// </summary>
    static void Card(int index, SpriteRenderer hand)
    {
        GameObject card = Obj(index.ToString(), (Transform)null);
        card.transform.position = new Vector3(-3.3f + 2.2f * index, -8f, -1f);
        clickCards c = card.AddComponent<clickCards>();
        c.selfSprite = card.AddComponent<SpriteRenderer>();
        c.selfCollider2D = card.AddComponent<Collider2D>();
        c.selfCollider2D.enabled = false;
        c.selfParent = hand;
        c.canvasCard = Add<Canvas>("CardCanvas", card.transform);
        c.textCard = Label("Cost", c.canvasCard);
        c.load = Sprite("Load", card.transform, Blank("load"));
    }

    static BaseTower Tower(string name, Transform parent, bool main)
    {
        GameObject go = Obj(name, parent);
        BaseTower tower = main ? go.AddComponent<MainTower>() : go.AddComponent<BaseTower>();
        Parts(tower, Blank(name, 1.5f, 1.5f), true);
        tower.starSound = NTSound.GetSound("star");
        tower.specSounds = Enumerable.Range(1, 4).Select(k => NTSound.GetSound("towerFall" + k)).ToArray();
        return tower;
    }

    /// <summary>
    /// What a Destroyable's scripts reach: body, head, fire, explosion, health bar, level badge and spawn countdown.
    /// </summary>
    static void Parts(Destroyable unit, Sprite body, bool head)
    {
        unit.selfSprite = Sprite("Body", unit, body);
        unit.selfAnimation = unit.selfSprite.gameObject.AddComponent<Animator>();
        unit.unitOutline = unit.selfSprite.gameObject.AddComponent<SpriteColorOutline>();
        if (head)
        {
            unit.headGO = Obj("Head", unit);
            unit.headAnimation = unit.headGO.AddComponent<Animator>();
        }
        unit.fireAnimation = new[] { Add<ParticleSystem>("Fire", unit) };
        unit.selfExplode = Add<ParticleSystem>("Explosion", unit);
        unit.slider = Slider("Health", unit, false);
        unit.slider.value = 1f;
        unit.sliderFill = Add<Image>("Fill", unit.slider);
        unit.sliderLevel = Add<Image>("Level", unit.slider);
        unit.sliderLevelText = Label("LevelText", unit.sliderLevel);
        unit.imageLevel = Add<Image>("LevelBadge", unit);
        unit.levelText = Label("LevelBadgeText", unit.imageLevel);
        unit.exitTimer = Add<Image>("ExitTimer", unit, false);
        unit.exitArrow = Obj("ExitArrow", unit.exitTimer);
    }

    static readonly Dictionary<string, Type> unitClasses = new Dictionary<string, Type>
    {
        { "soldiers", typeof(Soldier) }, { "moto_troops", typeof(Moto_troops) }, { "jeep", typeof(Jeep) },
        { "t34", typeof(T34) }, { "tiger", typeof(Tiger) }, { "m4sherman", typeof(M4sherman) }, { "elefant", typeof(Elefant) },
        { "air_troops", typeof(AirTroops) }, { "il2", typeof(Il2) }, { "ju87", typeof(Ju87) }, { "b17", typeof(B17) },
        { "baraks", typeof(Baraks) }, { "d44", typeof(D44) }, { "miner", typeof(Miner) }, { "air_strike", typeof(AirStrike) },
        { "hooray", typeof(PowerUp) }, { "blitzkreig", typeof(PowerUp) }, { "power", typeof(PowerUp) }
    };

    /// <summary>
    /// The prefab of one unit, or null for a name without a unit class.
    /// </summary>
    static GameObject UnitPrefab(string name)
    {
        Type type;
        if (!unitClasses.TryGetValue(name, out type))
        {
            return null;
        }
        GameObject go = new GameObject(name);
        Unit unit = (Unit)go.AddComponent(type);
        Destroyable destroyable = unit as Destroyable;
        if (destroyable != null)
        {
            bool turret = unit is Jeep || unit is T34 || unit is Tiger || unit is M4sherman || unit is D44;
            Parts(destroyable, Blank(name, 0.6f, 0.6f), true);
            Set(unit, "hasCannon", turret);
        }
        if (unit is AirTroops)
        {
            unit.selfAnimation.SetBool("IsExit", true);
        }
        if (unit is AirStriker)
        {
            ((AirStriker)unit).selfShadow = Sprite("Shadow", unit, Blank("shadow")).gameObject;
        }
        if (unit is Miner)
        {
            Miner miner = (Miner)unit;
            miner.selfSprite = Sprite("Body", unit, Blank(name, 0.6f, 0.6f));
            miner.selfAnimation = miner.selfSprite.gameObject.AddComponent<Animator>();
            miner.selfAnimation.SetBool("IsExit", true);
            miner.fireAnimation = new[] { Add<ParticleSystem>("Blast", unit) };
            miner.imageLevel = Add<Image>("LevelBadge", unit);
            miner.levelText = Label("LevelBadgeText", miner.imageLevel);
        }
        if (unit is AirStrike)
        {
            AirStrike strike = (AirStrike)unit;
            strike.selfSprite = Sprite("Target", unit, Blank(name));
            strike.bomb = Sprite("Bomb", unit, Blank("bomb")).gameObject;
            strike.Efbomb = Add<ParticleSystem>("BombBlast", unit);
            strike.bombs = Enumerable.Range(0, 4).Select(i => Sprite("Bomb" + i, unit, Blank("bomb")).gameObject).ToArray();
            strike.Efbombs = Enumerable.Range(0, 4).Select(i => Add<ParticleSystem>("BombBlast" + i, unit)).ToArray();
            foreach (GameObject b in strike.bombs.Concat(new[] { strike.bomb }))
            {
                b.GetComponent<SpriteRenderer>().enabled = false;
            }
            // The plane flies over the target; its animation's event at 1 s starts the bombing.
            GameObject plane = Obj("Plane", unit);
            plane.AddComponent<Animator>().AddEvent(1f, "Plane");
            plane.AddComponent<airplaneFire>().Sp = strike;
        }
        if (unit is PowerUp)
        {
            go.AddComponent<SpriteRenderer>().sprite = Blank(name);
        }
        Headless.MakePrefab(go);
        return go;
    }
}

/*
 * Gives a unit hit points, a health bar, a level label and a power-up outline. MakeDamage scales
 * damage by the owner's defense factor, clamps hp at zero, refreshes the bar, copies hp into
 * unitInfo and calls KillUnit at zero. init takes hp from the card and sizes and skins the bar for
 * the player, and Update polls three per-country power-up states every frame, recoloring only when
 * the combination changes.
 */
using UnityEngine;
using System.Collections.Generic;
using SpriteColorFX;
using UnityEngine.UI;

public class Destroyable : Unit 
{
	[Header("_______{Destroyable_Class}_________________________", order = 0)]
	[Header("_[Main] {Destroyable_Class}", order = 1)]
	public GameObject headGO;

	[Header("_[Slider] {Destroyable_Class}")]
	public Slider slider;
	public Image sliderFill;
	public Image sliderLevel;
	public Text sliderLevelText;
	public Image imageLevel;

	public Text levelText;

	[Header("_[Outline] {Destroyable_Class}")]
	public SpriteColorOutline unitOutline;

	[Header("_[Animations] {Destroyable_Class}")]
	public ParticleSystem selfExplode;
	protected float reloadWeapon;

	private int _hp;
	public int hp {
		get {
			return _hp;
		}
		set {
			_hp = value;
		}
	}

	private int _maxHp;
	public int maxHp {
		get {
			return _maxHp;
		}
		set {
			_maxHp = value;
		}
	}

	protected List<NTSound> deathSound = new List<NTSound>();

	private PowerUpColor currentPUColor = new PowerUpColor();
	private PowerUpColor oldPUColor = new PowerUpColor();
	private PowerUpColor zeroPUColor = new PowerUpColor();

	public virtual void MakeDamage (int damage) 
	{
		if(!isAvailable)
			return;

		// Example: damage 10 with a defense factor of 0.5 removes 5 hp; from hp 3 that gives -2,
		// clamped to 0 below.
		int hits = Mathf.RoundToInt(damage*BattleManager.instance.DefenseFactor(unitInfo.playerIndex, unitInfo.cardInfo.country));
		hp -= hits;

		if(hp < 0)
			hp = 0;

		UpdateSlider();

		if(unitInfo != null)
		{
			unitInfo.hp = hp;

			if(hp == 0)
				KillUnit();
		}
	}

	private void UpdateSlider()
	{
		// Floats avoid integer division: hp 30 of maxHp 120 gives 0.25.
		float val = hp;
		float valM = maxHp;

		// The bar stays hidden until the first hit, and showing it hides the standalone level
		// image.
		if(!slider.gameObject.activeSelf)
		{
			slider.gameObject.SetActive(true);
			imageLevel.gameObject.SetActive(false);
		}

		slider.value = val/valM;
	}

	public override void init()
	{
		base.init();

		hp 		= this._unitInfo.cardInfo.hp;
		maxHp 	= hp;

		float val = MyGame.instance.ValueSlider(hp);
		// Reads the slider's x-scale before the next line overwrites it: with both x-scales at 1
		// and val 2, sliderLevel ends at 0.5 and the slider at (2, 0.2).
		sliderLevel.transform.localScale = new Vector2(sliderLevel.transform.localScale.x * slider.transform.localScale.x/val,1f);
		slider.transform.localScale = new Vector2(val,.2f);

		// Paths use playerIndex+1, so player 0 loads the _1 sprites and player 1 the _2 sprites.
		sliderFill.sprite 		= Resources.Load<Sprite>("game/health/slider_fill_" + (unitInfo.playerIndex+1).ToString() + "New");
		sliderLevel.sprite 		= Resources.Load<Sprite>("game/health/slider_lvl_" + (unitInfo.playerIndex+1).ToString());
		imageLevel.sprite 		= Resources.Load<Sprite>("game/health/slider_lvl_" + (unitInfo.playerIndex+1).ToString());
		sliderLevelText.text 	= level + string.Empty;
		levelText.text 			= level + string.Empty;
	}

	// Use this for initialization
	public override void Start () 
	{
		base.Start();
	}
	
	// Update is called once per frame
	public override void Update () 
	{
		base.Update ();

		if(isAvailable && unitOutline != null)
		{
			// Arguments go USSR, USA, Germany, so those states feed the red, green and blue
			// outline channels below.
			SetPowerUp(BattleManager.instance.GetPowerUpState(this._unitInfo, BattleManager.USSR_COUNTRY),BattleManager.instance.GetPowerUpState(this._unitInfo, BattleManager.USA_COUNTRY),BattleManager.instance.GetPowerUpState(this._unitInfo, BattleManager.GERMANY_COUNTRY));

			if(currentPUColor != oldPUColor)
			{
				// A clone is stored because SetPowerUp mutates currentPUColor in place; keeping
				// the same object would make the snapshot follow it.
				oldPUColor = currentPUColor.Clone();
				// No power-ups: transparent outline, opaque sprite; otherwise states 1, 0, 1 give
				// a magenta outline and the sprite drops to 0.65 alpha.
				if (currentPUColor == zeroPUColor)
				{
					unitOutline.outlineColor = new Color(1f, 1f, 1f, 0f);
					selfSprite.color = new Color(1f, 1f, 1f, 1f);

				}else 
				{
					unitOutline.outlineColor = new Color(1 * currentPUColor.pwrUp_1, 1 * currentPUColor.pwrUp_2, 1 * currentPUColor.pwrUp_3, 1f);
					selfSprite.color = new Color(1f, 1f, 1f, 0.65f);
				}
			}
		}
	}

	protected virtual void setDirection()
	{
		// Only player 1 turns head and body 180 degrees; player 0 keeps the prefab rotation.
		if(this.unitInfo.playerIndex == 1)
		{
			if(this.headGO != null)
				this.headGO.transform.rotation = Quaternion.Euler( 0f , 0f, 180f);

			if(this.selfSprite != null)
				this.selfSprite.transform.rotation = Quaternion.Euler( 0f , 0f, 180f);
		}
	}

	public void SetPowerUp(int up1, int up2, int up3)
	{
		currentPUColor.pwrUp_1 = up1;
		currentPUColor.pwrUp_2 = up2;
		currentPUColor.pwrUp_3 = up3;
	}

	public int[] GetPowerUp()
	{
		return new int[3] {currentPUColor.pwrUp_1, currentPUColor.pwrUp_2, currentPUColor.pwrUp_3};
	}

}

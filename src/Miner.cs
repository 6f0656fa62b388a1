/*
 * Makes Miner a one-shot area charge. Each frame while available it stores the other player's
 * units inside its scaled radius in enemies. If any are found, doEffect damages every available
 * Destroyable among them and kills the miner with a 2 second delay, playing the blast and hiding
 * the sprite and level icon.
 */
using UnityEngine;
using UnityEngine.UI;

public class Miner : Support 
{
	[Header("_______{Miner_Class}_______", order = 0)]
	[Header("_[Level] {Miner_Class}", order = 1)]
	public Image imageLevel;
	public Text levelText;

	public override void Start()
	{
		// The animator starts frozen; the exit-timer hooks set its speed back to 1.
		this.selfAnimation.speed = 0f;

		this.attackSound.Clear();

		this.attackSound.Add(NTSound.GetSound("minerAttack"));
		this.attackSound[0].audioSource.loop = false;

		base.Start();
	}

	// Update is called once per frame
	public override void Update () 
	{
		base.Update ();

		// Example: areaRadius 2 with an area factor of 1.5 searches within 3.5; the assignment
		// inside the test keeps the list for doEffect.
		if(isAvailable && (enemies = BattleManager.instance.GetPlayerUnitsInArea(1 - unitInfo.playerIndex, unitInfo.position, areaRadius * BattleManager.instance.AreaFactor(unitInfo.playerIndex, this.unitInfo.cardInfo.country) + 0.5f)).Count > 0)
		{	
			doEffect();
		}
	}

	protected override void doEffect()
	{
		base.doEffect();

		Destroyable enemy;

		for(int k = 0; k < enemies.Count; k++)
		{
			enemy = enemies[k].unit as Destroyable;

			if(enemy != null && enemy.isAvailable)
				enemy.MakeDamage((int)(damage*BattleManager.instance.DamageFactor(unitInfo.playerIndex, this.unitInfo.cardInfo.country)));
		}

		KillUnit(2f);
	}

	protected override void KillUnit(float delay = 1f)
	{
		this.animFirePlay();

		this.selfSprite.enabled = false;
		this.imageLevel.gameObject.SetActive(false);

		base.KillUnit(delay);
	}

	public override void init()
	{
		base.init();

		this.imageLevel.sprite 	= Resources.Load<Sprite>("game/health/slider_lvl_" + (unitInfo.playerIndex+1).ToString());
		this.levelText.text		= level + string.Empty;
	}

	protected override void updateExitTimer (float val)
	{
		if(this.selfAnimation.GetBool("IsExit"))
			this.selfAnimation.speed=1f;
			
	}

	protected override void endExitTimer ()
	{
		this.selfAnimation.SetBool("IsExit", false);
		this.selfAnimation.speed=1f;
	}

	public override void animFireStop()
	{
		base.animFireStop();
	}

	public override void animFirePlay()
	{
		base.animFirePlay();

		this.selfAnimation.SetBool("IsMoving", false);
		this.attackSound[0].Play();

		for(int k = 0; k < this.fireAnimation.Length; k++)
			this.fireAnimation[k].Play(true);
	}

	public override void animSelfStop()
	{
		base.animSelfStop();
	}

	public override void animSelfPlay()
	{
		base.animSelfPlay();
	}
}

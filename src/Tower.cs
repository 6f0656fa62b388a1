/*
 * Turns Tower into a stationary shooter. Each frame while available it refreshes its unit list,
 * picks the nearest available Destroyable whose type matches its target, turns its head toward it
 * and fires when reload time allows, resetting the head when there is no target or it is out of
 * range. init copies combat stats from the card, and the field position is resynced every 1.5
 * seconds.
 */
using UnityEngine;

public class Tower : Destroyable 
{
	private float timerPosition;

	// Use this for initialization
	public override void Start()
	{
		base.Start();
	}

	public override void MakeDamage (int damage)
	{
		base.MakeDamage (damage);
	}

	protected override void KillUnit(float delay = 1f)
	{
		this.animFireStop();
		this.selfExplode.Play(true);
		this.deathSound[0].Play();

		base.KillUnit(delay);
	}

	private void FindTarget()
	{
		// Units farther than 20000 are never picked; nearest stays null when none qualify.
		float 		dist 		= 20000f;
		UnitInfo 	nearest 	= null;

		foreach(UnitInfo unit in _units)
		{
			float 		distance 		= Vector2.Distance(unit.position, unitInfo.position);
			Destroyable troop 		= unit.unit as Destroyable;

			if(distance < dist && BattleManager.instance.MatchTargetAndType(this.unitInfo.cardInfo.target, unit.cardInfo.type) && troop != null && troop.isAvailable)
			{
				dist		= distance;
				nearest 	= unit;
			}
		}

		activeTarget = nearest;
	}

	protected void Attack()
	{
		if(activeTarget != null)	
		{
			Destroyable unit 	= activeTarget.unit as Destroyable;

			if(unit != null && unit.isAvailable)
			{
				// The cast truncates scaled damage; the fire animation plays only when a hit
				// lands.
				unit.MakeDamage((int)(damage*BattleManager.instance.DamageFactor(unitInfo.playerIndex, unitInfo.cardInfo.country)));

				this.animFirePlay();
			}
		}
	}
	// Update is called once per frame
	public override void Update () 
	{
		if(isAvailable && this._units != null)
		{
			GetUnits();

			if(_units.Count > 0)
			{
				reloadWeapon += Time.deltaTime;

				FindTarget();

				//Alvo é removido caso a Unit inimiga tenha sido destruída
				if(activeTarget != null && !BattleManager.instance.HasUnit(activeTarget))
					activeTarget = null;

				if(!targetIsAvailable)
					activeTarget = null;

				//Se não tem um alvo, não tem que atirar
				if(activeTarget == null)
				{
					// With no target the head turns back to 0, and AnimationStop repeats that
					// after 0.5 s.
					LeanTween.rotateZ(this.headGO, 0f, .1f);

					if(attackSound != null)
						this.attackSound[0].Stop();

					Invoke("AnimationStop",0.5f);
				}else
				if(Vector2.Distance(unitInfo.position, activeTarget.position) <= range*BattleManager.instance.RangeFactor(unitInfo.playerIndex, unitInfo.cardInfo.country) + 0.5f)
				{
					// In range means within range × RangeFactor + 0.5; cancelling the pending
					// reset keeps the head aiming.
					CancelInvoke("AnimationStop");
					this.rotate();

					// Example: hit_speed 1.2 with a factor of 0.5 fires once reloadWeapon reaches
					// 0.6.
					if(reloadWeapon >= (hit_speed*BattleManager.instance.HitSpeedFactor(unitInfo.playerIndex, unitInfo.cardInfo.country)))
					{
						reloadWeapon = 0f;

						Attack();
					}else
					{
						if(attackSound != null)
							this.attackSound[0].Stop();
					}
				}else
				{
					if(attackSound != null)
						this.attackSound[0].Stop();

					Invoke("AnimationStop",0.5f);
				}

				timerPosition += Time.deltaTime;

				if(timerPosition >= 1.5f)
				{
					timerPosition = 0f;
					unitInfo.position 	= MyGame.instance.SceneToFieldPosition(base.gameObject.transform.position);
				}
			}
		}
	}

	private void AnimationStop()
	{
		LeanTween.rotateZ(this.headGO, 0f, .1f);
	}

	protected virtual void rotate()
	{
		int toDegree = unitInfo.playerIndex == 0 ? 0 : -180;

		// Atan2(x, y) measures from the +y axis: a target straight along +x gives delta (-1, 0)
		// and -90 degrees, with player 1 shifted by -180. A new turn starts only when no tween is
		// running on the head.
		Vector3 delta 	= unitInfo.position - activeTarget.position;
		float angle 	= (Mathf.Atan2(delta.x, delta.y) * Mathf.Rad2Deg) + toDegree;
		if(!LeanTween.isTweening(headGO)) 
			LeanTween.rotateZ(this.headGO,angle,.2f).setOnComplete(()=>{LeanTween.cancel(headGO);});
	}

	public override void init()
	{
		base.init();

		type 		= _unitInfo.cardInfo.type;
		target 		= _unitInfo.cardInfo.target;
		hit_speed	= _unitInfo.cardInfo.hit_speed;
		damage 		= _unitInfo.cardInfo.damage;
		range 		= _unitInfo.cardInfo.range;
		isInited 	= true;
		// Starting at hit_speed lets the first shot fire as soon as a target is in range when the
		// hit speed factor is 1 or less.
		reloadWeapon			= _unitInfo.cardInfo.hit_speed;
	}
}

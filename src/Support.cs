/*
 * Base for area units: init copies area radius, crown damage and damage from the card, and
 * doEffect is an empty hook for subclasses such as Miner, which fill enemies themselves.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class Support : Unit {

	protected List<UnitInfo> enemies;

	private int _crownDamage;
	public int crownDamage {
		get {
			return _crownDamage;
		}

		set {
			_crownDamage = value;
		}
	}

	private float _areaRadius;
	public float areaRadius {
		get {
			return _areaRadius;
		}
		set {
			_areaRadius = value;
		}
	}

	public override void init()
	{
		base.init();

		areaRadius 		= this._unitInfo.cardInfo.area_radius;
		crownDamage 	= this._unitInfo.cardInfo.crown_damage;
		damage 			= this._unitInfo.cardInfo.damage;
	}

	// Update is called once per frame
	public override void Update () 
	{
		base.Update();
	}

	protected virtual void doEffect()
	{
	}
}

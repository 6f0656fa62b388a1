/*
 * Area-damage attack for air units that move through AirStriker. Each attack gathers the opposing
 * player's units around targetPosition. It damages each one the card can target whose unit is
 * available, and it plays the fire animation once per hit.
 */
using System.Collections.Generic;
using UnityEngine;

public class AirBomber : AirStriker {

	List<UnitInfo> enemies;

	protected float areaRadius = 1f;

	public override void init(){
		base.init();
		areaRadius = _unitInfo.cardInfo.area_radius;
	}

	protected override void Attack(){
		// The radius is scaled first and then 0.5 is added. For example, area_radius 1 with a
		// factor of 1 searches 1.5 around targetPosition.
		enemies = BattleManager.instance.GetPlayerUnitsInArea(1-unitInfo.playerIndex, targetPosition, areaRadius * BattleManager.instance.AreaFactor(unitInfo.playerIndex, unitInfo.cardInfo.country) + 0.5f);
		Destroyable enemy;
		
		for (int i = 0; i<enemies.Count; ++i){
			if (BattleManager.instance.MatchTargetAndType(unitInfo.cardInfo.target, enemies[i].cardInfo.type) && enemies[i] != null){
				enemy = enemies[i].unit as Destroyable;
				if (enemy != null && enemy.isAvailable) {
					animSelfStop();
					animFirePlay();
					enemy.MakeDamage((int)(damage * BattleManager.instance.DamageFactor(unitInfo.playerIndex, unitInfo.cardInfo.country)));
				}
			}
		}
	}

}

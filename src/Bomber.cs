/*
 * Ground troop that deals area damage. Each Attack damages every available opposing unit around
 * targetPosition that the card can target. The radius is area_radius scaled by the area factor
 * plus 0.5, and the damage is scaled by the damage factor.
 */
using System.Collections.Generic;
using UnityEngine;

public class Bomber : Troops {
	List<UnitInfo> enemies;

	protected float areaRadius = 1f;
	
	public override void init(){
		base.init();
		areaRadius = _unitInfo.cardInfo.area_radius;
	}
	
	protected override void Attack(){
		enemies = BattleManager.instance.GetPlayerUnitsInArea(1-unitInfo.playerIndex, targetPosition, areaRadius * BattleManager.instance.AreaFactor(unitInfo.playerIndex, unitInfo.cardInfo.country) + 0.5f);
		
		Destroyable enemy;

		for (int i = 0; i<enemies.Count; ++i){
			if (enemies[i] != null && BattleManager.instance.MatchTargetAndType(unitInfo.cardInfo.target, enemies[i].cardInfo.type)){
				enemy = enemies[i].unit as Destroyable;				
				if (enemy != null && enemy.isAvailable) {
					enemy.MakeDamage((int)(damage * BattleManager.instance.DamageFactor(unitInfo.playerIndex, unitInfo.cardInfo.country)));
				}
			}
		}
		// The animations switch once per attack, after damage is dealt, even when nothing was hit.
		animSelfStop ();
		animFirePlay ();
	}

}

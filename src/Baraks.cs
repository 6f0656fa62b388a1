/*
 * Building that spawns units on a timer. init reads the spawn unit, level, interval and count from
 * its card and records the battle time. While the building is alive, Update builds card and unit
 * info through CardsFactory each time spawnTime has passed. The group is placed one row from the
 * building: y-1 for player 0 and y+1 for player 1. It is then submitted to BattleManager as a
 * move.
 */
using System.Collections.Generic;
using UnityEngine;

public class Baraks : Building {

	string spawnUnit;
	int spawnLevel;
	float spawnTime;
	int spawnCount;

	int playerIndex;
	CardInfo info;
	List<UnitInfo> spawnUnits;

	float time;
	
	public override void Start (){
		

		deathSound.Clear();
		deathSound.Add(NTSound.GetSound("baraksKill"));
		deathSound[0].audioSource.loop = false;
		
		base.Start ();
	}
	
	public override void init(){
		
		base.init();

		spawnTime = _unitInfo.cardInfo.spawn_time;
		spawnLevel = _unitInfo.cardInfo.spawn_level;
		spawnUnit = _unitInfo.cardInfo.spawn_unit;
		spawnCount = _unitInfo.cardInfo.spawn_count;

		side = BattleManager.instance.GetSide (unitInfo);
		playerIndex = unitInfo.playerIndex;

		time = GameTimer.instance.GetBattleTime();
	}
	
	public override void Update(){
		
		base.Update();
		
		if (isAlive) {
			if (GameTimer.instance.GetBattleTime() - time >= spawnTime){
				// Advancing time by exactly spawnTime keeps the schedule fixed. For example,
				// spawnTime 5 with a check at 5.2 makes the next spawn due at 10, not 10.2.
				time += spawnTime;
				createSoldiers();
			}
		}
		
	}
	
	protected override void  KillUnit (float delay = 1f){
		selfExplode.Play(true);
		deathSound [0].Play ();
		base.KillUnit(delay);
	}
	
	void createSoldiers(){
		info = CardsFactory.instance.GetCardInfo (spawnUnit, spawnLevel, 0f);
		Vector2 pos = new Vector2 ();
		pos.x = unitInfo.position.x;
		pos.y = (unitInfo.playerIndex == 0) ? unitInfo.position.y - 1 : unitInfo.position.y + 1;
		spawnUnits = CardsFactory.instance.GetUnitInfo (playerIndex, info, pos, spawnCount);
		
		BattleManager.instance.MakeMove(new CardMove (spawnUnits, GameTimer.instance.GetBattleTime()), 0);
		// Objects are instantiated here only for player 0. For player 1 the spawn exists only as
		// the move passed to BattleManager.
		if (playerIndex == 0) {
			UnitFactory.instance.CreateUnits (spawnUnits, spawnCount);
		}
	}
	
}

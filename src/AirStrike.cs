/*
 * Runs a support strike as a timed sequence. Once supportGo is set, the next Update starts
 * doEffect. doEffect drops four small bombs at random offsets, rescheduling itself through Invoke,
 * and then calls GoBomb for the main bomb. Each bomb shrinks over one second with LeanTween, and
 * on completion its sprite is hidden and its particle effect plays. Only the main bomb calls
 * MakeDamage. After that, the strike reports itself killed to BattleManager and its GameObject is
 * destroyed two seconds later.
 */
using UnityEngine;

public class AirStrike : Support {

	[Header ("_[Main] {AirStrike_Class}", order = 1)]
	[Header ("_______{AirStrike_Class}_______", order = 0)]

	public GameObject bomb;
	public ParticleSystem Efbomb;

	public GameObject[] bombs;
	public ParticleSystem[] Efbombs;
	
	bool _supportGo = false;
	public bool supportGo {
		get {return _supportGo;}
		set {_supportGo = value;}
	}
	
	int bombsDropped;
	
	public override void Start (){
		
		moveSound.Clear();
		attackSound.Clear();
		
		moveSound.Add(NTSound.GetSound("air_strikeMove"));
		moveSound[0].audioSource.loop = true;
		attackSound.Add(NTSound.GetSound("air_strikeAttack"));
		attackSound[0].audioSource.loop = false;
		
		base.Start ();
	}
	
	
	public override void init(){
		
		base.init();
		
		areaRadius = _unitInfo.cardInfo.area_radius;
		crownDamage = _unitInfo.cardInfo.crown_damage;
		damage = _unitInfo.cardInfo.damage;
	}
	
	public override void Update(){
		
		base.Update();			
		// The flag is cleared before doEffect runs, so one request starts the sequence only once.
		if (supportGo == true){
			supportGo = false;
			doEffect();	
		}
	}
		
	protected override void doEffect (){
		// bombsDropped starts at 0 and is not reset here, so bombs and Efbombs must each hold at
		// least four entries, indices 0 to 3.
		if (bombsDropped < 4) {
			float randx = Random.Range (-0.45f, 0.45f);
			float randy = Random.Range (-0.45f, 0.45f);
			// Copied so each tween callback keeps its own index after bombsDropped is incremented.
			int bombIndex = bombsDropped;
			// The offset is added to the bomb's current position and is up to ±0.45 on each axis.
			bombs[bombIndex].transform.position = new Vector2(bombs[bombIndex].transform.position.x + randx, bombs[bombIndex].transform.position.y + randy);
			bombs[bombIndex].GetComponent<SpriteRenderer>().enabled = true;
			Efbombs[bombIndex].Stop();
			
			moveSound [0].Play ();
			LeanTween.scale(bombs[bombIndex], new Vector2(0.5f,0.5f), 1f).onComplete = () => {
				attackSound [0].Play ();
				bombs[bombIndex].GetComponent<SpriteRenderer>().enabled = false;
				Efbombs[bombIndex].Play();
			};
			bombsDropped++;
			float time = Random.Range (0.1f, 0.35f);
			// Invoke finds the method by its name string, so doEffect must keep that name. Four
			// waits of 0.1 to 0.35 s each put GoBomb between 0.4 and 1.4 s after the first drop.
			Invoke ("doEffect", time);
		}
		else{
			GoBomb();
		}
	}
		
    protected virtual void GoBomb(){
		bomb.GetComponent<SpriteRenderer>().enabled = true;
		Efbomb.Stop();
		
		moveSound [0].Play ();
		// Damage, the kill report and destruction all wait for this one-second tween to finish.
		LeanTween.scale(bomb, new Vector2(0.5f,0.5f), 1f).onComplete = () => {	
			attackSound [0].Play ();
			bomb.GetComponent<SpriteRenderer>().enabled = false;
			Efbomb.Play();
			
			// The area is centred on the strike's own field position. Its radius is area_radius
			// times the area factor, plus 0.5.
			enemies = BattleManager.instance.GetPlayerUnitsInArea(1-unitInfo.playerIndex, unitInfo.position, areaRadius * BattleManager.instance.AreaFactor(unitInfo.playerIndex, unitInfo.cardInfo.country) + 0.5f);
			Destroyable enemy;

			for (int i = 0; i<enemies.Count; ++i){
				if (BattleManager.instance.MatchTargetAndType(unitInfo.cardInfo.target, enemies[i].cardInfo.type)){
					// Units whose card class is tower take crownDamage and must be available. All
					// other matching units take damage without the isAvailable check.
					if(enemies[i].cardInfo.cclass == "tower" ){
						if(enemies[i] != null){
							enemy = enemies[i].unit as Destroyable;
							if (enemy != null && enemy.isAvailable) {
								enemy.MakeDamage((int) (crownDamage * BattleManager.instance.DamageFactor(unitInfo.playerIndex, unitInfo.cardInfo.country)));
							}
						}	
					}
					else{

						if(enemies[i] != null){
							enemy = enemies[i].unit as Destroyable;
							if (enemy != null){
								enemy.MakeDamage((int) (damage * BattleManager.instance.DamageFactor(unitInfo.playerIndex, unitInfo.cardInfo.country)));
							}
						}
					}
				}
			}

			// After the kill report, the looping move sound is stopped and the GameObject is
			// destroyed after 2 s.
			BattleManager.instance.KillUnit(unitInfo);
			
			moveSound [0].Stop ();
			Destroy (this.gameObject,2f);			
			
		};	
	}

}

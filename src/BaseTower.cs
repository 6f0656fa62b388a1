/*
 * Tower that adds star and arena effects on death. KillUnit schedules starPath 0.9 s later, which
 * plays a random special sound and the star sound and shows a StarPath object chosen by player
 * index and by the left or right tower name. When a player-1 tower not named main falls, Anim
 * swaps the arena sprite and marks a block of clickCards cells with 3, depending on player 0's
 * score. ClearCells zeroes the 3×3 battlefield block around the tower.
 */
using UnityEngine;

public class BaseTower : Tower {

	[Header ("_[Sounds] {BaseTower_Class}", order = 1)]
	[Header ("_______{BaseTower_Class}______________", order = 0)]

	public NTSound starSound;
	public NTSound[] specSounds;

	protected override void setDirection(){}

	public override void Start (){
		
		attackSound.Clear();
		deathSound.Clear();
		
		attackSound.Add(NTSound.GetSound("TowerAttack"));
		attackSound[0].audioSource.loop = false;
		deathSound.Add(NTSound.GetSound("TowerKill1"));
		deathSound[0].audioSource.loop = false;
		deathSound.Add(NTSound.GetSound("TowerKill2"));
		deathSound[1].audioSource.loop = false;
		
		base.Start ();
	}

	public override void MakeDamage(int damage){
		base.MakeDamage(damage);
	}

	protected override void  KillUnit (float delay = 1f){
		// starPath is scheduled before the base kill and is found by its name string.
		Invoke ("starPath", 0.9f);
		base.KillUnit (delay);
		// Only player 1 towers other than main go on to Anim.
		if ((unitInfo.playerIndex == 0) || (unitInfo.cardInfo.name == "main")) {
			return;
		}
		Anim ();
	}
	protected void starPath(){
		// The upper bound is exclusive, so idx is 0 or 1. Player 1 shifts it to 2 or 3, so a
		// non-null specSounds needs four entries.
		int idx = UnityEngine.Random.Range(0, 2);
		if (unitInfo.playerIndex == 1) {
			idx += 2;
			if (unitInfo.cardInfo.name == "left"){
				if (BaseProfile.instance.tutorial) {
					MyGame.instance.kol[2].SetActive(false);
				}
				specSoundPlay (idx);
				starSoundPlay ();
				MyGame.instance.StarPath[3].SetActive(true);
			}
			else if (unitInfo.cardInfo.name == "right"){
				if (BaseProfile.instance.tutorial) {
					MyGame.instance.kol[1].SetActive(false);
				}
				specSoundPlay (idx);
				starSoundPlay ();
				MyGame.instance.StarPath[4].SetActive(true);
			}
		}
		else if (unitInfo.playerIndex == 0) {
			if (unitInfo.cardInfo.name == "left"){
				specSoundPlay (idx);
				starSoundPlay ();
				MyGame.instance.StarPath[0].SetActive(true);
			}
			else if (unitInfo.cardInfo.name == "right"){
				specSoundPlay (idx);
				starSoundPlay ();
				MyGame.instance.StarPath[1].SetActive(true);
			}
		}
	}
	private void Anim(){
		// Score 1 marks rows 9 to 12 in columns 3 to 10 for the left tower or columns 10 to 16 for
		// the right tower. Score 2 marks rows 9 to 12 in columns 3 to 16. Each marked cell is set
		// to 3, and any other score changes nothing.
		if (BattleManager.instance.GetPlayerScore (0) == 1) {
			if (unitInfo.cardInfo.name == "left"){
				MyGame.instance.ArenaCard.GetComponent<SpriteRenderer>().sprite = MyGame.instance.polya [1];
				for (var i = 9; i < 13; ++i) {
					for (var j = 3; j < 11; ++j) {
						MyGame.instance.clickCards[i, j] = 3;
					}
				}
			}
			else if (unitInfo.cardInfo.name == "right"){
				MyGame.instance.ArenaCard.GetComponent<SpriteRenderer>().sprite = MyGame.instance.polya [2];
				for (var i = 9; i < 13; ++i) {
					for (var j = 10; j < 17; ++j) {
						MyGame.instance.clickCards[i, j] = 3;
					}
				}
			}
		}
		else if (BattleManager.instance.GetPlayerScore (0) == 2) {
			MyGame.instance.ArenaCard.GetComponent<SpriteRenderer>().sprite = MyGame.instance.polya [3];
			for (var i = 9; i < 13; ++i) {
				for (var j = 3; j < 17; ++j) {
					MyGame.instance.clickCards[i, j] = 3;
				}
			}
		}
	}
	void starSoundPlay(){
		if (starSound != null) {
			starSound.Play ();
		}
	}
	void specSoundPlay(int idx = 0){
		if (specSounds != null) {
			specSounds [idx].Play ();
		}
	}

	public override void Update(){

		base.Update();

	}

	public override void init(){
		
		base.init ();
	}
	protected override void ClearCells(){
		// Both coordinates are truncated to int, and x and y run from position-1 to position+1.
		// battlefield is indexed [y, x].
		for (int x = (int)unitInfo.position.x - 1; x <= (int)unitInfo.position.x + 1; x++){
			for (int y = (int)unitInfo.position.y - 1; y <= (int)unitInfo.position.y + 1; y++){
				MyGame.instance.battlefield[y, x] = 0;
			}
		}
	}

	public override void animFireStop(){ 
		for (var i=0; i<fireAnimation.Length; i++){
			fireAnimation[i].Stop(true);
		}

		// Resets the head animation to time 0 as well as pausing it.
		headAnimation.speed = 0;
		headAnimation.SetTime(0);
	}
	
	public override void animFirePlay(){ 
		for (var i=0; i<fireAnimation.Length; i++){
			fireAnimation[i].Play(true);
		}
		
		headAnimation.speed = 1;

		attackSound [0].Play ();
	}
}

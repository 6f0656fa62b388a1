/*
 * B17 bomber. Before the base start it sets a turn radius of 3 and its own sounds. When the exit
 * timer ends it starts the looping move sound. On death it stops the move and attack sounds and
 * plays the death sound and explosion. Its move and self animation hooks do nothing, and firing
 * plays only the particle effects and the attack sound.
 */
using UnityEngine;

public class B17 : AirBomber {
	
	public override void Start (){
		
		turnRadius = 3f;
		
		moveSound.Clear();
		attackSound.Clear();
		deathSound.Clear();
		
		moveSound.Add(NTSound.GetSound("b17Move"));
		moveSound[0].audioSource.loop = true;
		attackSound.Add(NTSound.GetSound("b17Attack"));
		attackSound[0].audioSource.loop = false;
		deathSound.Add(NTSound.GetSound("b17Kill"));
		deathSound[0].audioSource.loop = false;
		
		base.Start ();
	}
	
	protected override void endExitTimer(){
		moveSound [0].audioSource.Play ();
		base.endExitTimer();
	}
	
	public override void Update(){
		base.Update ();
	}
	
	public override void init(){
		base.init();
	}
	
	protected override void  KillUnit (float delay = 1f){
		
		moveSound[0].audioSource.Stop();
		attackSound[0].audioSource.Stop();
		
		deathSound [0].audioSource.Play ();
		selfExplode.Play(true);
		base.KillUnit (delay);
	}
	
	public override void animFireStop(){ }
	
	public override void animFirePlay(){ 
		for (var i=0; i<fireAnimation.Length; i++){
			fireAnimation[i].Play(true);
		}
		
		attackSound [0].Play ();
	}
	
	public override void animSelfStop(){ }
	
	public override void animSelfPlay(){ }
	
}

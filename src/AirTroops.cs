/*
 * Animator and sound control for air troops. The animator runs at speed 0 until the IsExit flag is
 * set, and base initialisation is deferred until endExitTimer marks the unit inited. The fire and
 * move methods toggle IsMoving and the animator speed, and they drive the looping move sound and
 * the one-shot attack sound.
 */
using UnityEngine;

public class AirTroops : Troops {

	public override void Start (){
		
		selfAnimation.speed = 0;
		
		moveSound.Clear();
		attackSound.Clear();
		deathSound.Clear();
		
		moveSound.Add(NTSound.GetSound("air_troopsMove"));
		moveSound[0].audioSource.loop = true;
		attackSound.Add(NTSound.GetSound("air_troopsAttack"));
		attackSound[0].audioSource.loop = false;
		deathSound.Add(NTSound.GetSound("air_troopsKill"));
		deathSound[0].audioSource.loop = false;
		
		base.Start ();
	}	
	
	protected override void setDirection(){}
	
	public override void Update(){
		base.Update ();
	}
	
	public override void init(){		
		// Calls made before endExitTimer sets isInited do nothing. endExitTimer then calls init
		// again to run the base setup once the exit animation is over.
		if (isInited) {
			base.init();		
		}		
	}
	
	protected override void updateExitTimer(float val){
		if (selfAnimation.GetBool("IsExit")){
			selfAnimation.speed = 1;
		}
	}
	 
	
	
	protected override void endExitTimer(){
		selfAnimation.SetBool("IsExit", false);
		selfAnimation.speed = 0;
		isInited = true;
		init();
	}
	
	protected override void  KillUnit (float delay = 1f){
		// Stops whichever animation IsMoving says is active. It then fades the sprite to
		// transparent over one second and plays the death sound before the base kill.
		if (selfAnimation.GetBool ("IsMoving")) {
			animSelfStop ();
		} else {
			animFireStop ();
		}
		LeanTween.alpha(selfSprite.gameObject, 0f, 1f);
		deathSound [0].Play ();
		base.KillUnit (delay);
	}
	
	public override void animFireStop(){ 
		selfAnimation.SetBool("IsMoving", false);
		for (var i=0; i<fireAnimation.Length; i++){
			fireAnimation[i].Stop(true);
		}
		
		selfAnimation.speed = 0;
	}
	
	public override void animFirePlay(){ 
		selfAnimation.SetBool("IsMoving", false);
		for (var i=0; i<fireAnimation.Length; i++){
			fireAnimation[i].Play(true);
		}
		
		selfAnimation.speed = 1;	
		attackSound [0].Play ();
	}
	
	public override void animSelfStop(){ 
		selfAnimation.SetBool("IsMoving", true);
		selfAnimation.speed = 0;
		
		moveSound [0].Stop ();
	}
	
	public override void animSelfPlay(){ 
		selfAnimation.SetBool("IsMoving", true);
		selfAnimation.speed = 1;
		
		moveSound [0].Play ();
	}
	
}

/*
 * Tower variant with its own attack and death sounds. It turns its head toward the active target
 * with a 0.2 s tween, and it starts or stops fire particles and the head animation together with
 * attacks.
 */
using UnityEngine;

public class D44 : Tower {
	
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
	
	protected override void rotate(){
		
		int angle = 0;
		
		Vector3 pos = (unitInfo.position - activeTarget.position);
		// Atan2 gets (x, y) in that order, so the angle is measured from +y. A target straight
		// below gives 0° and a target to the left gives 90°.
		float direction = Mathf.Atan2 (pos.x, pos.y) * Mathf.Rad2Deg + angle;
		// A new turn starts only when no tween is running on the head, so the head can trail a
		// moving target by up to 0.2 s.
		if (!LeanTween.isTweening (headGO)) {
			LeanTween.rotateZ (headGO, direction, 0.2f).setOnComplete (() => {
				LeanTween.cancel(headGO);	
			});
		}
	}
	
	public override void MakeDamage(int damage){
		base.MakeDamage(damage);
	}
	
	protected override void  KillUnit (float delay = 1f){

		base.KillUnit(delay);
	}
	
	public override void Update(){
		
		base.Update();
		
	}
	public override void init(){
		
		base.init ();
		
	}
	
	
	public override void animFireStop(){
		
		for (var i=0; i<fireAnimation.Length; i++){
			fireAnimation[i].Stop(true);
		}
		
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

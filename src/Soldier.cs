/*
 * Sets up Soldier's sounds and drives a single Animator through IsMoving and speed. On death the
 * running state is halted and the sprite fades out instead of exploding.
 */
using UnityEngine;

public class Soldier : Troops 
{
	public override void Start()
	{
		this.moveSound.Clear();
		this.attackSound.Clear();
		this.deathSound.Clear();

		this.moveSound.Add(NTSound.GetSound("soldiersMove"));
		this.moveSound[0].audioSource.loop = true;
		this.attackSound.Add(NTSound.GetSound("soldiersAttack"));
		this.attackSound[0].audioSource.loop = false;
		this.deathSound.Add(NTSound.GetSound("soldiersKill"));
		this.deathSound[0].audioSource.loop = false;

		base.Start();
	}
	// Update is called once per frame
	public override void Update () 
	{
		base.Update ();
	}

	public override void init()
	{
		base.init();
	}

	protected override void KillUnit(float delay = 1f)
	{
		// IsMoving picks which state to halt, so moving soldiers freeze mid-walk and firing ones
		// mid-shot.
		if(this.selfAnimation.GetBool("IsMoving"))
		{
			this.animSelfStop();
		}else
		{
			this.animFireStop();
		}

		// The sprite fades to transparent over one second.
		LeanTween.alpha(this.selfSprite.gameObject, 0f, 1f);

		this.deathSound[0].Play();

		base.KillUnit(delay);
	}

	public override void animFireStop()
	{
		this.selfAnimation.SetBool("IsMoving", false);

		for(int k = 0; k < this.fireAnimation.Length; k++)
			this.fireAnimation[k].Stop(true);

		this.selfAnimation.speed = 0f;
	}

	public override void animFirePlay()
	{
		this.selfAnimation.SetBool("IsMoving", false);

		for(int k = 0; k < this.fireAnimation.Length; k++)
			this.fireAnimation[k].Play(true);

		this.selfAnimation.speed = 1f;
		this.attackSound[0].Play();
	}

	public override void animSelfStop()
	{
		// Speed 0 with IsMoving true holds the walking pose.
		this.selfAnimation.SetBool("IsMoving", true);
		this.selfAnimation.speed = 0f;
		this.moveSound[0].Stop();
	}

	public override void animSelfPlay()
	{
		this.selfAnimation.SetBool("IsMoving", true);
		this.selfAnimation.speed = 1f;
		this.moveSound[0].Play();
	}
}

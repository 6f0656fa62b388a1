/*
 * Sets up Moto_troops with one looping move sound, one attack sound and two death sounds, picked
 * at random on death. Its hooks drive a single Animator through the IsMoving flag and speed,
 * freezing rather than swapping the pose when a state stops.
 */
using UnityEngine;

public class Moto_troops : Troops 
{
	public override void Start()
	{
		this.moveSound.Clear();
		this.attackSound.Clear();
		this.deathSound.Clear();

		this.moveSound.Add(NTSound.GetSound("moto_troopsMove"));
		this.moveSound[0].audioSource.loop = true;
		this.attackSound.Add(NTSound.GetSound("moto_troopsAttack"));
		this.attackSound[0].audioSource.loop = false;
		this.deathSound.Add(NTSound.GetSound("moto_troops1Kill"));
		this.deathSound[0].audioSource.loop = false;
		this.deathSound.Add(NTSound.GetSound("moto_troops2Kill"));
		this.deathSound[1].audioSource.loop = false;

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
		// Only the state marked by IsMoving is halted before the explosion.
		if(this.selfAnimation.GetBool("IsMoving"))
		{
			this.animSelfStop();
		}else
		{
			this.animFireStop();
		}
		
		this.selfExplode.Play(true);
		// Random.Range with int bounds excludes the upper one, so this picks index 0 or 1.
		this.deathSound[Random.Range(0, 2)].Play();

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
		// Speed 0 with IsMoving still true holds the moving pose.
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

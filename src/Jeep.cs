/*
 * Gives Jeep a looping move sound, an attack and a death sound, and keeps its body and head
 * animations from running together: starting either one stops the other first.
 */
using UnityEngine;

public class Jeep : Troops 
{
	public override void Start()
	{
		this.moveSound.Clear();
		this.attackSound.Clear();
		this.deathSound.Clear();

		this.moveSound.Add(NTSound.GetSound("jeepMove"));
		this.moveSound[0].audioSource.loop = true;
		this.attackSound.Add(NTSound.GetSound("jeepAttack"));
		this.attackSound[0].audioSource.loop = false;
		this.deathSound.Add(NTSound.GetSound("jeepKill"));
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
		// Both stops run because the unit may die either moving or firing.
		this.animFireStop();
		this.animSelfStop();
		
		this.selfExplode.Play(true);
		this.deathSound[0].Play();

		base.KillUnit(delay);
	}

	public override void animFireStop()
	{
		for(int k = 0; k < this.fireAnimation.Length; k++)
			this.fireAnimation[k].Stop(true);

		// Freezing the head and rewinding to time 0 leaves it on its first frame for the next
		// burst.
		this.headAnimation.speed = 0f;
		this.headAnimation.SetTime(0f);
	}

	public override void animFirePlay()
	{
		this.animSelfStop();

		for(int k = 0; k < this.fireAnimation.Length; k++)
			this.fireAnimation[k].Play(true);

		this.headAnimation.speed = 1f;
		this.attackSound[0].Play();
	}

	public override void animSelfStop()
	{
		this.selfAnimation.speed = 0f;
		this.moveSound[0].Stop();
	}

	public override void animSelfPlay()
	{
		this.animFireStop();
		this.selfAnimation.speed 	= 1f;
		this.moveSound[0].Play();
	}
}

/*
 * Sets Ju87's turn radius to 2 and its sounds before base.Start, and starts its move loop when the
 * exit timer ends. Firing plays particles and the attack sound; the stop and move hooks are empty.
 */
using UnityEngine;

public class Ju87 : AirBomber 
{
	public override void Start()
	{
		this.turnRadius = 2f;

		this.moveSound.Clear();
		this.attackSound.Clear();
		this.deathSound.Clear();

		this.moveSound.Add(NTSound.GetSound("ju87Move"));
		this.moveSound[0].audioSource.loop = true;
		this.attackSound.Add(NTSound.GetSound("ju87Attack"));
		this.attackSound[0].audioSource.loop = false;
		this.deathSound.Add(NTSound.GetSound("ju87Kill"));
		this.deathSound[0].audioSource.loop = false;

		base.Start();
	}

	protected override void endExitTimer ()
	{
		this.moveSound[0].audioSource.Play();
		base.endExitTimer ();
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
		// Both running sounds are cut on their AudioSources so only the death sound plays with the
		// explosion.
		this.moveSound[0].audioSource.Stop();
		this.attackSound[0].audioSource.Stop();
		this.deathSound[0].audioSource.Play();
		this.selfExplode.Play(true);

		base.KillUnit(delay);
	}

	public override void animFireStop()
	{
	}

	public override void animFirePlay()
	{
		for(int k = 0; k < this.fireAnimation.Length; k++)
		{
			this.fireAnimation[k].Play(true);
		}

		this.attackSound[0].Play();
	}

	public override void animSelfStop()
	{
	}

	public override void animSelfPlay()
	{
	}
}

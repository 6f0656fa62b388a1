/*
 * Sets up Il2's sounds and starts its move loop when the exit timer ends. Firing plays the
 * particles and attack sound, while the stop and move hooks do nothing.
 */
using UnityEngine;

public class Il2 : AirStriker 
{

	public override void Start()
	{
		this.moveSound.Clear();
		this.attackSound.Clear();
		this.deathSound.Clear();

		this.moveSound.Add(NTSound.GetSound("il2Move"));
		this.moveSound[0].audioSource.loop = true;
		this.attackSound.Add(NTSound.GetSound("il2Attack"));
		this.attackSound[0].audioSource.loop = false;
		this.deathSound.Add(NTSound.GetSound("il2Kill"));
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
		// Move and attack audio are cut on their AudioSources before the death sound and explosion
		// start.
		moveSound[0].audioSource.Stop();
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

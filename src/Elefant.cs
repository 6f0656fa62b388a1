/*
 * Gives Elefant its move, attack and death sounds, registered before base.Start, and maps its four
 * animation hooks onto the Animator's IsMoving flag and speed, with fire particles and sounds
 * alongside.
 */
using UnityEngine;

public class Elefant : Bomber {

	public override void Start()
	{
		this.moveSound.Clear();
		this.attackSound.Clear();
		this.deathSound.Clear();

		this.moveSound.Add(NTSound.GetSound("elefantMove"));
		this.moveSound[0].audioSource.loop = true;
		this.attackSound.Add(NTSound.GetSound("elefantAttack"));
		this.attackSound[0].audioSource.loop = false;
		this.deathSound.Add(NTSound.GetSound("elefantKill"));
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
		// IsMoving shows which state was last entered, so only that one is halted before the
		// explosion and death sound.
		if(this.selfAnimation.GetBool("IsMoving"))
		{
			this.animSelfStop();
		}else
		{
			this.animFireStop();
		}

		this.selfExplode.Play(true);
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
		{
			// Clearing first restarts the particles from empty instead of adding to ones still
			// alive.
			this.fireAnimation[k].Clear(true);
			this.fireAnimation[k].Play(true);
		}

		this.selfAnimation.speed = 1f;
		this.attackSound[0].Play();
	}

	public override void animSelfStop()
	{
		// Stopping keeps IsMoving true and sets speed 0, freezing the moving pose rather than
		// switching it.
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

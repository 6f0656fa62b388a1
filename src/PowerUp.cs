/*
 * Runs a timed power-up for one player. init starts it in BattleManager and shows that player's
 * medal with the country's sprites. Update drains the medal from the status and keeps the rating
 * sound going; once the status is negative it hides the medal, removes the unit, stops the sound
 * and destroys the object.
 */
using UnityEngine;
using UnityEngine.UI;

public class PowerUp : Unit 
{
	public override void init()
	{
		base.init();

		BattleManager.instance.StartPowerUp(unitInfo.playerIndex, unitInfo.cardInfo);

		MyGame.instance.Medal[unitInfo.playerIndex].GetComponent<Image>().sprite = Resources.Load<Sprite>("game/mass_effects/" + unitInfo.cardInfo.country + "1");
		MyGame.instance.Medal[unitInfo.playerIndex].transform.parent.GetComponent<Image>().sprite = Resources.Load<Sprite>("game/mass_effects/" + unitInfo.cardInfo.country + "2");

		MyGame.instance.Medal[unitInfo.playerIndex].transform.parent.gameObject.SetActive(true);
	}

	public override void Update()
	{
		base.Update();

		if(isAvailable)
		{
			float value = BattleManager.instance.GetPowerUpStatus(unitInfo.playerIndex, unitInfo.cardInfo.country);

			// Clamping keeps the fill at empty instead of negative in the frame before cleanup.
			MyGame.instance.Medal[unitInfo.playerIndex].GetComponent<Image>().fillAmount = Mathf.Max(value, 0f);

			// The rating sound is restarted whenever it is not playing.
			if(!NTSound.GetSound(unitInfo.cardInfo.country + "Rating").audioSource.isPlaying)
			{
				NTSound.GetSound(unitInfo.cardInfo.country + "Rating").PlayOneShot();
			}

			if(value < 0f)
			{
				MyGame.instance.Medal[unitInfo.playerIndex].transform.parent.gameObject.SetActive(false);
				BattleManager.instance.KillUnit(unitInfo);

				NTSound.GetSound(unitInfo.cardInfo.country + "Rating").Stop();

				Destroy(this.gameObject, 0f);
			}
		}
	}
}

/*
 * Writes profile values into the header labels each time BaseProfile raises
 * InterfaceValuesChanged, subscribing in Awake and unsubscribing in OnDestroy. Any unassigned
 * label is skipped.
 */
using UnityEngine;
using UnityEngine.UI;

public class InterfaceManager : MonoBehaviour 
{
	public Text goldLabel;
	public Text metalLabel;
	public Text expLabel;
	public Text levelLabel;
	public InputField playerName;
	public Text ratingLabel;
	public Slider expSlider;
	public Image ratingPad;
	
	public Sprite[] padsForRating;
	
	void Awake()
	{
		BaseProfile.instance.InterfaceValuesChanged += UpdateValues;
	}
	
	void UpdateValues()
	{
		if (goldLabel != null) {
			goldLabel.text = BaseProfile.instance.gold.ToString();
		}
		
		if(metalLabel != null)
		{
			metalLabel.text = BaseProfile.instance.metal.ToString();
		}

		if(levelLabel != null)
		{
			levelLabel.text = BaseProfile.instance.level.ToString();
		}

		if (playerName != null) {
			playerName.text = BaseProfile.instance.playerName;
			// UpdateValues runs on every change, so old listeners are removed first; otherwise
			// SetPlayerName would fire once for each past update.
			playerName.onEndEdit.RemoveAllListeners();
			playerName.onEndEdit.AddListener(
				newName =>
				{
					// An empty entry restores the stored name, and nothing is sent.
					if (string.IsNullOrEmpty(newName)) {
						playerName.text = BaseProfile.instance.playerName;
						return;
					}
					BaseProfile.instance.playerName = newName;
					StartCoroutine(LoginManager.SetPlayerName(newName));
				});
		}
		
		if(ratingLabel != null)
		{
			ratingLabel.text = BaseProfile.instance.rating.ToString();
		}
		
		if(expLabel != null)
		{
			// At or past the last level the bar is full and has no text. Otherwise level 1 reads
			// expToNextLevel[0]; example: 150 of 300 shows "150/300" with the slider at 0.5.
			// expSlider must be assigned whenever expLabel is.
			if (BaseProfile.instance.level >= BaseProfile.expToNextLevel.Length) {
				expLabel.text = string.Empty;
				expSlider.value = 1;
				
			} else {
				expLabel.text = BaseProfile.instance.trunkExp.ToString() + "/" + BaseProfile.expToNextLevel[BaseProfile.instance.level-1];
				expSlider.value = (float)BaseProfile.instance.trunkExp/BaseProfile.expToNextLevel[BaseProfile.instance.level-1];
			}

		}
		if (ratingPad != null && padsForRating != null && padsForRating.Length > 0) {
			// Example: a rating of 450 gives 2.25, truncated to pad 2; the result is clamped to
			// the array's bounds.
			int index = (int)(BaseProfile.instance.rating / 200.0f); // one pad for 200 points
			
			if (index < 0) {
				index = 0;
			}
			if (index > padsForRating.Length - 1) {
				index = padsForRating.Length - 1;
			}
			
			ratingPad.sprite = padsForRating[index];
		}
	}

	/// <summary>
	/// Sets the tutorial flag and then loads the Game scene.
	/// </summary>
	public void StartTutorialGame()
	{
		BaseProfile.instance.tutorial = true;
		Main.instance.LoadScene ("Game");
	}
	
	void OnDestroy()
	{
		BaseProfile.instance.InterfaceValuesChanged -= UpdateValues;
	}
}

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Linq;

/// <summary>
/// Gameplay screen; keeps the last awakened instance in a static for global access.
/// </summary>
public class Game : Main
{
    #region Fields
	[Header("Dialogs")]
	public PopupPanel finishPopup;
	public PopupPanel pausePopup;


    /// <summary> Finish with 0, 1, or 2 stars available for this level. Set in inspector</summary>
    public int levelStars;

    /// <summary> Finish with 0, 1, or 2 stars available for this level. Set from OP or defaults </summary>
    public int levelStars2;

    bool _started;
    #endregion
    #region Properties
    public static Game gameInstance
    {
		get
        {
			return _gameInstance;
        }
    }
    #endregion
	static Game _gameInstance;
	#region Methods
	protected override void Awake()
    {
        base.Awake();

        _gameInstance = this;

        
    }

	
    bool isFinishInvoked;

    /// <summary>
    /// success of 0 or -1 plays the lose sound, any other value the win sound.
    /// </summary>
    public void InvokeFinish(float delay, int success = 0)
    {
        // Each call adds one more listener, so calling this twice plays the sound twice when the
        // panel opens.
        finishPopup.onPanelOpened.AddListener(() => {
		
			if(success == 0 || success == -1)
			{
				NTSound.GetSound("Lose").PlayOneShot();
			} else
			{
				NTSound.GetSound("Win").PlayOneShot();
			}
		});

		StarFinishPopup starFinishPopup = finishPopup.GetComponent<StarFinishPopup>();

		starFinishPopup.Configure(success, levelStars, levelStars2);

		// The popup opens after delay seconds, by method name.
		Invoke("ShowFinish", delay);
	}

	public void ShowFinish()
	{
		finishPopup.OpenPanel(false);
	}
	#endregion
}

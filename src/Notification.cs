/*
 * Draws one notification box with IMGUI. Start places the box one box-height above its
 * predecessor, and OnGUI slides it down while UnityNotificationBar.showingNewMessage is set. After
 * onScreenTime seconds a coroutine fades the box out and destroys it, and OnDestroy then updates
 * the bar's shared count and list.
 */
using UnityEngine;
using System.Collections;

public class Notification : MonoBehaviour
{

  public float onScreenTime = 4f;

  public float fadeOutSpeed = .02f;

  public float box_height = 30;

  public float position_x;

  private float position_y;

  public float box_width;

  public GUISkin notificationSkin;

  public string myMessage;

  float myTimer = 0;

  private float myAlpha = 1f;

  private bool isFading = false;

  public int id;


  void Awake()
  {
    box_width = Screen.width;
  }

  void Start()
  {

    // A Unity object converts to false when it is null or destroyed, so a missing predecessor puts
    // this box at -box_height, just above the top edge; with a predecessor at 0 and a height of
    // 30, this box starts at -30.
    Notification bottomNotification = UnityNotificationBar.existingMessages.Find(x => x.id == id - 1);

    if (bottomNotification)
    {
      position_y = bottomNotification.position_y - box_height;
    }
    else
      position_y = -box_height;
  }


  void Update()
  {
    myTimer += Time.deltaTime;

    // The isFading flag makes FadeOut start only once, even though the timer keeps exceeding
    // onScreenTime on every later frame.
    if (myTimer > onScreenTime && isFading == false)
    {
      isFading = true;
      StartCoroutine(FadeOut());
    }
  }

  void OnGUI()
  {
    GUI.skin = this.notificationSkin;

    if (UnityNotificationBar.showingNewMessage)
      position_y += 1;

    // Clamps the box to the lowest slot: with 3 messages and a height of 30, y stops at 60, and
    // the first box to reach that slot clears the shared flag, which ends the slide for every box.
    if (position_y >= box_height * (UnityNotificationBar.numberOfExistingMessages - 1))
    {
      position_y = box_height * (UnityNotificationBar.numberOfExistingMessages - 1);
      UnityNotificationBar.showingNewMessage = false;
    }

    Color colorTemp = GUI.color;
    colorTemp.a = myAlpha;
    GUI.color = colorTemp;

	GUI.Box(new Rect(position_x, position_y, box_width, box_height), myMessage);
  }


  IEnumerator FadeOut()
  {
    while (myAlpha > 0)
    {
      // Lowers alpha once per frame; at the default 0.02 the loop ends after about 50 frames, and
      // then the object is destroyed.
      myAlpha -= fadeOutSpeed;

      yield return null;
    }

    Destroy(gameObject);
  }



  void OnDestroy()
  {
    UnityNotificationBar.numberOfExistingMessages--;

    if (UnityNotificationBar.existingMessages.Contains(this))
      UnityNotificationBar.existingMessages.Remove(this);
  }

}

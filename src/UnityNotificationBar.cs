/*
 * Static entry point for on-screen notifications. The first use runs the static constructor, which
 * builds a persistent host object with this component and a skin loaded from Resources. UNotify
 * adds a child object with a configured Notification for each message. It keeps shared counters
 * and a list that Notification instances read and update as they slide and fade. When messages
 * exceed maxSimultaneouslyMessages, the earliest one still on its timer is cut short.
 */
using System.Collections.Generic;
using UnityEngine;

public class UnityNotificationBar : MonoBehaviour {

  int numberOfMessagesCurrentlyDisplayed;
  int timeDelay;
  
  public static UnityNotificationBar unbScript;
  public static GameObject unbGameObject;
  public GUISkin unbSkin;

  private static float _onScreenTime = 4f;
  private static float _fadeOutSpeed = 0.02f;
  private static float _box_height = 30f;
  private static float _position_x = 0f;
  private static float _box_width = Screen.width;


  public static bool showingNewMessage = false;
  public static int numberOfExistingMessages = 0;
  public static int numberOfCreatedMessages = 0;


  public static List<Notification> existingMessages;
  //how many messages are allowed to display/be created at the same time.
  public static int maxSimultaneouslyMessages = 3;


  //creates the GameObject with the script and sets defaults
    static UnityNotificationBar()
    {
        CreateNotificationBarGameObject();
    }
    
    /// <summary>
    /// Only non-negative values replace the stored defaults; a negative argument keeps the current
    /// value.
    /// </summary>
    private static void SetNotificationParameters(float onScreenTime, 
                                                  float fadeOutSpeed, 
                                                  float box_height, 
                                                  float position_x,
                                                  float box_width)
    { 
        if(onScreenTime >= 0) _onScreenTime = onScreenTime;
        if(fadeOutSpeed >= 0) _fadeOutSpeed = fadeOutSpeed;
        if(box_height >= 0) _box_height = box_height;
        if(position_x >= 0) _position_x = position_x;
        if(box_width >= 0) _box_width = box_width;
    }



  public static void UNotify(string message)
  {
    GameObject notificationObject = new GameObject();

    notificationObject.name = "Notification" + numberOfCreatedMessages.ToString();

    notificationObject.transform.SetParent(unbGameObject.transform);

    Notification notificationScript = notificationObject.AddComponent<Notification>();
    // The id is the creation count before it is incremented, so ids run 0, 1, 2 and so on, and
    // Notification.Start looks for its neighbor at id - 1.
    notificationScript.id = numberOfCreatedMessages;
    notificationScript.notificationSkin = unbScript.unbSkin;    


    notificationScript.myMessage = message;
    // These values are set after AddComponent, which already ran Notification.Awake, so they
    // override the screen width that Awake assigned.
    notificationScript.onScreenTime = _onScreenTime;
    notificationScript.fadeOutSpeed = _fadeOutSpeed;
    notificationScript.box_height = _box_height;
    notificationScript.position_x = _position_x;
    notificationScript.box_width = _box_width;


    numberOfExistingMessages++;
    numberOfCreatedMessages++;

    // With a maximum of 3, a fourth message sets the first listed message that is still timed to
    // onScreenTime 0, so its Update starts the fade on the next frame.
    if (numberOfExistingMessages > maxSimultaneouslyMessages)
    {
      for (int i = 0; i < existingMessages.Count; i++)
      {
        if (existingMessages[i].onScreenTime > 0)
        {
          existingMessages[i].onScreenTime = 0;
          break;
        }
      }

    }

    if (existingMessages == null)
      existingMessages = new List<Notification>();

    existingMessages.Add(notificationScript);

    // Makes every Notification slide down in OnGUI until one of them reaches the lowest slot.
    showingNewMessage = true;
  }

    
  static void CreateNotificationBarGameObject()
  {
    unbGameObject = new GameObject();
    // Keeps the host and its notification children across scene loads.
    DontDestroyOnLoad(unbGameObject);
    unbGameObject.name = "Unity Notification Bar";

    unbScript = unbGameObject.AddComponent<UnityNotificationBar>();

    unbScript.unbSkin = Resources.Load<GUISkin>("UNB_Skin");
  }

}

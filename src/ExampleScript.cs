/*
 * Demo scene script for UnityNotificationBar. Each frame it stretches the TestBackground
 * GUITexture over the whole screen. It draws two centered buttons: one posts seven sample messages
 * in turn, and the other posts a fixed achievement text.
 */
using UnityEngine;

public class ExampleScript : MonoBehaviour
{

  GUISkin notificationSkin;
  int messageNumber = 0;

  GameObject testBackgroundObject;
  GUITexture testBackgroundGuiTexture;

  void Start()
  {
    testBackgroundObject = GameObject.Find("TestBackground");
    // Requires a GameObject named TestBackground that carries a GUITexture, because Update reads
    // this reference every frame without a null check.
    testBackgroundGuiTexture = testBackgroundObject.GetComponent<GUITexture>();
  }

  void Update()
  {
    // pixelInset returns a Rect struct, so it is changed as a local copy and then assigned back;
    // editing it in place would not affect the texture.
    Rect tempPixelInset = testBackgroundGuiTexture.pixelInset;
    tempPixelInset.width = Screen.width;
    tempPixelInset.height = Screen.height;
    testBackgroundGuiTexture.pixelInset = tempPixelInset;
  }

  void OnGUI()
  {
    // An x of Screen.width / 2 - 60 centers the 120-pixel-wide button; on an 800-pixel-wide screen
    // x is 340, and the button sits 50 pixels above the bottom edge.
    if (GUI.Button(new Rect((Screen.width / 2 - 60), (Screen.height - 50), 120, 25), "Basic Message"))
    {
      UnityNotificationBar.UNotify(GetMessage());

      messageNumber++;

      // Wraps after case 6 so messageNumber stays within 0 to 6 and GetMessage always finds a
      // matching case.
      if (messageNumber > 6)
        messageNumber = 0;
    }

    if (GUI.Button(new Rect((Screen.width / 2 - 60), (Screen.height - 80), 120, 25), "Achievement"))
    {
      UnityNotificationBar.UNotify("Achievement Unlocked!  500 Experience Points!");
    }
  }


  string GetMessage()
  {
    string message = string.Empty;

    switch (messageNumber)
    {
      case 0:
        message = "The Unity Notification Bar is easy to use with just one line of code..";
        break;

      case 1:
        message = "UnityNotificationBar.UNotify('Your message'); is all you need! The bar does the rest!";
        break;

      case 2:
        message = "Use it for Achievements, Chat, Debugging, Help Tips or anything else...";
        break;

      case 3:
        message = "The Unity Notification bar is easy to modify..";
        break;

      case 4:
        message = "Change the background and font just my modifying the GUI skin for the bar in the inspector.";
        break;

      case 5:
        message = "You can also customize the size and position of the bar, the on-screen time and fade speed!";
        break;

      case 6:
        message = "It's so simple! And it's time and $$$ saved for you!";
        break;
    }
    return message;
  }
}

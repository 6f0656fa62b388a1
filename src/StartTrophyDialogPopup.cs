/*
 * Asks the player to confirm starting a locked chest. Open stores the slot and shows the chest's
 * duration, and confirming sends start_trophy for that slot, applies the server's reply and closes
 * the dialog.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

/// <summary>
/// Asks whether to start a locked chest; the confirm button starts it on the server.
/// </summary>
public class StartTrophyDialogPopup : PopupPanel
{
    public Text messageText;
    public Button confirmButton;

    TrophyObject trophy;

    void Awake()
    {
        // The listener is added once; each click uses whichever trophy the latest Open stored.
        confirmButton.onClick.AddListener(() => StartCoroutine(StartTrophy()));
    }

    public void Open(TrophyObject trophy)
    {
        this.trophy = trophy;
        AMUtils.AMJSONObject row = TrophyBalance.rows.Find(r => r.HasField("trophy_id") && r.GetField("trophy_id").str == trophy.trophyType);
        // Uses the trophy table row whose trophy_id matches the slot's type, and shows 0 seconds
        // when no row or no time field exists.
        long seconds = row != null && row.HasField("time") ? (long)row.GetField("time").n : 0;
        messageText.text = Localization.GetText("trophy_start") + " " + TrophyManager.TimeToString(seconds);
        OpenPanel();
    }

    IEnumerator StartTrophy()
    {
        WWW www = trophy.Request("start_trophy");
        while (!www.isDone)
        {
            yield return null;
        }
        AMUtils.AMJSONObject reply = new AMUtils.AMJSONObject(www.text, false);
        // A reply counts as started only with no error and an END_TIME field.
        if (www.error == null && reply.HasField("END_TIME"))
        {
            trophy.SetState(reply);
        }
        else
        {
            Debug.LogError("start_trophy failed: " + (www.error ?? www.text));
        }
        // The dialog closes whether the start succeeded or failed.
        ClosePanel();
    }
}

using UnityEngine;
using UnityEngine.UI;
using System.Collections;

/// <summary>
/// One trophy slot: a Locked chest is started through the dialog, an InProgress one counts down, a Ready one is opened
/// on the server and its loot shown.
/// </summary>
public class TrophyObject : MonoBehaviour
{
    public enum ProgressStatus
    {
        Locked,
        InProgress,
        Ready
    }

    /// <summary> False while a slot chest is being opened: only one runs at a time. </summary>
    public static bool canStartProgress = true;

    public Button button;
    public Text titleText;
    public Text timerText;

    public ProgressStatus status;
    public int slotID;
    public string trophyType = string.Empty;

    long endTime;
    int currentWin;
    int needWin;
    bool ticking;

    void Awake()
    {
        button.onClick.AddListener(OnClick);
    }

    void OnDestroy()
    {
        if (ticking && TrophyManager.instance != null)
        {
            TrophyManager.instance.everySecond -= UpdateView;
        }
    }

    public void InitObject(int slotID, string type, string status, string startTime, string endTime, string count, int currentWin, int needWin)
    {
        this.slotID = slotID;
        trophyType = type;
        this.status = (ProgressStatus)System.Enum.Parse(typeof(ProgressStatus), status);
        long.TryParse(endTime, out this.endTime);
        this.currentWin = currentWin;
        this.needWin = needWin;
        if (!ticking)
        {
            ticking = true;
            TrophyManager.instance.everySecond += UpdateView;
        }
        UpdateView();
    }

    /// <summary>
    /// The manager reports every expired timer; only this slot's turns it Ready.
    /// </summary>
    public void OnExpire(string tID)
    {
        if (tID == slotID.ToString() && status == ProgressStatus.InProgress)
        {
            status = ProgressStatus.Ready;
            UpdateView();
        }
    }

    void UpdateView()
    {
        titleText.text = trophyType;
        if (trophyType == string.Empty)
        {
            timerText.text = string.Empty;
        }
        else if (status == ProgressStatus.InProgress)
        {
            timerText.text = TrophyManager.TimeToString(System.Math.Max(0, endTime / 1000 - TrophyManager.instance.localTime));
        }
        else if (status == ProgressStatus.Ready)
        {
            timerText.text = Localization.GetText("trophy_ready");
        }
        else
        {
            timerText.text = needWin > 0 ? currentWin + "/" + needWin : Localization.GetText("trophy_locked");
        }
    }

    void OnClick()
    {
        if (status == ProgressStatus.Ready)
        {
            StartCoroutine(Open());
        }
        else if (status == ProgressStatus.Locked && slotID > 1 && trophyType != string.Empty && canStartProgress)
        {
            TrophyManager.instance.startTrophyDialogPopup.Open(this);
        }
        else
        {
            NTSound.PlayOneShot("wrong");
        }
    }

    /// <summary>
    /// Asks the server for the chest, hands the loot to the manager and takes the slot's new state.
    /// </summary>
    IEnumerator Open()
    {
        WWW www = Request("open_trophy");
        while (!www.isDone)
        {
            yield return null;
        }
        AMUtils.AMJSONObject reply = new AMUtils.AMJSONObject(www.text, false);
        if (www.error != null || !reply.HasField("trophy"))
        {
            Debug.LogError("open_trophy failed: " + (www.error ?? www.text));
            yield break;
        }
        TrophyManager.instance.OpenTrophyByWWWString(www.text);
        TrophyManager.instance.RemoveTimer(slotID.ToString());
        SetState(reply.GetField("trophy"));
    }

    public WWW Request(string method)
    {
        WWWForm form = new WWWForm();
        form.AddField("UID", BaseProfile.instance.uniqueid);
        form.AddField("SLOT_ID", slotID);
        return new WWW(LoginManager.serverURL + "api/method/" + method, form);
    }

    /// <summary>
    /// Takes a slot as the server writes it; a running one gets its timer back in the manager.
    /// </summary>
    public void SetState(AMUtils.AMJSONObject slot)
    {
        InitObject(slotID, slot.GetField("TYPE").str, slot.GetField("STATUS").str, slot.GetField("START_TIME").str,
            slot.GetField("END_TIME").str, string.Empty,
            slot.HasField("CURRENT_WIN") ? (int)slot.GetField("CURRENT_WIN").n : -1,
            slot.HasField("NEED_WIN") ? (int)slot.GetField("NEED_WIN").n : -1);
        if (status == ProgressStatus.InProgress)
        {
            TrophyManager.instance.RefreshTimer(slotID.ToString(), slot.GetField("END_TIME").str);
        }
    }
}

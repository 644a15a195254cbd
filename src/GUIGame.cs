using UnityEngine;
using System;
using System.Collections;

/// <summary>
/// The in-level HUD: the tip line, the message window with its OK button, the fly messages and the
/// attack buttons.
/// </summary>
public class GUIGame : MonoBehaviour
{
    public static GUIGame Instance;

    private Action _OnMessageOk;

    void Awake()
    {
        Instance = this;
    }

    public void SetTipMessage(string message)
    {
        Utils.FindNode(transform, "Tip").GetComponent<UILabel>().text = message;
    }

    public void ShowMessage(string message, Action onOk)
    {
        _OnMessageOk = onOk;
        Transform window = Utils.FindNode(transform, "Message");
        Utils.FindNode(window, "Message_Text").GetComponent<UILabel>().text = message;
        window.gameObject.SetActive(true);
    }

    /// <summary>
    /// The OK button of the message window.
    /// </summary>
    public void OnMessageOk()
    {
        Utils.FindNode(transform, "Message").gameObject.SetActive(false);
        if (_OnMessageOk != null)
            _OnMessageOk.Invoke();
    }

    public void AddExperience(int experience)
    {
        GameData.Experience += experience;
    }

    public void AddFlyMessageCoins(int coins)
    {
        AddFlyMessage("+" + coins + " Coins");
    }

    public void AddFlyMessage(string message)
    {
        StartCoroutine(FlyMessage(message));
    }

    IEnumerator FlyMessage(string message)
    {
        UILabel label = new GameObject("FlyMessage").AddComponent<UILabel>();
        label.transform.parent = transform;
        label.text = message;
        yield return new WaitForSeconds(1);
        Destroy(label.gameObject);
    }
}

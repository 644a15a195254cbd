using UnityEngine;

public class MainMenu : MonoBehaviour
{
    /// <summary>
    /// The location whose floors the menu shows when it starts, instead of the menu screen.
    /// </summary>
    public static string OpenLocationOnStart = string.Empty;

    public GameObject UIMenu;
    public GameObject UILocations;
    public GameObject UIFloors;
    public GameObject UIStore;
    public GameObject UIInfo;

    public string Location = string.Empty;
    public bool PlayInstantly = false;

    void Awake()
    {
        // The menu can be the first scene: the game manager is made here, as RoundManager does in a level.
        GameManager.Instance.transform.position = Vector3.zero;
    }

    void Start()
    {
        RefreshInfo();

        bool openLocation = OpenLocationOnStart != string.Empty;
        UIMenu.SetActive(!openLocation);
        UIFloors.SetActive(openLocation);
        if (openLocation)
        {
            Location = OpenLocationOnStart;
            OpenLocationOnStart = string.Empty;
        }

        // The first launch starts the walkthrough.
        if (GameData.GetLocationProgress("Tutorial").Length == 0 && !Tutorial.Active)
            Tutorial.Begin();
    }

    void RefreshInfo()
    {
        Utils.FindNode(UIInfo.transform, "Coins_Label").GetComponent<UILabel>().text = GameData.Coins.ToString();
        Utils.FindNode(UIInfo.transform, "Badges_Label").GetComponent<UILabel>().text = GameData.Badges.ToString();
    }

    /// <summary>
    /// Moves the store grid so that the item's cell is at its top.
    /// </summary>
    void ScrollTo(string itemName)
    {
        int index = Item.GetStoreItems().FindIndex(item => item.Name == itemName);
        Transform itemsGrid = Utils.FindNode(UIStore.transform, "ItemsGrid");
        itemsGrid.localPosition = -itemsGrid.Find(index.ToString()).localPosition;
    }

    void OnPlayInstantly(bool playInstantly)
    {
        PlayInstantly = playInstantly;
    }
}

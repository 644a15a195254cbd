/*
 * Runs a scripted tutorial as one persistent component. Begin creates it, and a coroutine then
 * walks the player through the main menu, a level with movement, combat, vial and loot steps, and
 * a guided store visit. Finish tears it all down. Gameplay code reports progress through the
 * static SendMessage. The coroutine's WaitMessage polls for that report through three shared
 * fields: _WaitMessage, _MessageDelivered and _MessageReplyData. Highlights are cloned sprites
 * that Update pulses every frame, and hint labels are created on demand; both are kept in lists so
 * Finish can destroy them. SendMessage, ShowLocations and Finish dereference _Instance, so they
 * rely on Begin having run.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class Tutorial : MonoBehaviour
{
	/// <summary>
	/// The single running tutorial. It is null when none is active, set by Begin and cleared by
	/// Finish.
	/// </summary>
	private static Tutorial _Instance = null;
	public static bool Active { get { return _Instance != null; } }

	/// <summary>
	/// If the main menu exists and its UIMenu is shown, the coroutine starts right away over the
	/// menu. Otherwise the Tutorial level is loaded, and this method only starts the coroutine when
	/// that level is already the loaded one.
	/// </summary>
	public static void Begin()
	{
		if (Active)
		{
			Debug.LogError("Redundant call of Tutorial.Begin.");
			return;
		}

        AppMetr.TrackEvent("tutorial", new Dictionary<string, object> { { "step", "Start" } });

        var tutorial = new GameObject("Tutorial");
		// Kept across level loads so the component and its coroutine outlive the switches between
		// the menu and the tutorial level.
		GameObject.DontDestroyOnLoad(tutorial);
		_Instance = tutorial.AddComponent<Tutorial>();
		var mainMenu = GameObject.FindObjectOfType(typeof(MainMenu)) as MainMenu;
		if (mainMenu != null && mainMenu.UIMenu.activeInHierarchy)
			_Instance.StartCoroutine(_Instance.TutorialProcess());
		else
		{
			if (Application.loadedLevelName != "Tutorial")
				Application.LoadLevel("Tutorial");
			else
				_Instance.StartCoroutine(_Instance.TutorialProcess());
		}
	}

	/// <summary>
	/// The message the coroutine is currently waiting for. WaitMessage sets it and SendMessage
	/// compares against it.
	/// </summary>
	private TutorialMessage _WaitMessage = TutorialMessage.None;
	/// <summary>
	/// Set true by the first matching SendMessage. WaitMessage resets it to false and polls it.
	/// </summary>
	private bool _MessageDelivered = false;
	/// <summary>
	/// The value handed back to whichever sender delivers the awaited message.
	/// </summary>
	private object _MessageReplyData = null;
	/// <summary>
	/// The activator reported by the latest SpawnActivated message; SpawnNextWave sends to it.
	/// </summary>
	private SpawnActivator _CurSpawnActivator = null;
	/// <summary>
	/// Starts false and turns true only late in the store sequence. It is exposed through
	/// ShowLocations().
	/// </summary>
	private bool _ShowLocations = false;

	/// <summary>
	/// Records the finish step, then destroys every label and highlight this tutorial created and
	/// its own object. Clearing _Instance makes Active false, so Begin can run again.
	/// </summary>
	public static void Finish()
	{
        AppMetr.TrackEvent("tutorial", new Dictionary<string, object> { { "step", "Finish" } });

		foreach (var label in _Instance._Labels)
		{
			// Labels are null-checked here because Unity reports destroyed objects as null;
			// highlight sprites were already pruned by Update.
			if (label != null)
				GameObject.Destroy(label.gameObject);
		}
		foreach (var sprite in _Instance._HighlightSprites)
			GameObject.Destroy(sprite.gameObject);
		GameObject.Destroy(_Instance.gameObject);
		_Instance = null;
	}

	/// <summary>
	/// The sequence of tutorial steps. Each step shows a prompt, then yields every frame until the
	/// UI state, a delivered message or the creature count shows that the player has done it.
	/// </summary>
	private IEnumerator TutorialProcess()
	{
		// The menu walkthrough runs only when the tutorial starts outside the Tutorial level.
		if (Application.loadedLevelName != "Tutorial")
		{
			var mainMenu = GameObject.FindObjectOfType(typeof(MainMenu)) as MainMenu;
			SetSpriteHighlight(mainMenu.UIMenu.transform, "Menu_Play_Pressed", true);
			SetSpriteHighlight(mainMenu.UILocations.transform, "Tutorial_Active", true, true);
			// Turns off colliders on every other menu button, so the highlighted Play path is the
			// only one the player can click.
			Utils.FindNode(mainMenu.UIMenu.transform, "Menu_Store_Pressed").GetComponent<BoxCollider>().enabled = false;
			Utils.FindNode(mainMenu.UIMenu.transform, "Menu_Skills_Pressed").GetComponent<BoxCollider>().enabled = false;
			Utils.FindNode(mainMenu.UIMenu.transform, "Menu_Quests_Pressed").GetComponent<BoxCollider>().enabled = false;
			Utils.FindNode(mainMenu.UIInfo.transform, "Badges_Background").GetComponent<BoxCollider>().enabled = false;
			Utils.FindNode(mainMenu.UIInfo.transform, "Coins_Background").GetComponent<BoxCollider>().enabled = false;
			Utils.FindNode(mainMenu.UIFloors.transform, "Store_Background").GetComponent<BoxCollider>().enabled = false;
			Utils.FindNode(mainMenu.UIFloors.transform, "Skills_Background").GetComponent<BoxCollider>().enabled = false;
			Utils.FindNode(mainMenu.UIFloors.transform, "Recommended_Buy_Background").GetComponent<BoxCollider>().enabled = false;

            AppMetr.TrackEvent("tutorial", new Dictionary<string, object> { { "step", "1 MainMenu" } });
            SetMenuText("Play1", mainMenu.UIMenu.transform, "Menu_Play_Pressed", -200, 0, "Press to Play >", UIWidget.Pivot.Right, Color.white);
			
			// Polls each frame until the player opens the locations screen.
			while (!mainMenu.UILocations.activeInHierarchy)
				yield return 0;

            AppMetr.TrackEvent("tutorial", new Dictionary<string, object> { { "step", "2 Locations" } }); 
            SetMenuText("Play2", mainMenu.UILocations.transform, "Tutorial_Active", 100, 0, "< Press Here", UIWidget.Pivot.Left, Color.black);

			while (!mainMenu.UIFloors.activeInHierarchy)
				yield return 0;

            AppMetr.TrackEvent("tutorial", new Dictionary<string, object> { { "step", "3 Floors" } });
            SetMenuText("Play3", mainMenu.UIFloors.transform, "0", 100, 10, "< Press Here", UIWidget.Pivot.Left, Color.white);

			// Hides the difficulty choices so only the default floor entry stays reachable.
			Utils.FindNode(mainMenu.UIFloors.transform, "Normal").gameObject.SetActive(false);
			Utils.FindNode(mainMenu.UIFloors.transform, "Hard").gameObject.SetActive(false);
			Utils.FindNode(mainMenu.UIFloors.transform, "Hell").gameObject.SetActive(false);
		}

		// The coroutine survives the level load and waits here for the level to report
		// LevelLoaded.
		yield return StartCoroutine(WaitMessage(TutorialMessage.LevelLoaded));

		// Every floor point is hidden; ActivatePoint reveals one at a time later on.
		var points = GameObject.Find("Points");
		foreach (Transform point in points.transform)
			point.gameObject.SetActive(false);

		SetSkills(false, false, false, false);

		GUIGame.Instance.SetTipMessage("Press on the left part of the screen to shop the movement marker.");
		yield return StartCoroutine(WaitMessage(TutorialMessage.TapMovePad));

        AppMetr.TrackEvent("tutorial", new Dictionary<string, object> { { "step", "4 CheckPad" } }); 

		GUIGame.Instance.SetTipMessage("Using the marker reach the highlighted point on the floor.");
		ActivatePoint("Point1", true);
		// SendMessage also stores the reporting activator, so the SpawnNextWave calls below depend
		// on this message having arrived first.
		yield return StartCoroutine(WaitMessage(TutorialMessage.SpawnActivated));
		ActivatePoint("Point1", false);

        AppMetr.TrackEvent("tutorial", new Dictionary<string, object> { { "step", "5 UsePad" } });
        
        yield return StartCoroutine(ShowGUIMessage("You’ve done well. Your rewards is 10 exp, 10 coins and 1 badge."));
		GUIGame.Instance.AddExperience(10);
		GUIGame.Instance.AddFlyMessageCoins(10);
		GUIGame.Instance.AddFlyMessage("+1 Badge");
		Item.AddItem(RoundManager.Instance.CollectedLoot, "Coins Pack 1", 10);
		Item.AddItem(RoundManager.Instance.CollectedLoot, "Badges Pack 1", 1);

		GUIGame.Instance.SetTipMessage("There is an enemy ahead, use the strike button to kill the enemy.");
		SetSkills(true, false, false, false);
		SpawnNextWave();

		// WaitAllMobsDead first waits for the wave to appear, then for it to be cleared.
		yield return StartCoroutine(WaitAllMobsDead());

        AppMetr.TrackEvent("tutorial", new Dictionary<string, object> { { "step", "6 KillMob" } });

        yield return StartCoroutine(ShowGUIMessage("Excellent job! You will receive exp for each enemy killed. Some kills will also earn you gold."));

		GUIGame.Instance.SetTipMessage("When you’re surrounded by enemies, use the Charge superstrike. Hold the strike button to deal maximum damage to the enemies.");
		SetSkills(false, false, false, true);
		SpawnNextWave();

        // Damage is raised by 1000 only for this wave and lowered again by the same amount once
        // all creatures are dead.
        Player.Instance.Damage += 1000;
		yield return StartCoroutine(WaitAllMobsDead());
		Player.Instance.Damage -= 1000;

		GUIGame.Instance.AddExperience(40);

        AppMetr.TrackEvent("tutorial", new Dictionary<string, object> { { "step", "7 KillMobs" } });

        yield return StartCoroutine(ShowGUIMessage("Congratulations – you’ve reached a new level. Each new level will increase your health. When you reach a new level, your health and rage are fully restored.")); 
		SetSkills(true, true, true, true);

		GUIGame.Instance.SetTipMessage("Superstrikes consume your rage. Use a rage vial to restore it.");
		Player.Instance.Rage = 10;
		yield return StartCoroutine(WaitMessage(TutorialMessage.UseRage));

        AppMetr.TrackEvent("tutorial", new Dictionary<string, object> { { "step", "8 UseRage" } });

        GUIGame.Instance.SetTipMessage("Break the barrel. It may contain items and gold. Items need to be picked.");
		SpawnNextWave();
		// The list holding the helmet prototype becomes the reply that SendMessage returns to the
		// sender of DestroyBarrel.
		yield return StartCoroutine(WaitMessage(TutorialMessage.DestroyBarrel, new List<Item> { Item.GetPrototype("Barbarian Helmet") }));

        AppMetr.TrackEvent("tutorial", new Dictionary<string, object> { { "step", "9 DestroyBarrel" } });

        SpawnNextWave();

		GUIGame.Instance.SetTipMessage("Kill the miniboss. Try to use the superstrike. Ingots and badges fall from the minibosses. Pick the items up right away for they will disappear in a while.");
		yield return StartCoroutine(WaitAllMobsDead());

        AppMetr.TrackEvent("tutorial", new Dictionary<string, object> { { "step", "10 MiniBoss" } });

		GUIGame.Instance.SetTipMessage("Enemies reduce your health – use the health vial to restore health.");
		// Drops health to a tenth of the maximum so the health vial has something to restore; for
		// example, MaxHealth 200 gives 20.
		Player.Instance.Health = Player.Instance.MaxHealth / 10;
		yield return StartCoroutine(WaitMessage(TutorialMessage.UseHealth));

        AppMetr.TrackEvent("tutorial", new Dictionary<string, object> { { "step", "11 UseHealth" } });

        SpawnNextWave();

		GUIGame.Instance.SetTipMessage("Follow to the next room.");
		yield return StartCoroutine(WaitMessage(TutorialMessage.SpawnActivated));

		GUIGame.Instance.SetTipMessage("Destroy all enemies.");
		SpawnNextWave();
		yield return StartCoroutine(WaitAllMobsDead());

        AppMetr.TrackEvent("tutorial", new Dictionary<string, object> { { "step", "12 BigBattle" } });

        yield return StartCoroutine(ShowGUIMessage("Excellent victory. You are awarded 5 badges."));
		GUIGame.Instance.AddFlyMessage("+5 Badges");
		Item.AddItem(RoundManager.Instance.CollectedLoot, "Badges Pack 1", 5);
		SpawnNextWave();

		// Adds the helmet to the collected loot if the player did not pick it up, so the store
		// step can find it.
		if (RoundManager.Instance.CollectedLoot.Find(i => i.Name == "Barbarian Helmet") == null)
			RoundManager.Instance.CollectedLoot.Add(Item.GetPrototype("Barbarian Helmet"));

		{
			// Yields first, then searches each frame until a MainMenu exists again after the level
			// is left.
			MainMenu mainMenu = null;
			while (mainMenu == null)
			{
				yield return 0;
				mainMenu = GameObject.FindObjectOfType(typeof(MainMenu)) as MainMenu;
			}

			while (!mainMenu.UIFloors.activeInHierarchy)
				yield return 0;

			Utils.FindNode(mainMenu.UIInfo.transform, "Badges_Background").GetComponent<BoxCollider>().enabled = false;
			Utils.FindNode(mainMenu.UIInfo.transform, "Coins_Background").GetComponent<BoxCollider>().enabled = false;
			Utils.FindNode(mainMenu.UIFloors.transform, "Back_Background").GetComponent<BoxCollider>().enabled = false;
			Utils.FindNode(mainMenu.UIFloors.transform, "Skills_Background").GetComponent<BoxCollider>().enabled = false;
			// Walks Floors, then 0, then Floor_Unlocked and turns off that collider so the floor
			// cannot be entered again during the store steps.
			Utils.FindNode(Utils.FindNode(Utils.FindNode(mainMenu.UIFloors.transform, "Floors"), "0"), "Floor_Unlocked").GetComponent<BoxCollider>().enabled = false;
			Utils.FindNode(mainMenu.UIFloors.transform, "Recommended_Buy_Background").GetComponent<BoxCollider>().enabled = false;

			while (!mainMenu.UIStore.activeInHierarchy)
				yield return 0;

            AppMetr.TrackEvent("tutorial", new Dictionary<string, object> { { "step", "13 InStore" } });

            // barbarianHelmet keeps the first unequipped helmet's index. healthPotion keeps the
            // last matching potion index, because later matches overwrite it. These indices double
            // as the names of the grid cells.
            var storeItems = Item.GetStoreItems();
			var barbarianHelmet = -1;
			var healthPotion = -1;
			for (var i = 0; i < storeItems.Count; ++i)
			{
				var item = storeItems[i];
				if (barbarianHelmet == -1 && item.Name == "Barbarian Helmet" && !item.Equipped)
					barbarianHelmet = i;
				if (item.Name == "Health Potion")
					healthPotion = i;
			}

			Transform highlightNode = null;

			var itemsGrid = Utils.FindNode(mainMenu.UIStore.transform, "ItemsGrid");
			for (var i = 0; i < storeItems.Count; ++i)
			{
				var activate = i == barbarianHelmet;
				// Every cell except the target is marked Inactive. Inside each cell, only the
				// collider named after the cell index stays on, plus all colliders of the target.
				// For example, with target 2, cell "0" keeps only its collider named "0".
				itemsGrid.Find(i.ToString()).GetComponent<GUIEvent>().Inactive = !activate;
				foreach (var collider in itemsGrid.Find(i.ToString()).GetComponentsInChildren<BoxCollider>())
					collider.enabled = activate || collider.name == i.ToString();
				if (activate)
				{
					highlightNode = itemsGrid.Find(i.ToString());
					SetSpriteHighlight(highlightNode, "Item_Selected", true);
					SetMenuText("Item", highlightNode, "Item_Selected", 130, 80, "< Equip this", UIWidget.Pivot.Left, Color.white);
				}
			}
			Utils.FindNode(mainMenu.UIStore.transform, "Back_Background").GetComponent<BoxCollider>().enabled = false;
			Utils.FindNode(mainMenu.UIStore.transform, "Upgrade_Background").GetComponent<BoxCollider>().enabled = false;
			Utils.FindNode(mainMenu.UIStore.transform, "Sell_Background").GetComponent<BoxCollider>().enabled = false;
			Utils.FindNode(mainMenu.UIStore.transform, "Buy_Background").GetComponent<BoxCollider>().enabled = false;
			Utils.FindNode(mainMenu.UIStore.transform, "Disassemble_Background").GetComponent<BoxCollider>().enabled = false;
			SetSpriteHighlight(mainMenu.UIStore.transform, "Equip_Pressed", true);

			// Scrolls the store list to the helmet, then waits each frame until it is equipped.
			mainMenu.SendMessage("ScrollTo", storeItems[barbarianHelmet].Name);
			while (!storeItems[barbarianHelmet].Equipped)
				yield return 0;
			SetSpriteHighlight(highlightNode, "Item_Selected", false);

            AppMetr.TrackEvent("tutorial", new Dictionary<string, object> { { "step", "14 EquipHelmet" } }); 

            for (var i = 0; i < storeItems.Count; ++i)
			{
				var activate = i == healthPotion;
				itemsGrid.Find(i.ToString()).GetComponent<GUIEvent>().Inactive = !activate;
				foreach (var collider in itemsGrid.Find(i.ToString()).GetComponentsInChildren<BoxCollider>())
					collider.enabled = activate || collider.name == i.ToString();
				if (activate)
				{
					highlightNode = itemsGrid.Find(i.ToString());
					SetSpriteHighlight(highlightNode, "Item_Selected", true);
					SetMenuText("Item", highlightNode, "Item_Selected", 130, 80, "< Buy this", UIWidget.Pivot.Left, Color.white);
				}
			}
			Utils.FindNode(mainMenu.UIStore.transform, "Equip_Background").GetComponent<BoxCollider>().enabled = false;
			Utils.FindNode(mainMenu.UIStore.transform, "Buy_Background").GetComponent<BoxCollider>().enabled = true;
			SetSpriteHighlight(mainMenu.UIStore.transform, "Equip_Pressed", false);
			SetSpriteHighlight(mainMenu.UIStore.transform, "Buy_Pressed", true);

			mainMenu.SendMessage("ScrollTo", storeItems[healthPotion].Name);
			var lastCount = storeItems[healthPotion].Count;
			// Waits until the potion count rises above the last observed value. lastCount is
			// refreshed every frame, so a drop lowers the baseline. For example, with a count of 3
			// the loop continues while it stays 3 and exits when it becomes 4.
			while (lastCount >= storeItems[healthPotion].Count)
			{
				lastCount = storeItems[healthPotion].Count;
				yield return 0;
			}
			SetSpriteHighlight(highlightNode, "Item_Selected", false);
			// Reuses the label named "Item" and empties its text instead of destroying it.
			SetMenuText("Item", highlightNode, "Item_Selected", 130, 50, "", UIWidget.Pivot.Left, Color.white);

            AppMetr.TrackEvent("tutorial", new Dictionary<string, object> { { "step", "15 BuyHealth" } });

            SetSpriteHighlight(mainMenu.UIStore.transform, "Buy_Pressed", false);
			SetSpriteHighlight(mainMenu.UIFloors.transform, "Back_Pressed", true);
			SetSpriteHighlight(mainMenu.UIStore.transform, "Back_Pressed", true);
			Utils.FindNode(mainMenu.UIStore.transform, "Buy_Background").GetComponent<BoxCollider>().enabled = false;
			Utils.FindNode(mainMenu.UIStore.transform, "Back_Background").GetComponent<BoxCollider>().enabled = true;
			Utils.FindNode(mainMenu.UIFloors.transform, "Back_Background").GetComponent<BoxCollider>().enabled = true;
			Utils.FindNode(mainMenu.UIFloors.transform, "Store_Background").GetComponent<BoxCollider>().enabled = false;
			Utils.FindNode(mainMenu.UIFloors.transform, "Skills_Background").GetComponent<BoxCollider>().enabled = false;
			SetMenuText("Back1", mainMenu.UIStore.transform, "Back_Background", 50, 0, "< Back to Floors", UIWidget.Pivot.Left, Color.white);
			SetMenuText("Back2", mainMenu.UIFloors.transform, "Back_Background", 50, 0, "< Back to Locations", UIWidget.Pivot.Left, Color.white);

			// Once back on the floors screen, the floor entry collider is switched off again.
			while (!mainMenu.UIFloors.activeInHierarchy)
				yield return 0;
			Utils.FindNode(Utils.FindNode(Utils.FindNode(mainMenu.UIFloors.transform, "Floors"), "0"), "Floor_Unlocked").GetComponent<BoxCollider>().enabled = false;

			while (!mainMenu.UILocations.activeInHierarchy)
			{
				yield return 0;
				// If the menu or its locations screen has been destroyed while waiting, Unity's
				// null comparison catches it, and the tutorial finishes and stops.
				if (mainMenu == null || mainMenu.UILocations == null)
				{
					Finish();
					yield break;
				}
			}
			// Blocks GUIEvent input during the closing animation until the colliders are restored
			// below.
			GUIEvent.DisableInput = true;
			SetSpriteHighlight(mainMenu.UIFloors.transform, "Back_Pressed", false);
			SetSpriteHighlight(mainMenu.UIStore.transform, "Back_Pressed", false);

            AppMetr.TrackEvent("tutorial", new Dictionary<string, object> { { "step", "16 BackToLocations" } }); 

            Utils.FindNode(mainMenu.UILocations.transform, "Back_Background").GetComponent<BoxCollider>().enabled = false;
			SetMenuText("Complete", mainMenu.UIFloors.transform, null, 0f, 0f, "Tutorial Complete", UIWidget.Pivot.Center, Color.white);

			// OnPlayInstantly is sent with true, and one second later with false; _ShowLocations
			// turns true between the two.
			mainMenu.SendMessage("OnPlayInstantly", true);
			yield return new WaitForSeconds(1);
			_ShowLocations = true;
			mainMenu.SendMessage("OnPlayInstantly", false);

			// Spawns two ButtonGlow effects, one second apart, under the Dungeon node at local
			// position (68, 8, -1).
			for (var i = 0; i < 2; ++i)
			{
				var effectPrefab = Resources.Load("Effects/ButtonGlow") as GameObject;
				var effect = Instantiate(effectPrefab) as GameObject;
				effect.transform.parent = Utils.FindNode(mainMenu.UILocations.transform, "Dungeon");
				effect.transform.localPosition = new Vector3(68, 8, -1);
				effect.transform.localRotation = Quaternion.identity;
				yield return new WaitForSeconds(1);
			}

			// After three more seconds, turns back on the colliders disabled during the
			// walkthrough, then re-enables input.
			yield return new WaitForSeconds(3);
			Utils.FindNode(mainMenu.UILocations.transform, "Back_Background").GetComponent<BoxCollider>().enabled = true;
			Utils.FindNode(mainMenu.UIInfo.transform, "Badges_Background").GetComponent<BoxCollider>().enabled = true;
			Utils.FindNode(mainMenu.UIInfo.transform, "Coins_Background").GetComponent<BoxCollider>().enabled = true;
			Utils.FindNode(mainMenu.UIFloors.transform, "Recommended_Buy_Background").GetComponent<BoxCollider>().enabled = true;
			Utils.FindNode(mainMenu.UIFloors.transform, "Store_Background").GetComponent<BoxCollider>().enabled = true;
			Utils.FindNode(mainMenu.UIFloors.transform, "Skills_Background").GetComponent<BoxCollider>().enabled = true;
			Utils.FindNode(mainMenu.UIStore.transform, "Upgrade_Background").GetComponent<BoxCollider>().enabled = true;
			Utils.FindNode(mainMenu.UIStore.transform, "Equip_Background").GetComponent<BoxCollider>().enabled = true;
			Utils.FindNode(mainMenu.UIStore.transform, "Sell_Background").GetComponent<BoxCollider>().enabled = true;
			Utils.FindNode(mainMenu.UIStore.transform, "Buy_Background").GetComponent<BoxCollider>().enabled = true;
			Utils.FindNode(mainMenu.UIStore.transform, "Disassemble_Background").GetComponent<BoxCollider>().enabled = true;
			GUIEvent.DisableInput = false;
		}

		Finish();
	}

	/// <summary>
	/// Called by gameplay code to report an event. SpawnActivated always updates the stored
	/// activator, whether or not it is awaited. Only the first matching message after a WaitMessage
	/// is delivered, and only that sender gets the reply data; every other call returns null. For
	/// example, if two barrels are destroyed, the first gets the helmet list and the second gets
	/// null.
	/// </summary>
	public static object SendMessage(TutorialMessage message, object data = null)
	{
		if (message == TutorialMessage.SpawnActivated)
			_Instance._CurSpawnActivator = (SpawnActivator)data;
		if (message == _Instance._WaitMessage && !_Instance._MessageDelivered)
		{
			_Instance._MessageDelivered = true;
			return _Instance._MessageReplyData;
		}
		return null;
	}

	/// <summary>
	/// Resets the delivered flag before polling, so a delivery made for an earlier wait cannot
	/// satisfy this one.
	/// </summary>
	private IEnumerator WaitMessage(TutorialMessage message, object replyData = null)
	{
		_WaitMessage = message;
		_MessageDelivered = false;
		_MessageReplyData = replyData;
		while (!_MessageDelivered)
			yield return 0;
	}

	/// <summary>
	/// Clears the tip line and shows a modal message. The callback sets a captured local flag that
	/// the loop polls each frame.
	/// </summary>
	private IEnumerator ShowGUIMessage(string message)
	{
		GUIGame.Instance.SetTipMessage(string.Empty);
		bool messageOk = false;
		GUIGame.Instance.ShowMessage(message, () => { messageOk = true; });
		while (!messageOk)
			yield return 0;
	}

	/// <summary>
	/// Toggles one named child of the scene's Points object.
	/// </summary>
	private void ActivatePoint(string pointName, bool enable)
	{
		var points = GameObject.Find("Points");
		Utils.FindNode(points.transform, pointName).gameObject.SetActive(enable);
	}

	private IEnumerator WaitAllMobsDead()
	{
		// Waits until at least one creature exists, so a wave that has not been counted yet does
		// not end the wait at once.
		while (RoundManager.Instance.GetCreaturesCount() == 0)
			yield return 0;
		while (RoundManager.Instance.GetCreaturesCount() > 0)
			yield return 0;
	}

	/// <summary>
	/// Forwards to the activator stored by SendMessage, so at least one SpawnActivated must have
	/// been delivered first.
	/// </summary>
	private void SpawnNextWave()
	{
		_CurSpawnActivator.SendMessage("SpawnNextWave");
	}

	public static bool ShowLocations()
	{
		return _Instance._ShowLocations;
	}

	/// <summary>
	/// Shows or hides the four skill buttons on the in-game GUI, in the order base attack, dash,
	/// dodge, charge.
	/// </summary>
	private void SetSkills(bool attack, bool dash, bool dodge, bool charge)
	{
		Utils.FindNode(GUIGame.Instance.transform, "Attack_Base").gameObject.SetActive(attack);
		Utils.FindNode(GUIGame.Instance.transform, "Attack_Dash").gameObject.SetActive(dash);
		Utils.FindNode(GUIGame.Instance.transform, "Attack_Dodge").gameObject.SetActive(dodge);
		Utils.FindNode(GUIGame.Instance.transform, "Attack_Charge").gameObject.SetActive(charge);
	}

	/// <summary>
	/// Highlight clones currently on screen. SetSpriteHighlight adds to it, and both Update and the
	/// disable path remove from it.
	/// </summary>
	private List<UISprite> _HighlightSprites = new List<UISprite>();
	/// <summary>
	/// Enabling clones the named node as a sibling called nodeName plus "_Highlight". The clone's
	/// GUIEvent and BoxCollider are removed so clicks still reach the real control. Its sprite
	/// depth is raised by one so it draws on top, and it can optionally be tinted grey. Disabling
	/// finds that clone by name and destroys it.
	/// </summary>
	private void SetSpriteHighlight(Transform parentNode, string nodeName, bool enable, bool shade = false)
	{
		if (enable)
		{
			var node = Utils.FindNode(parentNode, nodeName);
			var copy = Instantiate(node.gameObject) as GameObject;
			copy.name = nodeName + "_Highlight";
			copy.transform.parent = node.parent;
			copy.transform.localPosition = node.localPosition;
			copy.transform.localRotation = node.localRotation;
			copy.transform.localScale = node.localScale;
			if (copy.GetComponent<GUIEvent>() != null)
				Destroy(copy.GetComponent<GUIEvent>());
			if (copy.GetComponent<BoxCollider>() != null)
				Destroy(copy.GetComponent<BoxCollider>());
			var sprite = copy.GetComponent<UISprite>();
			sprite.enabled = true;
			sprite.depth += 1;
			if (shade)
				sprite.color = new Color(0.5f, 0.5f, 0.5f, 1);
			_HighlightSprites.Add(sprite);
		}
		else
		{
			var copy = Utils.FindNode(parentNode, nodeName + "_Highlight");
			_HighlightSprites.Remove(copy.GetComponent<UISprite>());
			Destroy(copy.gameObject);
		}
	}

	void Update()
	{
		// Prunes sprites destroyed elsewhere, then pulses alpha with PingPong over twice the time,
		// so it runs 0 to 1 and back each second. For example, at 0.25 seconds alpha is 0.5, and
		// at 0.5 seconds it is 1.
		_HighlightSprites.RemoveAll(spr => spr == null);
		foreach (var sprite in _HighlightSprites)
			sprite.alpha = Mathf.PingPong(Time.time * 2, 1);
	}

	/// <summary>
	/// Every label created by SetMenuText, kept so Finish can destroy them.
	/// </summary>
	private List<UILabel> _Labels = new List<UILabel>();
	/// <summary>
	/// Creates or reuses a label named "TutorialText_" plus textName in the menu's UI root. With a
	/// control name, the label sits next to that control at the offset. With null, the offset is
	/// measured from the menu's parent origin.
	/// </summary>
	private void SetMenuText(string textName, Transform menu, string offsetControl,
		float offsetX, float offsetY, string text, UIWidget.Pivot pivot, Color color)
	{
		UILabel label;
		// The lookup by name under the UI root lets repeated calls with the same textName move and
		// retext one label instead of creating another.
		var item = Utils.FindNode(menu.root, "TutorialText_" + textName);
		if (item == null)
		{
			var obj = new GameObject("TutorialText_" + textName);
			obj.layer = LayerMask.NameToLayer("GUI");
			item = obj.transform;
			label = obj.AddComponent<UILabel>();
			_Labels.Add(label);
			// Borrows the bitmap font from the existing PromoAction_Text label.
			label.bitmapFont = Utils.FindNode(menu.root, "PromoAction_Text").GetComponent<UILabel>().bitmapFont;
			label.depth = 1000;
			label.color = color;
			// Pulses the label's scale between its default and 1.2, over 0.5 seconds each way.
			var scale = obj.AddComponent<TweenScale>();
			scale.to = new Vector3(1.2f, 1.2f, 1f);
			scale.duration = 0.5f;
			scale.style = UITweener.Style.PingPong;
		}
		else
			label = item.GetComponent<UILabel>();
		if (offsetControl != null)
		{
			var t = Utils.FindNode(menu, offsetControl);
			label.transform.parent = t.parent;
			label.transform.localPosition = t.localPosition + new Vector3(offsetX, offsetY, 0);
		}
		else
		{
			label.transform.parent = menu.parent;
			label.transform.localPosition = new Vector3(offsetX, offsetY, 0);
		}
		// Reparenting keeps the world transform in Unity, so local rotation and scale are reset to
		// draw the label at its natural size.
		label.transform.localRotation = Quaternion.identity;
		label.transform.localScale = Vector3.one;
		// Lets the label grow to fit whatever text is set.
		label.overflowMethod = UILabel.Overflow.ResizeFreely;
		label.pivot = pivot;
		label.text = text;
	}
}

/*
 * Drives whole scene changes through the Play harness: Play.Start or Application.LoadLevel picks a
 * scene, Play.Run advances time so that coroutines, invokes and fades can finish, and the asserts
 * then read the singletons and the objects found by name. The tests cover loading a level,
 * returning to the menu, switching music, keeping sound settings and paying through the billing
 * plug-in.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class MenuTests
{
    [Fact]
    public void StartingAGameLoadsTheLevelUnderTheLoadingScreen()
    {
        Play.Start("MainMenu");

        GameManager.Instance.StartNewGame("DungeonPart_1");
        // Music stops and the Loading object appears as soon as StartNewGame returns, before any
        // time passes; both are checked again after the level has loaded.
        Assert.False(SoundManager.Instance.audio.isPlaying);
        Assert.NotNull(GameObject.Find("Loading"));
        Play.Run(0.1f);

        Assert.Equal("DungeonPart_1", Application.loadedLevelName);
        Assert.True(RoundManager.Instance.LevelLoaded);
        // Either soundtrack clip is accepted.
        Assert.Contains(SoundManager.Instance.audio.clip.name, new[] { "sdtrk", "stdrk2" });
        Assert.True(SoundManager.Instance.audio.isPlaying);
        Assert.Null(GameObject.Find("Loading"));
        Play.NoErrors();
    }

    [Fact]
    public void BackToTheMainMenuOpensTheFloorsOfTheLocation()
    {
        Play.Start("MountainPart_2");
        GameData.ProcessEvent("FloorSuccess_Tutorial1");
        Utils.SetTimeScale(2);

        GameManager.Instance.StartMainMenu();
        Assert.NotNull(GameObject.Find("AutoFade"));
        Play.Run(0.5f);

        MainMenu menu = (MainMenu)Object.FindObjectOfType(typeof(MainMenu));
        Assert.Equal(1, Time.timeScale);
        Assert.Equal("menu", SoundManager.Instance.audio.clip.name);
        Assert.True(menu.UIFloors.activeInHierarchy);
        Assert.False(menu.UIMenu.activeInHierarchy);
        Assert.Equal("Mountain", menu.Location);
        Assert.Equal(string.Empty, MainMenu.OpenLocationOnStart);
        Play.Run(0.5f);
        // AutoFade was present right after StartMainMenu; it is checked as gone only after a full
        // second of play in total.
        Assert.Null(GameObject.Find("AutoFade"));

        // Loading MainMenu directly afterwards opens the main panel rather than the floors,
        // because the location to open was already cleared by the first load.
        Application.LoadLevel("MainMenu");
        Play.Run(0.1f);
        menu = (MainMenu)Object.FindObjectOfType(typeof(MainMenu));
        Assert.True(menu.UIMenu.activeInHierarchy);
        Assert.False(menu.UIFloors.activeInHierarchy);
        Assert.False(Tutorial.Active);
        Play.NoErrors();
    }

    [Fact]
    public void GameMusicTakesTurnsUntilTheMenuMusic()
    {
        Play.Start("DungeonPart_1");
        AudioSource music = SoundManager.Instance.audio;
        string first = music.clip.name;

        Play.Run(4);
        // After 4 seconds the track has changed, and after 4 more it is the first one again, so
        // two tracks take turns.
        Assert.NotEqual(first, music.clip.name);
        Play.Run(4);
        Assert.Equal(first, music.clip.name);

        GameManager.Instance.PlayMenuMusic();
        Play.Run(8);
        Assert.Equal("menu", music.clip.name);
    }

    [Fact]
    public void SoundSettingsAreKeptForTheNextStart()
    {
        Play.Start("MainMenu");
        SoundManager sound = SoundManager.Instance;
        sound.SoundVolume = 0.5f;
        sound.MusicVolume = 0.3f;
        sound.MusicEnabled = false;
        // With music disabled the source is silent even though MusicVolume was just set to 0.3.
        Assert.Equal(0, sound.audio.volume);

        // The new instance that SoundManager.Instance gives after the old object is destroyed must
        // read the saved settings back; MusicVolume reads 0 while music is off, yet re-enabling
        // music restores 0.3.
        Object.Destroy(sound.gameObject);
        sound = SoundManager.Instance;

        Assert.False(sound.MusicEnabled);
        Assert.Equal(0, sound.MusicVolume);
        Assert.Equal(0.5f, AudioListener.volume);
        sound.MusicEnabled = true;
        Assert.Equal(0.3f, sound.audio.volume);
        sound.SoundEnabled = false;
        Assert.Equal(0, AudioListener.volume);

        sound.PlaySound("Sound/menu");
        sound.PlaySound("Sound/missing");
        // Disabling sound only sets AudioListener.volume to 0, so the existing clip still logs one
        // play line, and the missing path logs none.
        Assert.Single(Play.Log.ToString().Split('\n'), line => line.StartsWith("SoundSource plays"));
    }

    [Fact]
    public void PurchasesGoThroughTheBillingPlugIn()
    {
        // No Play.Start here; the scene is loaded straight after Reset, so the inventory query
        // hooked above is seen.
        Play.Reset();
        List<GoogleSkuInfo> queried = null;
        GoogleIABManager.queryInventorySucceededEvent += (purchases, skus) => queried = skus;
        Application.LoadLevel("MainMenu");
        Play.Run(0.1f);
        Assert.Equal(new[] { "badges_pack_10" }, queried.Select(sku => sku.productId));

        bool? paid = null;
        string order = null;
        PaymentManager.MakePayment("badges_pack_10", (success, orderId) => { paid = success; order = orderId; });
        // With the store not paying, the callback runs at once with false, and the manager is not
        // left active.
        Assert.False(paid);
        Assert.False(PaymentManager.IsActive());
        GoogleIAB.StorePays = true;
        PaymentManager.MakePayment("badges_pack_10", (success, orderId) => { paid = success; order = orderId; });
        Assert.True(paid);
        Assert.NotEmpty(order);
        Assert.False(PaymentManager.IsActive());

        // A second Initialize logs the redundant-call message instead of starting again.
        PaymentManager.Initialize();
        Assert.Contains("Redundant call of PaymentManager.Initialize.", Play.Log.ToString());

        Play.Reset();
        paid = null;
        PaymentManager.MakePayment("badges_pack_10", (success, orderId) => { paid = success; });
        // After Reset the callback is never called, so paid stays null.
        Assert.Null(paid);
    }
}

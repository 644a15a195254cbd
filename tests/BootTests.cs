/*
 * Starts the game from the MainMenu scene and checks what startup leaves behind. It expects one
 * GameManager that FindObjectOfType also returns, a loaded item prototype, a payment plug-in ready
 * for purchases and one tracked session. It also checks the layer pairs set to ignore collisions
 * (the Player and Creature pair is not one of them), the menu music playing and the second tracked
 * tutorial event.
 */
using UnityEngine;
using Xunit;

public class BootTests
{
    [Fact]
    public void MainMenuBootsTheGame()
    {
        Play.Start("MainMenu");

        Assert.Same(GameManager.Instance, Object.FindObjectOfType(typeof(GameManager)));
        Assert.NotNull(Item.GetPrototype("Health Potion"));
        Assert.True(PaymentManager.CanMakePayment);
        Assert.Single(Play.Tracked("trackSession"));
        Assert.True(Physics.GetIgnoreLayerCollision(LayerMask.NameToLayer("Player"), LayerMask.NameToLayer("Ragdoll")));
        Assert.True(Physics.GetIgnoreLayerCollision(LayerMask.NameToLayer("Creature"), LayerMask.NameToLayer("Creature")));
        Assert.True(Physics.GetIgnoreLayerCollision(LayerMask.NameToLayer("InvisibleBarrier"), LayerMask.NameToLayer("Creature")));
        Assert.False(Physics.GetIgnoreLayerCollision(LayerMask.NameToLayer("Player"), LayerMask.NameToLayer("Creature")));
        Assert.Equal("menu", SoundManager.Instance.audio.clip.name);
        Assert.True(SoundManager.Instance.audio.isPlaying);
        Assert.Equal("1 MainMenu", Play.Tracked("tutorial")[1]["step"]);
        Play.NoErrors();
    }
}

/*
 * Holds one attack's animation name and an optional end animation looked up in AnimData, then
 * builds per-player names and durations by prefixing them with the player's current weapon prefix
 * at call time.
 */
using UnityEngine;

public class UnitAttack
{
    private string _AnimName;
    private string _AnimNameEnd;
    private bool _IsInfinity;

    public UnitAttack(string animName)
        : this(animName, false)
    {
    }
    public UnitAttack(string animName, bool isInfinity)
    {
        _AnimName = animName;
        // Stays null unless AnimData has an entry for the name, which disables the end animation.
        _AnimNameEnd = null;
        _IsInfinity = isInfinity;
        var animData = AnimData.Get(_AnimName);
        if (animData != null)
        {
            _AnimNameEnd = animData.AnimEnd;
        }
    }

    public string GetAnimName(Player player)
    {
        return player.CurWeaponAnimPrefix + _AnimName;
    }
    public string GetAnimNameEnd(Player player)
    {
        if (_AnimNameEnd == null)
        {
            return null;
        }
        return player.CurWeaponAnimPrefix + _AnimNameEnd;
    }
    public float GetTimeout(Player player)
    {
        if (_IsInfinity)
        {
            // Infinite attacks skip the animation lookup and return a very large timeout.
            return 1000000;
        }
        AnimationState animState = player.Anim.animation[player.CurWeaponAnimPrefix + _AnimName];
        // Real duration is clip length over playback speed, e.g. 2 s at speed 2 gives 1 s.
        return animState.length / animState.speed;
    }
    public float GetTimeoutEnd(Player player)
    {
        if (_AnimNameEnd == null)
        {
            // With no end animation, no extra time is added.
            return 0;
        }
        AnimationState animState = player.Anim.animation[player.CurWeaponAnimPrefix + _AnimNameEnd];
        return animState.length / animState.speed;
    }
}

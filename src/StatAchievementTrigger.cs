/*
 * Sends each listed stat's new value to Social.SetAchievement whenever it changes. It subscribes
 * while enabled and unsubscribes on disable.
 */
using System;
using UnityEngine;

public class StatAchievementTrigger : MonoBehaviour
{
    [Serializable]
    public class Hook
    {
        public string StatName;
        public string AchievementId;
    }

    public Hook[] Hooks;

    public StatCounter StatCounter;
    /// <summary>
    /// Holds the unsubscribe actions from every hook combined, so one call removes them all.
    /// </summary>
    private Action unhook;

    protected void OnEnable()
    {
        for (int index = 0; index < Hooks.Length; index++)
        {
            var hook = Hooks[index];
            AddHook(hook);
        }
    }

    public void AddHook(StatAchievementTrigger.Hook hook)
    {
        // Needs StatCounter's Awake to have filled its name lookup first, or Get throws for the
        // stat name.
        unhook += StatCounter.OnChange(hook.StatName, (StatCounter.Stat stat, int last, int now) =>
        {
            Social.SetAchievement(hook.AchievementId, now);
        });
    }

    protected void OnDisable()
    {
        if (unhook != null)
        {
            unhook();
            unhook = null;
        }
    }
}

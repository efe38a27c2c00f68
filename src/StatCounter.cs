/*
 * Holds named integer stats set in the Inspector, raises a change event for each stat, and can
 * save them to PlayerPrefs. Changes go through name lookups. A change that alters a value
 * schedules a save after SerializationDelay seconds; Update counts down, and pause or quit saves
 * early. OnEnable reloads the values and OnDisable saves them. OnChange lets other components
 * subscribe to one stat and returns an action that undoes it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class StatCounter : MonoBehaviour
{
    public delegate void StatChangedDelegate(StatCounter.Stat stat, int lastValue, int currentValue);
    [System.Serializable]
    public class Stat
    {
        public Stat(string identifier)
        {
            Identifier = identifier;
        }

        /// <summary>
        /// Raised with the old and new value, and only when Change actually alters Value.
        /// </summary>
        public event StatChangedDelegate Changed;

        public string Identifier;
        public int Value;

        public void Change(int value)
        {
            if (Value == value)
                return;

            int lastValue = Value;
            Value = value;

            if (Changed != null)
                Changed(this, lastValue, value);
        }

        public void Increment(int amount = 1)
        {
            Change(Value + amount);
        }

        /// <summary>
        /// A missing key reads as 0.
        /// </summary>
        internal void Load(string serializationKey)
        {
            Value = PlayerPrefs.GetInt(GetKey(serializationKey));
        }

        internal void Save(string serializationKey, bool flush)
        {
            PlayerPrefs.SetInt(GetKey(serializationKey), Value);
            if (flush)
                PlayerPrefs.Save();
        }

        /// <summary>
        /// Example: key "Stats" and identifier "Kills" give "Stats.Kills".
        /// </summary>
        internal string GetKey(string serializationKey)
        {
            return serializationKey + "." + Identifier;
        }

        /// <summary>
        /// Sets Value to 0 directly, without raising Changed.
        /// </summary>
        internal void Reset()
        {
            Value = 0;
        }
    }

    public Stat[] Stats;

    public bool SerializationEnabled;
    public string SerializationKey;

    public float SerializationDelay;
    private float saveTimer;
    private bool isSavePending;

    /// <summary>
    /// Lookups ignore case, so identifiers that differ only in case collide and make Add in Awake
    /// throw.
    /// </summary>
    private Dictionary<string, Stat> statsByName = new Dictionary<string, Stat>(StringComparer.OrdinalIgnoreCase);

    protected void Awake()
    {
        for (int index = 0; index < Stats.Length; index++)
        {
            var stat = Stats[index];
            statsByName.Add(stat.Identifier, stat);
        }
    }

    protected void OnEnable()
    {
        Load();
    }

    protected void OnDisable()
    {
        Save();
    }

    private void Load()
    {
        if (SerializationEnabled)
        {
            for (int index = 0; index < Stats.Length; index++)
            {
                var stat = Stats[index];
                stat.Load(SerializationKey);
            }
        }
    }

    /// <summary>
    /// Each call restarts the countdown, so a burst of changes ends in one save. Example: with a
    /// delay of 2, changes at 0s and 1.5s save at about 3.5s.
    /// </summary>
    public void DelayedSave()
    {
        saveTimer = SerializationDelay;
        isSavePending = true;
    }

    /// <summary>
    /// Clears the pending flag even when serialization is off. It writes every stat without
    /// flushing, then flushes once.
    /// </summary>
    public void Save()
    {
        saveTimer = 0;
        isSavePending = false;
        if (SerializationEnabled)
        {
            for (int index = 0; index < Stats.Length; index++)
            {
                var stat = Stats[index];
                stat.Save(SerializationKey, false);
            }

            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// An unknown name throws ArgumentOutOfRangeException, and the message names this counter.
    /// </summary>
    private Stat Get(string identifier)
    {
        if (!statsByName.ContainsKey(identifier))
            throw new System.ArgumentOutOfRangeException("identifier", "No stat with name " + identifier + " in stat counter " + name);

        return statsByName[identifier];
    }

    public int GetValue(string identifier)
    {
        return Get(identifier).Value;
    }

    public void Change(string identifier, int value)
    {
        var stat = Get(identifier);
        if (stat.Value != value)
        {
            stat.Change(value);

            if (SerializationEnabled)
                DelayedSave();
        }
    }

    /// <summary>
    /// Only raises a stat, e.g. a value of 5 leaves 7 unchanged but replaces 3.
    /// </summary>
    public void ChangeMax(string identifier, int value)
    {
        var stat = Get(identifier);
        if (stat.Value < value)
        {
            stat.Change(value);

            if (SerializationEnabled)
                DelayedSave();
        }
    }

    /// <summary>
    /// Schedules a save even when amount is 0 and the value does not change.
    /// </summary>
    public void Increment(string identifier, int amount = 1)
    {
        Get(identifier).Increment(amount);

        if (SerializationEnabled)
            DelayedSave();
    }

    /// <summary>
    /// Adds each of the other counter's values to the stat of the same name here, skipping names
    /// that are missing here. This method schedules no save.
    /// </summary>
    public void IncrementFromCounter(StatCounter other)
    {
        for (int index = 0; index < other.Stats.Length; index++)
        {
            Stat sourceStat = other.Stats[index];
            Stat destStat = null;

            if (statsByName.TryGetValue(sourceStat.Identifier, out destStat))
            {
                destStat.Increment(sourceStat.Value);
            }
        }
    }

    /// <summary>
    /// Keeps the higher of the two values for each shared name. Like IncrementFromCounter, it
    /// schedules no save.
    /// </summary>
    public void BestFromCounter(StatCounter other)
    {
        for (int index = 0; index < other.Stats.Length; index++)
        {
            Stat sourceStat = other.Stats[index];
            Stat destStat = null;

            if (statsByName.TryGetValue(sourceStat.Identifier, out destStat) &&
                sourceStat.Value > destStat.Value)
            {
                destStat.Change(sourceStat.Value);
            }
        }
    }

    public void Reset()
    {
        for (int index = 0; index < Stats.Length; index++)
        {
            Stats[index].Reset();
        }
    }

    protected void Update()
    {
        if (isSavePending)
        {
            saveTimer -= Time.deltaTime;

            if (saveTimer <= 0)
            {
                Save();
            }
        }
    }

    /// <summary>
    /// Saves at once if a countdown is still running, so its changes are written before the app
    /// pauses.
    /// </summary>
    protected void OnApplicationPause()
    {
        if (isSavePending)
        {
            Save();
        }
    }

    /// <summary>
    /// Same early save when the application quits.
    /// </summary>
    protected void OnApplicationQuit()
    {
        if (isSavePending)
        {
            Save();
        }
    }

    /// <summary>
    /// Returns an action that removes exactly this callback, as StatAchievementTrigger does when
    /// disabled.
    /// </summary>
    public Action OnChange(string identifier, StatChangedDelegate callback)
    {
        var stat = Get(identifier);
        stat.Changed += callback;
        return delegate () { stat.Changed -= callback; };
    }
}

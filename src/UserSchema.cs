/*
 * Holds a user's stored records: weight snaps keyed by tick, exercise counts keyed by date text,
 * and a diet start time. Lookups go through maps that are built on first use from the lists, and
 * the Add methods keep each list and its map in step. DietSchema likewise caches its local start
 * date and each date offset from it. ClearCaches is what drops those cached values, so after
 * startDateTick changes they stay stale until it is called.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class SnapSchema
{
    public long tick;
    public float weight;
}

[System.Serializable]
public class ExerSchema
{
    public string date;
    public int attempt;
    public int success;
}

[System.Serializable]
public class DietSchema
{
    public long startDateTick = 0;

    private DateTime? _startDate = null;
    private Dictionary<int, DateTime> _relativeDates = new Dictionary<int, DateTime>();

    public DateTime StartDate
    {
        get
        {
            if (_startDate == null)
            {
                _startDate = Util.GetLocalTimeFromUtcMilliseconds(startDateTick);
            }
            return _startDate.Value;
        }
    }

    public DateTime GetRelativeDate(int addDays)
    {
        DateTime date;
        if (!_relativeDates.TryGetValue(addDays, out date))
        {
            // Each offset is computed once from StartDate, so for example GetRelativeDate(3) on a
            // start of the 10th gives the 13th until the caches are cleared.
            date = StartDate.AddDays(addDays);
            _relativeDates[addDays] = date;
        }
        return date;
    }

    public void ClearCaches()
    {
        _startDate = null;
        _relativeDates.Clear();
    }
}

[System.Serializable]
public class UserSchema
{
    public List<SnapSchema> snaps = new List<SnapSchema>();
    public List<ExerSchema> exers = new List<ExerSchema>();
    public DietSchema diet = new DietSchema();

    private Dictionary<long, SnapSchema> _snapMap = null;
    private Dictionary<string, ExerSchema> _exerMap = null;

    public Dictionary<long, SnapSchema> SnapMap
    {
        get
        {
            if (_snapMap != null) return _snapMap;

            _snapMap = new Dictionary<long, SnapSchema>();
            // The map is built from the end backward, so for duplicate ticks the earliest list
            // entry is written last and kept; for example ticks [5, 5] keep snaps[0].
            for (int i = snaps.Count - 1; i >= 0; --i)
            {
                _snapMap[snaps[i].tick] = snaps[i];
            }
            return _snapMap;
        }
    }

    public Dictionary<string, ExerSchema> ExerMap
    {
        get
        {
            if (_exerMap != null) return _exerMap;

            _exerMap = new Dictionary<string, ExerSchema>();
            for (int i = exers.Count - 1; i >= 0; --i)
            {
                _exerMap[exers[i].date] = exers[i];
            }
            return _exerMap;
        }
    }

    public void AddSnap(SnapSchema snap)
    {
        snaps.Add(snap);
        // As when the map is rebuilt, an entry already there for the tick wins.
        SnapMap.TryAdd(snap.tick, snap);
    }

    public void AddExer(string date, int attempt, int success)
    {
        ExerSchema exer;
        // A date that already has an entry adds to its counts instead of making a new one: adding
        // 3 and 2 to an entry of 5 and 4 leaves 8 and 6.
        if (ExerMap.TryGetValue(date, out exer))
        {
            exer.attempt += attempt;
            exer.success += success;
        }
        else
        {
            exer = new ExerSchema { date = date, attempt = attempt, success = success };
            exers.Add(exer);
            ExerMap[date] = exer;
        }
    }
}

/*
 * Holds the app's shared static state and its storage: the device list, the system config and the
 * current user. These are read from and written to JSON files in a folder chosen per platform.
 * LoadUser or MakeTestUser must set user before the stat and add methods run, since all of them
 * read Session.user. LoadUser sorts snaps by tick and exercises by date, and the daily snap walk
 * relies on that order. The stat methods build daily, weekly or monthly series over local calendar
 * days; they work newest first and reverse the result to oldest first before returning.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Session
{
    /// <summary>
    /// Written by ConnectCanvas from each list fetch and read by DeviceList.Refresh.
    /// </summary>
    public static List<DeviceSchema> devices = new List<DeviceSchema>();
    public static SysConfigSchema sysConfig;
    public static float[] sensValues = new float[5];
    public static float sensWeight = 0;

    public static UserSchema user;

    private static bool log = false;

    /// <summary>
    /// Any failure, a missing file included, logs the exception, falls back to a default config and
    /// writes it out, so the file exists afterwards if saving works.
    /// </summary>
    public static void LoadSysConfig()
    {
        try
        {
            string dirPath = GetProjectDir();
            string filePath = dirPath + "/sysconfig.json";           
            string json = File.ReadAllText(filePath);
            sysConfig = JsonUtility.FromJson<SysConfigSchema>(json);
            Debug.LogFormat("sysConfig loaded");
        }
        catch(Exception exception)
        {
            Debug.LogException(exception);
            sysConfig = new SysConfigSchema();
            SaveSysConfig();
        }
    }

    public static void SaveSysConfig()
    {
        try
        {
            // A null config is replaced with defaults, so there is always something to write.
            if(sysConfig == null)
            {
                sysConfig = new SysConfigSchema();
            }
            string dirPath = GetProjectDir();
            Directory.CreateDirectory(dirPath);
            string filePath = dirPath + "/sysconfig.json";
            string json = JsonUtility.ToJson(sysConfig, true);
            File.WriteAllText(filePath, json);
            Debug.LogFormat("sysConfig saved");
        }
        catch(Exception exception)
        {
            Debug.LogException(exception);
        }
    }



    /// <summary>
    /// Replaces the user with generated data, without saving: one snap and one exercise per day,
    /// from the first of the month eleven months back through today. The seed counts days, so
    /// weights cycle through 50..99 and attempts through 0..99, with success at half the attempt
    /// rounded down; e.g. seed 7 gives attempt 7 and success 3.
    /// </summary>
    public static void MakeTestUser()
    {
        user = new UserSchema();

        DateTime now = DateTime.Now;
        DateTime thisMonth = new DateTime(now.Year, now.Month, 1);
        DateTime firstMonth = thisMonth.AddMonths(-11);

        int seed = 0;

        for(int monthIdx = 0; monthIdx < 12; monthIdx++)
        {
            DateTime month = firstMonth.AddMonths(monthIdx);
            int numDays = DateTime.DaysInMonth(month.Year, month.Month);
            for(int dayIdx = 0; dayIdx < numDays; dayIdx++)
            {
                DateTime day = month.AddDays(dayIdx);
                // Only the current month can hold days after today, so the day loop stops there.
                if(day.Year == now.Year && day.Month == now.Month && day.Day > now.Day)
                {
                    break;
                }

                long tick = Util.GetUtcMillisecondsFromLocalTime(day);

                SnapSchema snap = new SnapSchema()
                {
                    tick = tick,
                    weight = 50 + seed % 50
                };

                user.snaps.Add(snap);

                ExerSchema exer = new ExerSchema();
                exer.date = Util.GetShortDateOnlyText(tick);
                exer.attempt = seed % 100;
                exer.success = seed % 100 / 2;

                user.exers.Add(exer);

                seed++;
            }
        }
    }

    /// <summary>
    /// Returns null both for a missing file and for any read or parse failure; only the failure is
    /// logged. Callers fall back to defaults.
    /// </summary>
    public static T LoadCustomSchemaFromJson<T>(string filename) where T : class
    {
        try
        {
            string dirPath = GetProjectDir();
            string filePath = dirPath + "/" + filename;
            if(!File.Exists(filePath))
            {
                return null;
            }
            string json = File.ReadAllText(filePath);
            return JsonUtility.FromJson<T>(json);
        }
        catch(Exception exception)
        {
            Debug.LogException(exception);
            return null;
        }
    }

    public static void LoadUser()
    {
        try
        {
            user = LoadCustomSchemaFromJson<UserSchema>("user.json");
            if(user == null)
            {
                user = new UserSchema();
            }
            // Sorting keeps snaps oldest first, which the backward walk in GetDailySnaps needs;
            // exercise dates are short date texts compared as strings.
            user.snaps.Sort((a, b) => a.tick.CompareTo(b.tick));
            user.exers.Sort((a, b) => a.date.CompareTo(b.date));
            Debug.LogFormat("user loaded");
        }
        catch(Exception exception)
        {
            // A failure after loading, such as during sorting, still leaves an empty user rather
            // than null.
            user = new UserSchema();
            Debug.LogException(exception);
        }
    }

    /// <summary>
    /// Creates the folder if needed and writes indented JSON; false means the exception was logged
    /// and the file may not have been written.
    /// </summary>
    public static bool SaveCustomSchemaToJson<T>(T schema, string filename)
    {
        try
        {
            string dirPath = GetProjectDir();

            if(!Directory.Exists(dirPath))
            {
                Directory.CreateDirectory(dirPath);
            }
            string json = JsonUtility.ToJson(schema, true);
            string filePath = dirPath + "/" + filename;
            File.WriteAllText(filePath, json);
            return true;
        }
        catch(Exception exception)
        {
            Debug.LogException(exception);
            return false;
        }
    }

    public static bool SaveUser()
    {
        return SaveCustomSchemaToJson(user, "user.json");
    }

    public static void AddSnap(SnapSchema snap)
    {
        // Each add is saved at once, and the success flag from SaveUser is ignored.
        user.AddSnap(snap);
        SaveUser();
    }

    public static void AddExer(int attempt, int success)
    {
        // The exercise is filed under today's short date text, built from the current UTC
        // milliseconds.
        long utc = Util.GetUtcMilliseconds();
        string date = Util.GetShortDateOnlyText(utc);
        user.AddExer(date, attempt, success);
        SaveUser();
    }

    // Based on local
    public static List<SnapSchema> GetDailySnaps(DateTime inTime, bool inTimeIsFirst, int numStats)
    {
        // Averages snap weights per local day over numStats days, one entry per day, with zero for
        // a day that has none. Without inTimeIsFirst the days end on inTime's date; with it they
        // start there. E.g. numStats 3 covers two days before inTime up to inTime, or inTime up to
        // two days after it.
        string methodName = Util.GetCurrentMethodName(1);

        // The time of day is dropped, so each window starts at local midnight.
        DateTime lastDay = new DateTime(inTime.Year, inTime.Month, inTime.Day);
        if(inTimeIsFirst)
        {
            lastDay = lastDay.AddDays(numStats - 1);
        }

        long lastDayUtc = Util.GetUtcMillisecondsFromLocalTime(lastDay);

        List<SnapSchema> stats = new List<SnapSchema>();

        // One pass serves all days: snaps are sorted oldest first and days are visited newest
        // first, so the index only moves back and is kept from one day to the next.
        int snapIdx = user.snaps.Count - 1;

        for(int day = 0; day < numStats; day++)
        {
            // Day windows step back from the last day's local midnight in fixed 24-hour steps of
            // UTC milliseconds.
            long statUtc = lastDayUtc - day * Util.OneDayAsMilliseconds;
            long nextDayUtc = statUtc + Util.OneDayAsMilliseconds;

            SnapSchema stat = new SnapSchema()
            {
                tick = statUtc,
                weight = 0
            };

            double totalValue = 0;
            int count = 0;

            while(snapIdx >= 0)
            {
                SnapSchema snap = user.snaps[snapIdx];

                // Snaps newer than this day's window are skipped; the first one older than it ends
                // this day and stays in place for the next.
                if(snap.tick >= nextDayUtc)
                {
                    snapIdx--;
                    continue;
                }

                if(snap.tick < statUtc)
                {
                    break;
                }

                totalValue += snap.weight;
                count++;
                snapIdx--;
            }

            // E.g. snaps of 60 and 64 on one day average to 62.
            stat.weight = (count == 0) ? 0 : (float)(totalValue / count);

            if(log)
            {
                Debug.LogFormat("{0} day-{1} value = {2:0.0} / {3} = {4:0.0}", methodName, day, totalValue, count, stat.weight);
            }

            stats.Add(stat);
        }

        // Reversed so the list runs from oldest to newest.
        stats.Reverse();

        return stats;
    }


    public static List<SnapSchema> GetWeeklySnaps(DayOfWeek startOfWeek, DateTime inTime, bool inTimeIsFirst, int numStats)
    {
        // Averages per week. Each week's daily averages come from GetDailySnaps over seven days
        // from the week start, and days with no snap (weight 0) are left out. E.g. days of 60 and
        // 70 with five empty days give 65, not 130 / 7.
        string methodName = Util.GetCurrentMethodName(1);

        DateTime weekStart = Util.StartOfWeek(new DateTime(inTime.Year, inTime.Month, inTime.Day), startOfWeek);
        if(inTimeIsFirst)
        {
            // With inTimeIsFirst the series starts at inTime's week and runs numStats - 1 weeks
            // forward; otherwise it ends at inTime's week.
            weekStart = weekStart.AddDays((numStats - 1) * 7);
        }

        long weekUtc = Util.GetUtcMillisecondsFromLocalTime(weekStart);

        List<SnapSchema> stats = new List<SnapSchema>();

        for(int week = 0; week < numStats; week++)
        {
            long statUtc = weekUtc - week * Util.OneWeekAsMilliseconds;

            SnapSchema stat = new SnapSchema()
            {
                tick = statUtc,
                weight = 0
            };

            // The week start is turned back into local time so GetDailySnaps can rebuild its
            // midnight.
            List<SnapSchema> dailySnaps = GetDailySnaps(Util.GetLocalTimeFromUtcMilliseconds(statUtc), true, 7);
            double totalWeight = 0;
            int count = 0;
            for(int i = 0; i < dailySnaps.Count; i++)
            {
                float weight = dailySnaps[i].weight;
                if(weight <= 0)
                {
                    continue;
                }
                totalWeight += weight;
                count++;
            }

            stat.weight = (count == 0) ? 0 : (float)(totalWeight / count);

            if(log)
            {
                Debug.LogFormat("{0} week-{1} value = {2:0.0} / {3} = {4:0.0}", methodName, week, totalWeight, count, stat.weight);
            }

            stats.Add(stat);
        }

        stats.Reverse();

        return stats;
    }

    public static List<SnapSchema> GetMonthlySnaps(DateTime inTime, bool inTimeIsFirst, int numStats)
    {
        // Works like the weekly average, but over calendar months that each start on their first
        // day and cover all of their days.
        string methodName = Util.GetCurrentMethodName(1);
        DateTime firstMonth = new DateTime(inTime.Year, inTime.Month, 1);
        if(inTimeIsFirst)
        {
            firstMonth = firstMonth.AddMonths(numStats - 1);
        }

        List<SnapSchema> stats = new List<SnapSchema>();

        for(int month = 0; month < numStats; month++)
        {
            DateTime statMonth = firstMonth.AddMonths(-month);
            int numStatDays = DateTime.DaysInMonth(statMonth.Year, statMonth.Month);
            long statUtc = Util.GetUtcMillisecondsFromLocalTime(statMonth);
            SnapSchema stat = new SnapSchema()
            {
                tick = statUtc,
                weight = 0
            };

            // GetDailySnaps gets the month's own day count, 28 to 31.
            List<SnapSchema> dailySnaps = GetDailySnaps(statMonth, true, numStatDays);
            double totalWeight = 0;
            int count = 0;
            for(int i = 0; i < dailySnaps.Count; i++)
            {
                float weight = dailySnaps[i].weight;
                if(weight <= 0)
                {
                    continue;
                }
                totalWeight += weight;
                count++;
            }

            stat.weight = (count == 0) ? 0 : (float)(totalWeight / count);

            if(log)
            {
                Debug.LogFormat("{0} month-{1} value = {2:0.0} / {3} = {4:0.0}", methodName, month, totalWeight, count, stat.weight);
            }

            stats.Add(stat);
        }

        stats.Reverse();

        return stats;
    }

    public static List<ExerSchema> GetDailyExers(DateTime inTime, bool inTimeIsFirst, int numStats)
    {
        // Copies each day's exercise record from Session.user.ExerMap by short date text, with
        // zeros where there is none. The day range follows the same inTimeIsFirst rule as
        // GetDailySnaps, and the result is oldest first.
        string methodName = Util.GetCurrentMethodName(1);

        DateTime lastDay = new DateTime(inTime.Year, inTime.Month, inTime.Day);
        if(inTimeIsFirst)
        {
            lastDay = lastDay.AddDays(numStats - 1);
        }

        long lastDayUtc = Util.GetUtcMillisecondsFromLocalTime(lastDay);

        List<ExerSchema> stats = new List<ExerSchema>();

        for(int day = 0; day < numStats; day++)
        {
            long statUtc = lastDayUtc - day * Util.OneDayAsMilliseconds;
            string statDate = Util.GetShortDateOnlyText(statUtc);

            ExerSchema stat = new ExerSchema()
            {
                date = statDate,
                attempt = 0,
                success = 0
            };

            ExerSchema exer;
            if(user.ExerMap.TryGetValue(statDate, out exer))
            {
                stat.attempt = exer.attempt;
                stat.success = exer.success;
            }            

            if(log)
            {
                Debug.LogFormat("{0} day-{1} value = {2}, {3}", methodName, day, stat.attempt, stat.success);
            }

            stats.Add(stat);
        }

        stats.Reverse();

        return stats;
    }

    public static List<ExerSchema> GetWeeklyExers(DayOfWeek startOfWeek, DateTime inTime, bool inTimeIsFirst, int numStats)
    {
        // Sums attempts and successes per week rather than averaging them, and counts only days up
        // to today.
        string methodName = Util.GetCurrentMethodName(1);

        DateTime weekStart = Util.StartOfWeek(new DateTime(inTime.Year, inTime.Month, inTime.Day), startOfWeek);
        if(inTimeIsFirst)
        {
            weekStart = weekStart.AddDays((numStats - 1) * 7);
        }

        long weekUtc = Util.GetUtcMillisecondsFromLocalTime(weekStart);

        DateTime now = DateTime.Now;
        // Today's local midnight is the cut-off for the days read in each week.
        long nowUtc = Util.GetUtcMillisecondsFromLocalTime(new DateTime(now.Year, now.Month, now.Day));

        List<ExerSchema> stats = new List<ExerSchema>();

        for(int week = 0; week < numStats; week++)
        {
            long statUtc = weekUtc - week * Util.OneWeekAsMilliseconds;

            string statDateFirst = Util.GetShortDateOnlyText(statUtc);

            ExerSchema stat = new ExerSchema()
            {
                date = statDateFirst,
                attempt = 0,
                success = 0
            };


            int statDays = 7;

            // Discard the days between today and last day of stat days
            long lastDayUtc = statUtc + (statDays - 1) * Util.OneDayAsMilliseconds;
            // E.g. for a Monday-started week when today is Wednesday, the last day is Sunday, four
            // days ahead, so statDays becomes 3 and only Monday to Wednesday are read. A week
            // wholly in the future ends with zero or fewer days, which GetDailyExers turns into an
            // empty list and so zero totals.
            long diffUtc = lastDayUtc - nowUtc;
            if(diffUtc > 0)
            {
                int diffDays = (int)(diffUtc / Util.OneDayAsMilliseconds);
                statDays -= diffDays;
            }


            List<ExerSchema> dailyExers = GetDailyExers(Util.GetLocalTimeFromUtcMilliseconds(statUtc), true, statDays);


            int totalAttempt = 0;
            int totalSuccess = 0;
            // count equals the number of days read and feeds only the log line.
            int count = 0;
            for(int i = 0; i < dailyExers.Count; i++)
            {
                totalAttempt += dailyExers[i].attempt;
                totalSuccess += dailyExers[i].success;
                count++;
            }

            stat.attempt = totalAttempt;
            stat.success = totalSuccess;

            if(log)
            {
                Debug.LogFormat("{0} week-{1} value = {2:0.0},{3:0.0} ({4})", methodName, week, totalAttempt, totalSuccess, count);
            }

            stats.Add(stat);
        }

        stats.Reverse();

        return stats;
    }

    public static List<ExerSchema> GetMonthlyExers(DateTime inTime, bool inTimeIsFirst, int numStats)
    {
        // Monthly sums of attempts and successes; each month is cut off after today the same way
        // as the weeks, and each entry is dated by the month's first day.
        string methodName = Util.GetCurrentMethodName(1);
        DateTime firstMonth = new DateTime(inTime.Year, inTime.Month, 1);
        if(inTimeIsFirst)
        {
            firstMonth = firstMonth.AddMonths(numStats - 1);
        }

        DateTime now = DateTime.Now;
        long nowUtc = Util.GetUtcMillisecondsFromLocalTime(new DateTime(now.Year, now.Month, now.Day));

        List<ExerSchema> stats = new List<ExerSchema>();

        for(int month = 0; month < numStats; month++)
        {
            DateTime statMonth = firstMonth.AddMonths(-month);
            long statUtc = Util.GetUtcMillisecondsFromLocalTime(statMonth);
            string statDate = Util.GetShortDateOnlyText(statMonth);
            int statDays = DateTime.DaysInMonth(statMonth.Year, statMonth.Month);

            ExerSchema stat = new ExerSchema()
            {
                date = statDate,
                attempt = 0,
                success = 0
            };

            // Discard the days between today and last day of stat days
            long lastDayUtc = statUtc + (statDays - 1) * Util.OneDayAsMilliseconds;
            long diffUtc = lastDayUtc - nowUtc;
            if(diffUtc > 0)
            {
                int diffDays = (int)(diffUtc / Util.OneDayAsMilliseconds);
                statDays -= diffDays;
            }

            List<ExerSchema> dailyExers = GetDailyExers(statMonth, true, statDays);
            int totalAttempt = 0;
            int totalSuccess = 0;
            int count = 0;
            for(int i = 0; i < dailyExers.Count; i++)
            {
                totalAttempt += dailyExers[i].attempt;
                totalSuccess += dailyExers[i].success;
                count++;
            }

            stat.attempt = totalAttempt;
            stat.success = totalSuccess;

            if(log)
            {
                Debug.LogFormat("{0} month-{1} value = {2:0.0},{3:0.0} ({4})", methodName, month, totalAttempt, totalSuccess, count);
            }

            stats.Add(stat);
        }

        stats.Reverse();

        return stats;
    }


    /// <summary>
    /// Cached external storage path; it stays null after a failed lookup, so the next call tries
    /// again.
    /// </summary>
    private static string _sdCardRoot = null;
    private static string GetSDCardRootDir()
    {
        Util.LogMethod(1);
        if(_sdCardRoot == null)
        {
            try
            {
                // Calls Environment.getExternalStorageDirectory().getPath() through raw JNI and
                // releases the two local references afterwards.
                AndroidJavaClass jc = new AndroidJavaClass("android.os.Environment");
                IntPtr methodID = AndroidJNI.GetStaticMethodID(jc.GetRawClass(), "getExternalStorageDirectory", "()Ljava/io/File;");
                IntPtr fileObject = AndroidJNI.CallStaticObjectMethod(jc.GetRawClass(), methodID, new jvalue[] { });
                IntPtr fileClass = AndroidJNI.GetObjectClass(fileObject);
                IntPtr methodID2 = AndroidJNI.GetMethodID(fileClass, "getPath", "()Ljava/lang/String;");
                IntPtr pathObject = AndroidJNI.CallObjectMethod(fileObject, methodID2, new jvalue[] { });
                _sdCardRoot = AndroidJNI.GetStringUTFChars(pathObject);
                AndroidJNI.DeleteLocalRef(fileObject);
                AndroidJNI.DeleteLocalRef(pathObject);
                Debug.Log("_sdCardRoot = " + _sdCardRoot);
            }
            catch(Exception exception)
            {
                Debug.LogException(exception);
            }
        }
        return _sdCardRoot;
    }

    public static string GetProjectDir()
    {
        // Android keeps the files in a folder under the external storage root; every other
        // platform uses Unity's persistent data path.
        RuntimePlatform rp = Application.platform;
        switch(rp)
        {
            case RuntimePlatform.Android:
                return Session.GetSDCardRootDir() + "/SquatsScales";
        }
        return Application.persistentDataPath;
    }
}

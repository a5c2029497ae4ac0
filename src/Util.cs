using System;
using System.Globalization;
using System.Reflection;
using UnityEngine;

public static class Util
{
    public const long OneDayAsMilliseconds = 24L * 60L * 60L * 1000L;
    public const long OneWeekAsMilliseconds = 7L * OneDayAsMilliseconds;

    private static readonly DateTime _epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    public static long GetUtcMilliseconds()
    {
        return (long)(DateTime.UtcNow - _epoch).TotalMilliseconds;
    }

    /// <summary>
    /// The time is read as local whatever its Kind, so a date parsed from "yyMMdd" text keeps its
    /// local day.
    /// </summary>
    public static long GetUtcMillisecondsFromLocalTime(DateTime localTime)
    {
        DateTime utc = TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(localTime, DateTimeKind.Unspecified), TimeZoneInfo.Local);
        return (long)(utc - _epoch).TotalMilliseconds;
    }

    public static DateTime GetLocalTimeFromUtcMilliseconds(long utcMilliseconds)
    {
        return _epoch.AddMilliseconds(utcMilliseconds).ToLocalTime();
    }

    public static string GetShortDateOnlyText(long utcMilliseconds)
    {
        return GetShortDateOnlyText(GetLocalTimeFromUtcMilliseconds(utcMilliseconds));
    }

    /// <summary>
    /// Local date as "yyMMdd", which sorts as the dates do and which Graph parses back.
    /// </summary>
    public static string GetShortDateOnlyText(DateTime localTime)
    {
        return localTime.ToString("yyMMdd", CultureInfo.InvariantCulture);
    }

    public static DateTime StartOfWeek(DateTime dt, DayOfWeek startOfWeek)
    {
        int diff = (7 + (dt.DayOfWeek - startOfWeek)) % 7;
        return dt.Date.AddDays(-diff);
    }

    /// <summary>
    /// skipFrames 1 names the method that calls this one.
    /// </summary>
    public static string GetCurrentMethodName(int skipFrames)
    {
        MethodBase method = new System.Diagnostics.StackFrame(skipFrames).GetMethod();
        return "[" + method.DeclaringType.Name + ":" + method.Name + "]";
    }

    public static void LogMethod(int skipFrames)
    {
        Debug.Log(GetCurrentMethodName(skipFrames + 1));
    }

    public static void UiActivate(ActivateConfig config, bool isActive)
    {
        for (int i = 0; i < config.activeObjects.Length; ++i)
        {
            config.activeObjects[i].SetActive(isActive);
        }
        for (int i = 0; i < config.inactiveObjects.Length; ++i)
        {
            config.inactiveObjects[i].SetActive(!isActive);
        }
    }

    /// <summary>
    /// Turns off every config but the one at index first, so an object both share ends up on.
    /// </summary>
    public static void UiSwitch(ActivateConfig[] configs, int index)
    {
        for (int i = 0; i < configs.Length; ++i)
        {
            if (i != index)
            {
                UiActivate(configs[i], false);
            }
        }
        UiActivate(configs[index], true);
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

/// <summary>
/// The rules, branches and error paths the jobs rest on.
/// </summary>
public class RuleTests : HostTest
{
    private static SnapSchema Snap(DateTime localTime, float weight)
    {
        return new SnapSchema { tick = Util.GetUtcMillisecondsFromLocalTime(localTime), weight = weight };
    }

    [Fact]
    public void DailySnaps_AverageEachDayAndDropReadingsOutsideTheRange()
    {
        DateTime today = DateTime.Today;
        Session.user = new UserSchema();
        Session.user.snaps.AddRange(new[]
        {
            Snap(today.AddDays(-3).AddHours(8), 70),
            Snap(today.AddHours(8), 50),
            Snap(today.AddHours(9), 60),
            Snap(today.AddDays(1).AddHours(8), 99),
        });

        List<SnapSchema> days = Session.GetDailySnaps(DateTime.Now, false, 3);
        Assert.Equal(new[] { 0f, 0f, 55f }, days.Select(day => day.weight));
        Assert.Equal(Util.GetUtcMillisecondsFromLocalTime(today), days[2].tick);
    }

    [Fact]
    public void WeeklySnaps_AverageTheDaysWithReadingsInWeeksFromStartOfWeek()
    {
        DateTime today = DateTime.Today;
        Session.user = new UserSchema();
        Session.user.snaps.AddRange(new[]
        {
            Snap(today.AddDays(-1).AddHours(8), 80),
            Snap(today.AddHours(8), 50),
            Snap(today.AddHours(9), 60),
        });

        List<SnapSchema> weeksFromToday = Session.GetWeeklySnaps(today.DayOfWeek, DateTime.Now, false, 2);
        Assert.Equal(new[] { 80f, 55f }, weeksFromToday.Select(week => week.weight));

        List<SnapSchema> weeksFromYesterday = Session.GetWeeklySnaps(today.AddDays(-1).DayOfWeek, DateTime.Now, false, 1);
        Assert.Equal(67.5f, Assert.Single(weeksFromYesterday).weight);
    }

    [Fact]
    public void WeeklyExers_SumTheWeekUpToToday()
    {
        DateTime today = DateTime.Today;
        Session.user = new UserSchema();
        Session.user.AddExer(Util.GetShortDateOnlyText(today.AddDays(-1)), 1, 5);
        Session.user.AddExer(Util.GetShortDateOnlyText(today), 1, 10);
        Session.user.AddExer(Util.GetShortDateOnlyText(today.AddDays(1)), 1, 20);

        List<ExerSchema> weeks = Session.GetWeeklyExers(today.DayOfWeek, DateTime.Now, false, 2);
        Assert.Equal(new[] { 5, 10 }, weeks.Select(week => week.success));
    }

    [Fact]
    public void AddExer_SumsTheSessionsOfOneDate()
    {
        UserSchema user = new UserSchema();
        user.AddExer("261213", 1, 10);
        user.AddExer("261213", 2, 5);
        user.AddExer("261214", 1, 1);

        Assert.Equal(2, user.exers.Count);
        Assert.Equal(3, user.ExerMap["261213"].attempt);
        Assert.Equal(15, user.ExerMap["261213"].success);
    }

    [Fact]
    public void LoadUser_SortsSnapsSavedOutOfOrder()
    {
        UserSchema user = new UserSchema();
        user.snaps.Add(new SnapSchema { tick = TodayAt(8), weight = 50 });
        user.snaps.Add(new SnapSchema { tick = TodayAt(8) - Util.OneDayAsMilliseconds, weight = 70 });
        WriteUser(user);
        Start();
        Run("tap help1-continue");

        List<string> points = Shown("Main/SnapMan/Graph/Point/Value");
        Assert.Equal("70.0", points[5]);
        Assert.Equal("50.0", points[6]);
    }

    [Fact]
    public void UnreadableFiles_StartFromAnEmptyUserAndDefaultSysConfig()
    {
        WriteFile("user.json", "{ not json");
        WriteFile("sysconfig.json", "not json either");
        Start();
        Run("tap help1-continue");

        Assert.Equal(Enumerable.Repeat("0.0", 7), Shown("Main/SnapMan/Graph/Point/Value"));
        Assert.Equal(0.25f, ReadJson<SysConfigSchema>("sysconfig.json").balanceZoneR);
    }

    [Fact]
    public void WeighIn_SavesOnASecondTapOnlyAboveTenKilograms()
    {
        Start();
        Run("tap help1-continue", "tap snap-save", "wait 1", "tap snap-save");
        Assert.False(File.Exists(Path.Combine(dataPath, "user.json")));

        Run("tap conn", "wait 1", "tap device 0", "wait 10", "tap snap-save", "wait 1", "tap snap-save");
        Assert.Single(ReadJson<UserSchema>("user.json").snaps);
    }

    [Fact]
    public void DietDays_RequireSquatsInBlocksOfFiveAndShowThosePerformed()
    {
        UserSchema user = new UserSchema();
        user.diet.startDateTick = Util.GetUtcMillisecondsFromLocalTime(DateTime.Today);
        user.exers.Add(new ExerSchema { date = Util.GetShortDateOnlyText(DateTime.Today), attempt = 7, success = 70 });
        WriteUser(user);
        Start();
        Run("tap help1-continue", "tap view-diet");

        Assert.Equal(new[] { "40", "45", "50", "55", "0", "60", "65", "70" }, Shown("Main/DietMan/Grid/Day/Required").Take(8));
        Assert.Equal(new[] { "7", "0" }, Shown("Main/DietMan/Grid/Day/Performed").Take(2));
        Assert.Equal(4, Shown("Main/DietMan/Grid/Day/Off").Count);
        Assert.Single(Shown("Main/DietMan/Grid/Day/Past"));
        Assert.Equal("Total : 7", ShownOne("Main/DietMan/Total"));
    }

    [Fact]
    public void ZoneBound_IsClampedAtHundred()
    {
        Start();
        Run("tap help1-continue", "tap view-run");
        for (int i = 0; i < 16; ++i)
        {
            Run("tap thres-inc 1");
        }

        Assert.Equal("100", ShownOne("Main/ExerRun/BoundR/Label"));
        Assert.Equal(1f, ReadJson<SysConfigSchema>("sysconfig.json").balanceZoneR);
    }

    [Fact]
    public void BackKey_IsCancelledByIsIgnoreCurrentBackKeySetInItsFrame()
    {
        Start();
        Run("tap help1-continue", "wait 0.1", "back");
        Interop.Instance.IsIgnoreCurrentBackKey = true;

        Assert.True(Run("wait 0.5"));
    }
}

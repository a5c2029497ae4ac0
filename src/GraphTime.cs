/*
 * Writes a chart's time label by range type. Daily shows the weekday name of tick in cultureInfo.
 * Weekly and Monthly show the negated step count followed by the unit, e.g. time 3 with unit "w"
 * gives "-3w". Other ranges leave the text unchanged.
 */
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

public class GraphTime : MonoBehaviour
{
    public Text uiTimeLabel;
    public bool isSnapGraph;

    [HideInInspector]
    public StatRange rangeType;
    [HideInInspector]
    public int time;
    [HideInInspector]
    public string unit;
    [HideInInspector]
    public long tick;
    [HideInInspector]
    public CultureInfo cultureInfo;

    public void Refresh()
    {
        switch (rangeType)
        {
        case StatRange.Daily:
            System.DateTime date = Util.GetLocalTimeFromUtcMilliseconds(tick);
            uiTimeLabel.text = cultureInfo.DateTimeFormat.GetDayName(date.DayOfWeek);
            break;
        case StatRange.Weekly:
        case StatRange.Monthly:
            uiTimeLabel.text = string.Format("{0}{1}", -time, unit);
            break;
        }
    }
}

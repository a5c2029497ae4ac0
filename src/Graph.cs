/*
 * Draws a point chart by cloning a point template and a time-label template once per entry.
 * Refresh first destroys the clones of the last draw. It then lays out either snaps or exers, as
 * isSnapGraph chooses: snaps plot weight, and exers use success for the height and give the point
 * both attempt and success. Callers fill the lists, ranges and time settings before calling
 * Refresh. Clones spread along X from startX to endX, and values map from minValue..maxValue onto
 * startY..endY.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class Graph : MonoBehaviour
{
    public GraphPoint uiPointPrefab;
    public GraphTime uiTimePrefab;
    public bool isSnapGraph;
    public float startX;
    public float endX;
    public float startY;
    public float endY;
    public float minValue;
    public float maxValue;

    [HideInInspector]
    public StatRange rangeType;
    [HideInInspector]
    public string timeUnit;
    [HideInInspector]
    public CultureInfo cultureInfo;
    /// <summary>
    /// Optional; when set it changes only the value a snap point shows, not the point's height.
    /// </summary>
    [HideInInspector]
    public Func<float, float> convertFunc;
    [HideInInspector]
    public List<SnapSchema> snaps = new List<SnapSchema>();
    [HideInInspector]
    public List<ExerSchema> exers = new List<ExerSchema>();

    private List<GraphPoint> uiPoints = new List<GraphPoint>();
    private List<GraphTime> uiTimes = new List<GraphTime>();

    /// <summary>
    /// Destroys only the clones made by Refresh; the templates stay.
    /// </summary>
    private void ClearPrefabs()
    {
        for (int i = 0; i < uiPoints.Count; ++i)
        {
            Destroy(uiPoints[i].gameObject);
        }
        uiPoints.Clear();

        for (int i = 0; i < uiTimes.Count; ++i)
        {
            Destroy(uiTimes[i].gameObject);
        }
        uiTimes.Clear();
    }

    void Start()
    {
        // Hiding the templates keeps them off the chart; each clone is activated right after it is
        // made.
        uiPointPrefab.gameObject.SetActive(false);
        uiTimePrefab.gameObject.SetActive(false);
    }

    void OnDestroy()
    {
        ClearPrefabs();
    }

    public void Refresh()
    {
        ClearPrefabs();

        // Every time label takes the template's own height, so the labels form one row.
        float timeY = (uiTimePrefab.transform as RectTransform).anchoredPosition.y;

        if (isSnapGraph)
        {
            for (int i = 0; i < snaps.Count; ++i)
            {
                GraphPoint uiPoint = Instantiate(uiPointPrefab.gameObject, transform, false).GetComponent<GraphPoint>();
                GraphTime uiTime = Instantiate(uiTimePrefab.gameObject, transform, false).GetComponent<GraphTime>();

                uiPoint.gameObject.SetActive(true);
                uiTime.gameObject.SetActive(true);

                // Two or more entries spread from startX to endX; a single entry sits at startX.
                float posX = startX + (endX - startX) * i / Mathf.Max(1, snaps.Count - 1);

                Transform uiPointTrans = uiPoint.transform;
                RectTransform uiPointRectTrans = uiPointTrans as RectTransform;
                // Linear map of the weight: e.g. minValue 40, maxValue 100, startY 0, endY 300 and
                // weight 70 give 300 * 30 / 60 = 150.
                float posY = startY + (endY - startY) * (snaps[i].weight - minValue) / (maxValue - minValue);
                uiPointTrans.localRotation = Quaternion.identity;
                uiPointTrans.localScale = Vector3.one;
                uiPointRectTrans.anchoredPosition = new Vector2(posX, posY);

                // The label starts on the upper side; GraphPoint mirrors it when this flag differs
                // from the side the template's label sits on.
                uiPoint.preferLowerLabel = false;
                uiPoint.value = snaps[i].weight;
                if (convertFunc != null)
                {
                    uiPoint.value = convertFunc.Invoke(uiPoint.value);
                }
                uiPoint.Refresh();
                uiPoints.Add(uiPoint);

                Transform uiTimeTrans = uiTime.transform;
                RectTransform uiTimeRectTrans = uiTimeTrans as RectTransform;
                uiTimeTrans.localRotation = Quaternion.identity;
                uiTimeTrans.localScale = Vector3.one;
                uiTimeRectTrans.anchoredPosition = new Vector2(posX, timeY);

                uiTime.rangeType = rangeType;
                uiTime.cultureInfo = cultureInfo;
                uiTime.tick = snaps[i].tick;
                uiTime.unit = timeUnit;
                // Counts back from the newest entry: with five snaps the labels get 4, 3, 2, 1, 0
                // from first to last.
                uiTime.time = snaps.Count - 1 - i;
                uiTime.Refresh();
                uiTimes.Add(uiTime);
            }
        }
        else
        {
            for (int i = 0; i < exers.Count; ++i)
            {
                GraphPoint uiPoint = Instantiate(uiPointPrefab.gameObject, transform, false).GetComponent<GraphPoint>();
                GraphTime uiTime = Instantiate(uiTimePrefab.gameObject, transform, false).GetComponent<GraphTime>();

                uiPoint.gameObject.SetActive(true);
                uiTime.gameObject.SetActive(true);

                // E.g. five entries with startX 0 and endX 400 land at 0, 100, 200, 300 and 400.
                float posX = startX + (endX - startX) * i / Mathf.Max(1, exers.Count - 1);
                int attempt = exers[i].attempt;
                int success = exers[i].success;

                Transform uiPointTrans = uiPoint.transform;
                RectTransform uiPointRectTrans = uiPointTrans as RectTransform;
                // In this mode the height comes from success, not attempt.
                float posY = startY + (endY - startY) * (success - minValue) / (maxValue - minValue);
                uiPointTrans.localRotation = Quaternion.identity;
                uiPointTrans.localScale = Vector3.one;
                uiPointRectTrans.anchoredPosition = new Vector2(posX, posY);

                uiPoint.preferLowerLabel = false;
                uiPoint.value = attempt;
                uiPoint.value2 = success;
                uiPoint.Refresh();
                uiPoints.Add(uiPoint);

                Transform uiTimeTrans = uiTime.transform;
                RectTransform uiTimeRectTrans = uiTimeTrans as RectTransform;
                uiTimeTrans.localRotation = Quaternion.identity;
                uiTimeTrans.localScale = Vector3.one;
                uiTimeRectTrans.anchoredPosition = new Vector2(posX, timeY);

                string date = exers[i].date;
                uiTime.rangeType = rangeType;
                uiTime.cultureInfo = cultureInfo;
                // The first six characters of the date text are read as a two-digit year (added to
                // 2000), a month and a day, then turned into a tick for the time label.
                uiTime.tick = Util.GetUtcMillisecondsFromLocalTime(new System.DateTime(2000 + int.Parse(date.Substring(0, 2)), int.Parse(date.Substring(2, 2)), int.Parse(date.Substring(4, 2)), 0, 0, 0, DateTimeKind.Utc));
                uiTime.unit = timeUnit;
                uiTime.time = exers.Count - 1 - i;
                uiTime.Refresh();
                uiTimes.Add(uiTime);
            }
        }
    }
}

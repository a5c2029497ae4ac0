/*
 * Drives a scale UI that reads four pressure values and a total weight from a native interop
 * layer, shows the device connection state, records weigh-ins, runs coroutine-based timed and
 * balance sessions, and draws weight, exercise and diet history. Start initialises the interop
 * layer, loads the stored config and user, then calls Refresh. Every event handler changes `view`,
 * a range or a setting and then calls Refresh, which stops any session coroutine that does not
 * match the view, switches panels, and starts the coroutine that does. Update polls the device
 * every frame, and the coroutines share the `_exam*` fields with Exam_Update. A button click only
 * counts after Exam_SetButton has cleared the click flag, so each prompt must be set before its
 * wait loop begins.
 */
using UnityEngine;
using UnityEngine.UI;

using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Single scene controller. Which panel is live, and which per-frame and coroutine work runs,
/// depends on the `view` field.
/// </summary>
public class SquatsScales : MonoBehaviour
{
    /// <summary>
    /// Links a toolbar button to the view it selects. Refresh shows sprites[0] on the button whose
    /// view matches the current one and sprites[1] on every other button, so each array needs two
    /// entries.
    /// </summary>
    [Serializable]
    public class ToolConfig
    {
        public View view;
        public Button button;
        public Sprite[] sprites;
    }

    /// <summary>
    /// OnEvent_ConnDisconnClick activates viewConn and deactivates viewMain while the device is
    /// disconnected.
    /// </summary>
    public GameObject viewMain;
    public GameObject viewConn;
    public GameObject viewHelp;

    public WebViewOpener webViewOpener;
    /// <summary>
    /// Passed to the weekly snap and exercise queries to set where each week begins.
    /// </summary>
    public DayOfWeek startOfWeek = DayOfWeek.Sunday;

    /// <summary>
    /// Event handlers set this and then call Refresh. OnEnable and Update also read it to pick the
    /// coroutine to restart and the per-frame branch.
    /// </summary>
    public View view = View.SnapMan;
    public StatRange snapRange = StatRange.Daily;
    public StatRange exerRange = StatRange.Daily;

    /// <summary>
    /// Indices into the four-entry sensor arrays for left-top, right-top, left-bottom and
    /// right-bottom, so each must be 0 to 3. Fields not set in the inspector default to 0.
    /// </summary>
    public int sensorIndexLT = 0;
    public int sensorIndexRT;
    public int sensorIndexLB;
    public int sensorIndexRB;

    /// <summary>
    /// Indexed by the integer value of snapRange or exerRange, so it needs an entry for each range
    /// value that can be selected.
    /// </summary>
    public string[] timeUnits;

    public Image uiConnImage;
    /// <summary>
    /// UpdateSensorStatus indexes this from 0 to 4, one entry per device status.
    /// </summary>
    public Sprite[] connImages;

    /// <summary>
    /// Refresh writes the current unit text into every one of these labels.
    /// </summary>
    public Text[] weightUnits;

    /// <summary>
    /// PlaySound ignores null clips, so any of these six clips can be left empty.
    /// </summary>
    public AudioClip examClickSound;
    public AudioClip examPlaySound;
    public AudioClip examStopSound;
    public AudioClip examStepSound;
    public AudioClip examGoodSound;
    public AudioClip examFailSound;

    /// <summary>
    /// Active only while either session view (ExerRun or ExerBal) is shown.
    /// </summary>
    public ActivateConfig uiViewModeSwitchByAnyExam;
    /// <summary>
    /// Util.UiSwitch picks an entry by the integer value of `view`.
    /// </summary>
    public ActivateConfig[] uiViewModeSwitch;

    /// <summary>
    /// Button tints applied by SetButtonColors for the active and normal states.
    /// </summary>
    public Color toolActiveBgColor;
    public Color toolActiveFgColor;
    public Color toolNormalBgColor;
    public Color toolNormalFgColor;
    public ToolConfig[] toolConfigs;

    /// <summary>
    /// Both arrays are switched by the integer value of their range field, in the same way as
    /// uiViewModeSwitch.
    /// </summary>
    public ActivateConfig[] snapManRangeTypeActiveConfigs;
    public ActivateConfig[] uiExerRangeTypeSwitch;

    public Text snapButtonLabel;

    /// <summary>
    /// Each graph gets its data, range, culture and time unit from RefreshSnapMan or
    /// RefreshExerMan, then redraws itself.
    /// </summary>
    public Graph uiSnapGraph;
    public Graph uiExerGraph;

    public Text uiSnapDateLabel;
    public Text uiExerDateLabel;

    public ActivateConfig uiSnapToggleIsWeight;
    public ActivateConfig uiSnapToggleIsWeightComplete;

    public Text uiSnapRangeTypeLabel;
    public Text uiExerRangeTypeLabel;

    public Text[] uiSnapWeightLabels;

    public Image[] uiSnapPlayDots1;
    /// <summary>
    /// UpdateSnapMan hides the first n entries, where n is the whole seconds since the weigh-in
    /// began, capped at 5. It shows the rest.
    /// </summary>
    public Image[] uiSnapPlayDots2;

    public Text uiExerCountLabel;

    /// <summary>
    /// Half of this rect's size is the unit length for both the zone rectangle and the pressure
    /// point, so resizing it rescales both.
    /// </summary>
    public RectTransform exFrame;
    public RectTransform exBalanceZone;
    /// <summary>
    /// Marks the offset of the centre of pressure from the baseline captured at the end of the wait
    /// step.
    /// </summary>
    public RectTransform exBalancePoint;

    /// <summary>
    /// Zone tint when the offset lies inside the configured zone, and when it lies outside.
    /// </summary>
    public Color exBalanceInColor = new Color(1, 1, 1, 0.5f);
    public Color exBalanceOutColor = new Color(1, 0, 0, 0.5f);

    /// <summary>
    /// Entries 0 to 3 show left-top, right-top, left-bottom and right-bottom in that order.
    /// </summary>
    public Text[] examValueLabels;
    public Slider[] examValueBars;

    /// <summary>
    /// Entries 0 to 3 show the left, right, top and bottom zone limits as percentages, matching the
    /// thresSide numbers used by the threshold handlers.
    /// </summary>
    public Button[] examThresButtons;

    public Button examButton;

    public Text examTimeLabel;
    public Text examWeightLabel;

    public Image examPreviewImage;

    public Text examCountLabel;
    public Text examPlayLabel;

    /// <summary>
    /// ExamCogRoutine_Run uses entries 0, 1 and 3 of both arrays. The step terms are step lengths
    /// in seconds for TimeUpdateType.Remain.
    /// </summary>
    public Sprite[] examPreviewImages;
    public float[] examStepTerms;

    /// <summary>
    /// Shown as a fixed number while waiting for Start, then as a countdown during the wait step,
    /// which ends when it reaches 0.
    /// </summary>
    public int examRelaxTerm;

    public Color examNormalFrameColor;
    public Color examFailedFrameColor;

    /// <summary>
    /// Chooses whether the next round goes back through the Start prompt and wait step (a new
    /// baseline) after a good or a failed attempt.
    /// </summary>
    public bool isRebalanceAfterExamGood;
    public bool isRebalanceAfterExamFail;

    public Image examWaitRadialImage;
    public Image examPlayRadialImage;

    public Image examBalanceHand;
    public Text examBalanceLabelDiff;
    public Text examBalanceLabelThreshold;
    public Text[] examBalanceLabelValues;
    /// <summary>
    /// Percentage from 0 to 100 that the normalised left/right difference is compared with. The
    /// increment and decrement handlers clamp it to that range.
    /// </summary>
    public int examBalanceThreshold;
    public Image examBalanceFrame;
    /// <summary>
    /// Entry 0 is used while idle or within the threshold, entry 1 when the difference exceeds it.
    /// </summary>
    public Color[] examBalanceFrameColors;

    public Sprite[] settingBarSprites;

    public Text dietStartDate;
    public Text dietStartEndButtonLabel;
    public Text dietTotalSquatsLabel;
    public Text dietMoreInfoLabel;

    /// <summary>
    /// Template cloned into dietDateGrid. RefreshDietMan lays out dietDateCount cells five per row,
    /// starting at dietDateStartPos and moving by dietDateStep.
    /// </summary>
    public RectTransform dietDatePrefab;
    public RectTransform dietDateGrid;
    public Vector2 dietDateStartPos;
    public Vector2 dietDateStep;
    public int dietDateCount;

    /// <summary>
    /// PlaySound plays nothing while this is false.
    /// </summary>
    public bool settingSound;
    public Text settingSoundLabelValue;
    public Image settingSoundImage;
    /// <summary>
    /// Raw readings are treated as kilograms. Lbs multiplies them by 2.20462 before display.
    /// </summary>
    public DisplayUnit settingUnit;
    public Text settingUnitLabelValue;
    public Image settingUnitImage;

    /// <summary>
    /// Set only at the end of Start. Unity calls OnEnable before Start, so the flag stops the first
    /// OnEnable from starting a session before config and user data are loaded.
    /// </summary>
    bool _initialized = false;

    /// <summary>
    /// Start replaces this with Session.sysConfig. The threshold handlers edit it and then call
    /// Session.SaveSysConfig.
    /// </summary>
    public SysConfigSchema sysConfig = new SysConfigSchema();

    /// <summary>
    /// Weigh-in state: start time, time of the last update, and the last reading above 10, or 0 if
    /// none has been taken yet.
    /// </summary>
    bool _snapIsPlaying;
    float _snapPlayTime;
    float _snapStopTime;
    float _snapWeight;

    /// <summary>
    /// Last whole-second value written to the time label. It starts at -1 so the first Exam_Update
    /// writes the label. The coroutines read it as the countdown, so it is only as current as the
    /// last Exam_Update.
    /// </summary>
    int _examTimeSecOld = -1;

    /// <summary>
    /// Set by Exam_SetTimeUpdateType. Elapsed and remaining seconds are measured from this time.
    /// </summary>
    float _examStepStartTick;

    /// <summary>
    /// Current values hold the live frame. Result values are captured at the end of the wait step,
    /// and _examVectorResult becomes the zero point for the pressure dot.
    /// </summary>
    float _examWeightCurrent;
    float _examWeightResult;
    float[] _examValuesCurrent = new float[4];
    Vector2 _examVectorCurrent = Vector2.zero;
    float[] _examValuesResult = new float[4];
    Vector2 _examVectorResult = Vector2.zero;

    /// <summary>
    /// Left-minus-right mass captured when a balance session's wait step ends, and subtracted from
    /// every later difference.
    /// </summary>
    float _examBalanceZero;

    TimeUpdateType _examTimeUpdateType;
    CountUpdateType _examCountUpdateType;

    /// <summary>
    /// When true, examCountLabel shows _examUpperCountElapsedTime to one decimal instead of the
    /// attempt count.
    /// </summary>
    bool _examUpperCountAsElapsed;
    float _examUpperCountElapsedTime;
    float _examTimeUpdateParam;
    
    /// <summary>
    /// Set by OnEvent_ExamButtonClick and cleared by Exam_SetButton. A click made before a prompt
    /// is shown is therefore discarded.
    /// </summary>
    bool _examIsButtonClicked;
    int _examNumAttempt;
    int _examNumSuccess;
    bool _examIsAttemptSuccess;
    bool _examIsInSession;

    /// <summary>
    /// Handles let Refresh stop a session when the view changes. RefreshExerRun and RefreshExerBal
    /// start a new one only while their handle is null.
    /// </summary>
    Coroutine _examCogCoroutine;
    Coroutine _examBalanceCoroutine;

    /// <summary>
    /// Pool of instantiated diet cells reused across refreshes, so a cell is created only when the
    /// list is shorter than the requested index.
    /// </summary>
    List<RectTransform> _dietDateElems;

    #region Unity Implements

    /// <summary>
    /// Order matters: the interop layer is set up before anything polls it, and sysConfig is loaded
    /// before Refresh, because Refresh may draw the zone from it and start a session.
    /// </summary>
    void Start()
    {
        Interop.InitSystem();

        Session.LoadSysConfig();
        sysConfig = Session.sysConfig;

        Session.LoadUser();
        
        Refresh();

        _initialized = true;
    }

    /// <summary>
    /// Deactivating a GameObject stops its coroutines, so on a later re-enable the routine for the
    /// current session view is started again.
    /// </summary>
    void OnEnable()
    {
        if (_initialized && view == View.ExerRun)
        {
            _examCogCoroutine = StartCoroutine(ExamCogRoutine_Run());
        }

        if (_initialized && view == View.ExerBal)
        {
            _examBalanceCoroutine = StartCoroutine(ExamBalanceRoutine_Run());
        }
    }

    /// <summary>
    /// Sensor values are polled each frame except in ExerRun, where Exam_Update, run by the
    /// coroutine, does its own polling.
    /// </summary>
    void Update()
    {
        UpdateSensorStatus();

        if (view != View.ExerRun)
        {
            UpdateSensorValues();
        }

        switch (view)
        {
            case View.SnapMan:
                UpdateSnapMan();
                break;

            case View.ExerMan:
                UpdateExerMan();
                break;

            case View.ExerRun:
                break;

            case View.DietMan:
                UpdateDietMan();
                break;
        }
    }

    /// <summary>
    /// Maps the device status to a connImages index. Statuses not listed show the same image as
    /// Disconnected.
    /// </summary>
    void UpdateSensorStatus()
    {
        int index;
        
        switch (Interop.Instance.GetDeviceStatus())
        {
            case Interop.DeviceStatus.Disconnected:
                index = 0;
                break;

            case Interop.DeviceStatus.Connecting:
                index = 1;
                break;

            case Interop.DeviceStatus.Connected:
                index = 2;
                break;

            case Interop.DeviceStatus.Running:
                index = 3;
                break;

            case Interop.DeviceStatus.Delay:
                index = 4;
                break;

            default:
                index = 0;
                break;
        }

        uiConnImage.sprite = connImages[index];
    }

    /// <summary>
    /// The message is read as fixed-width decimal text in tenths. Each sensor takes three
    /// characters from offset 0, and the total weight takes four characters at offset 12, after
    /// four sensor fields. For example, "100200150050" followed by "0654" gives 10.0, 20.0, 15.0,
    /// 5.0 and a weight of 65.4.
    /// </summary>
    void UpdateSensorValues()
    {
        string message = Interop.Instance.GetDeviceValues();

        // A null message leaves the previous values in Session unchanged.
        if (message != null)
        {
            int pointer = 0;
            
            for (int i = 0; i < Session.sensValues.Length; i++)
            {
                // A short message stops the loop, so later sensors keep their previous values. A
                // non-numeric field makes int.Parse throw.
                if (message.Length < pointer + 3)
                {
                    break;
                }

                Session.sensValues[i] = int.Parse(message.Substring(pointer, 3)) * 0.1f;
                
                pointer += 3;
            }

            pointer = 12;
            
            if (message.Length >= pointer + 4)
            {
                Session.sensWeight = int.Parse(message.Substring(pointer, 4)) * 0.1f;
            }
        }
    }

    /// <summary>
    /// While a weigh-in is running, only readings above 10 replace _snapWeight. Once five seconds
    /// have passed and such a reading exists, the weigh-in is stopped and saved through the same
    /// handler as the button.
    /// </summary>
    void UpdateSnapMan()
    {
        if (_snapIsPlaying)
        {
            if (Session.sensWeight > 10)
            {
                _snapWeight = Session.sensWeight;
            }

            _snapStopTime = Time.time;

            if (_snapStopTime - _snapPlayTime >= 5 &&
                Mathf.Abs(_snapWeight) >= 5)
            {
                OnEvent_SnapSaveClick();
            }
        }

        // Example: 3.7 s into a weigh-in gives FloorToInt 3, so dots 0 to 2 are hidden. When no
        // weigh-in is running, the count is 0 and every dot is shown.
        int dotsCount = 0;

        if (_snapIsPlaying)
        {
            dotsCount = Mathf.Min(5, Mathf.FloorToInt(_snapStopTime - _snapPlayTime));
        }

        for (int i = 0; i < dotsCount; i++)
        {
            uiSnapPlayDots2[i].gameObject.SetActive(false);
        }

        for (int i = dotsCount; i < uiSnapPlayDots2.Length; i++)
        {
            uiSnapPlayDots2[i].gameObject.SetActive(true);
        }

        Util.UiActivate(uiSnapToggleIsWeight, true);
        // The completed mark shows only after a weigh-in has stopped with a captured weight.
        Util.UiActivate(uiSnapToggleIsWeightComplete, !_snapIsPlaying && Mathf.Abs(_snapWeight) >= 5);

        snapButtonLabel.text = "Weight / Save";

        // Every weight label shows the last captured value converted to the current unit.
        string weightStr = FormatWeightValue(_snapWeight);

        for (int i = 0; i < uiSnapWeightLabels.Length; i++)
        {
            uiSnapWeightLabels[i].text = weightStr;
        }
    }

    void UpdateExerMan()
    {
    }

    void UpdateDietMan()
    {
    }

    /// <summary>
    /// The wait ring covers at most 0.28 of a circle and the play ring at most 0.72, so both filled
    /// together make one full circle.
    /// </summary>
    void ExamSetRadialImages(float waitAmount, float playAmount)
    {
        examWaitRadialImage.fillAmount = waitAmount * 0.28f;
        examPlayRadialImage.fillAmount = playAmount * 0.72f;
    }

    /// <summary>
    /// Zone limits are fractions of the half-frame in the range -1 to 1, and the buttons show them
    /// as integer percentages. Example: a 400x300 frame with L -0.2, R 0.4, T 0.3, B -0.1 gives a
    /// 120x60 zone offset by (20, 15).
    /// </summary>
    void RefreshExamThreshold()
    {
        examThresButtons[0].GetComponentInChildren<Text>().text = Convert.ToInt32(sysConfig.balanceZoneL * 100.0f).ToString();
        examThresButtons[1].GetComponentInChildren<Text>().text = Convert.ToInt32(sysConfig.balanceZoneR * 100.0f).ToString();
        examThresButtons[2].GetComponentInChildren<Text>().text = Convert.ToInt32(sysConfig.balanceZoneT * 100.0f).ToString();
        examThresButtons[3].GetComponentInChildren<Text>().text = Convert.ToInt32(sysConfig.balanceZoneB * 100.0f).ToString();
        
        Vector2 exRange = exFrame.sizeDelta;

        float rangeX = exRange.x * 0.5f;
        float rangeY = exRange.y * 0.5f;

        float width = (sysConfig.balanceZoneR - sysConfig.balanceZoneL);
        float height = (sysConfig.balanceZoneT - sysConfig.balanceZoneB);

        exBalanceZone.sizeDelta = new Vector2(width * rangeX, height * rangeY);

        float cx = (sysConfig.balanceZoneR + sysConfig.balanceZoneL) * 0.5f;
        float cy = (sysConfig.balanceZoneT + sysConfig.balanceZoneB) * 0.5f;

        exBalanceZone.anchoredPosition = new Vector2(cx * rangeX, cy * rangeY);
    }

    /// <summary>
    /// Runs timed rounds until the exam button ends the session. An optional phase waits for Start,
    /// counts down, then captures a baseline and stores the weight. A lower step and an upper step
    /// follow, each timed by its step term. The round is then graded, counted and recorded, and the
    /// loop repeats. A click during any step leaves the loop, plays the stop sound and starts a
    /// fresh copy of this routine.
    /// </summary>
    IEnumerator ExamCogRoutine_Run()
    {
        Debug.Log("ExamCogRoutine_Run");

        Sprite sprStand = examPreviewImages[0];
        Sprite sprLower = examPreviewImages[1];
        Sprite sprUpper = examPreviewImages[3];

        float secLower = examStepTerms[1];
        float secUpper = examStepTerms[3];

        bool shouldBalance = true;

        // Resets per-session results before the first round. The pressure dot is centred on zero
        // until a baseline is captured.
        _examNumSuccess = 0;
        _examWeightResult = 0;
        _examValuesResult = new float[4];
        _examVectorResult = Vector2.zero;
        _examIsInSession = false;
        
        _examUpperCountAsElapsed = true;

        Exam_SetFrameColor(examNormalFrameColor);
        // Redraws the zone from sysConfig so it matches the current config before any round
        // begins.
        RefreshExamThreshold();

        while (true)
        {
            if (shouldBalance)
            {
                shouldBalance = false;

                ExamSetRadialImages(0, 0);

                Exam_SetButton("Touch the \"Start\" button to start.", false);
                Exam_SetTimeUpdateType(TimeUpdateType.Fixed, examRelaxTerm);
                _examCountUpdateType = CountUpdateType.Count;

                examPreviewImage.sprite = sprStand;

                // The do-while runs Exam_Update at least once, then once per frame until Start is
                // pressed.
                do { Exam_Update(); yield return null; } while (!_examIsButtonClicked);

                PlaySound(examClickSound);
                
                _examIsInSession = true;

                Exam_SetButton("Wait five seconds.", true);
                // Counts examRelaxTerm down. The loop ends when the displayed seconds reach 0, or
                // on a click, which ends the session at the check below.
                Exam_SetTimeUpdateType(TimeUpdateType.Remain, examRelaxTerm);
                _examCountUpdateType = CountUpdateType.Weight;

                examPreviewImage.sprite = sprStand;
                
                do
                {
                    Exam_Update();
                    // Radial example: 5 seconds left gives 0, 3 gives 0.4, and 0 gives 1, before
                    // the 0.28 scaling.
                    ExamSetRadialImages((5 - _examTimeSecOld) / 5.0f, 0);
                    yield return null;

                } while (!_examIsButtonClicked && _examTimeSecOld != 0);

                if (_examIsButtonClicked)
                {
                    break;
                }

                // Captures the baseline. The stored vector is subtracted from every later pressure
                // vector, so the dot starts centred on the stance measured here.
                Array.Copy(_examValuesCurrent, _examValuesResult, Mathf.Min(_examValuesCurrent.Length, _examValuesResult.Length));
                _examVectorResult = _examVectorCurrent;
                _examWeightResult = _examWeightCurrent;

                // As with the weigh-in, a weight is stored only if it is above 10, so an empty
                // scale adds no zero to the weight history.
                if (_examWeightResult > 10)
                {
                    Session.AddSnap(new SnapSchema {
                        tick = Util.GetUtcMilliseconds(),
                        weight = _examWeightResult
                    });
                }

                // Switches the weight label back to the success/attempt count for the steps.
                _examCountUpdateType = CountUpdateType.Count;
                _examIsAttemptSuccess = true;

                PlaySound(examPlaySound);
            }

            // The elapsed time starts again each round and builds up over both steps. It is added
            // after each yield, so it counts the frame time spent in the step.
            _examUpperCountElapsedTime = 0;

            ExamSetRadialImages(1, 0);
            PlaySound(examStepSound);

            if (_examIsAttemptSuccess)
            {
                Exam_SetButton("Sit down and stand up for ten seconds.", true);
                Exam_SetTimeUpdateType(TimeUpdateType.Remain, secLower);
                
                examPreviewImage.sprite = sprLower;
                
                do
                {
                    _examIsAttemptSuccess = Exam_Update();
                    // Example when both step terms are 5: the lower step fills the play ring from
                    // 0 to 0.5 and the upper step from 0.5 to 1.
                    ExamSetRadialImages(1, (5 - _examTimeSecOld) / 10.0f);
                    yield return null;
                    _examUpperCountElapsedTime += Time.deltaTime;

                } while (!_examIsButtonClicked && _examIsAttemptSuccess && _examTimeSecOld != 0);
            }
            
            // A click during the lower step ends the session. Elapsed time is passed to
            // Session.AddExer only if it rounds to at least one second, so 0.4 s is dropped and
            // 1.6 s is stored as 2.
            if (_examIsButtonClicked)
            {
                int seconds = Mathf.RoundToInt(_examUpperCountElapsedTime);

                if (seconds > 0)
                {
                    Session.AddExer(1, Mathf.RoundToInt(_examUpperCountElapsedTime));
                }

                break;
            }

            // The upper step runs only if the attempt is still marked successful. It uses the same
            // exit rules as the lower step.
            if (_examIsAttemptSuccess)
            {
                PlaySound(examStepSound);
                
                Exam_SetButton("Sit down and stand up for ten seconds.", true);
                Exam_SetTimeUpdateType(TimeUpdateType.Remain, secUpper);
                
                examPreviewImage.sprite = sprUpper;
                
                do
                {
                    _examIsAttemptSuccess = Exam_Update();
                    ExamSetRadialImages(1, (10 - _examTimeSecOld) / 10.0f);
                    yield return null;
                    _examUpperCountElapsedTime += Time.deltaTime;

                } while (!_examIsButtonClicked && _examIsAttemptSuccess && _examTimeSecOld != 0);
            }
            
            if (_examIsButtonClicked)
            {
                int seconds = Mathf.RoundToInt(_examUpperCountElapsedTime);

                if (seconds > 0)
                {
                    Session.AddExer(1, Mathf.RoundToInt(_examUpperCountElapsedTime));
                }

                break;
            }

            // Leaves the session state, so the play label reads "start". In the balance view this
            // also zeroes the display.
            _examIsInSession = false;

            if (_examIsAttemptSuccess)
            {
                PlaySound(examGoodSound);
                shouldBalance = isRebalanceAfterExamGood;
            }
            else
            {
                PlaySound(examFailSound);
                shouldBalance = isRebalanceAfterExamFail;

                // A failed attempt shows a red frame and "Fail!" for three seconds, then restores
                // the normal frame before counting.
                Exam_SetFrameColor(examFailedFrameColor);
                Exam_SetButton("Fail!", true);
                
                Exam_SetTimeUpdateType(TimeUpdateType.Remain, secUpper);
                
                examPreviewImage.sprite = sprUpper;
                
                yield return new WaitForSeconds(3.0f);

                Exam_SetFrameColor(examNormalFrameColor);
            }

            _examNumAttempt++;

            if (_examIsAttemptSuccess)
            {
                _examNumSuccess++;
            }

            // Unlike the click paths, a completed round is passed to Session.AddExer whatever its
            // rounded seconds are.
            Session.AddExer(1, Mathf.RoundToInt(_examUpperCountElapsedTime));

            // Each round starts as successful. A step's Exam_Update results can then clear it.
            _examIsAttemptSuccess = true;
        }

        // Reached only through a break. Starting a new copy resets the counters and prompts for
        // Start again, and the handle is replaced so Refresh stops the new copy.
        _examIsInSession = false;

        PlaySound(examStopSound);

        _examCogCoroutine = StartCoroutine(ExamCogRoutine_Run());
    }

    /// <summary>
    /// Same session frame as the timed routine, but the baseline is a left-minus-right balance zero
    /// and each round is one open-ended hold timed upward. The hold loop exits only on a button
    /// click, which ends the session, records the hold time if it rounds to at least one second,
    /// and restarts this routine.
    /// </summary>
    IEnumerator ExamBalanceRoutine_Run()
    {
        Debug.Log("ExamBalanceRoutine_Run");

        float secLower = examStepTerms[1];
        float secUpper = examStepTerms[3];

        bool shouldBalance = true;

        _examBalanceZero = 0;
        _examNumSuccess = 0;
        _examWeightResult = 0;
        _examValuesResult = new float[4];
        _examVectorResult = Vector2.zero;
        _examIsInSession = false;

        _examUpperCountAsElapsed = true;
        
        Exam_SetFrameColor(examNormalFrameColor);

        while (true)
        {
            if (shouldBalance)
            {
                shouldBalance = false;

                ExamSetRadialImages(0, 0);

                Exam_SetButton("Touch the \"Start\" button to start.", false);
                Exam_SetTimeUpdateType(TimeUpdateType.Fixed, examRelaxTerm);
                _examCountUpdateType = CountUpdateType.Count;
                
                do { Exam_Update(); yield return null; } while (!_examIsButtonClicked);

                PlaySound(examClickSound);

                _examIsInSession = true;

                Exam_SetButton("Wait five seconds.", true);
                Exam_SetTimeUpdateType(TimeUpdateType.Remain, examRelaxTerm);
                _examCountUpdateType = CountUpdateType.Weight;

                do
                {
                    Exam_Update();
                    ExamSetRadialImages((5 - _examTimeSecOld) / 5.0f, 0);
                    yield return null;

                } while (!_examIsButtonClicked && _examTimeSecOld != 0);

                if (_examIsButtonClicked)
                {
                    break;
                }

                Array.Copy(_examValuesCurrent, _examValuesResult, Mathf.Min(_examValuesCurrent.Length, _examValuesResult.Length));
                _examVectorResult = _examVectorCurrent;
                _examWeightResult = _examWeightCurrent;

                // Example: left 40 and right 35 give a zero of 5. Later, left 42 and right 33 show
                // a difference of 9 - 5 = 4.
                float lt = _examValuesCurrent[sensorIndexLT];
                float rt = _examValuesCurrent[sensorIndexRT];
                float lb = _examValuesCurrent[sensorIndexLB];
                float rb = _examValuesCurrent[sensorIndexRB];
                _examBalanceZero = (lt + lb) - (rt + rb);

                // Unlike the timed routine, the weight label keeps showing the live weight during
                // the hold.
                _examCountUpdateType = CountUpdateType.Weight;
                _examIsAttemptSuccess = true;

                PlaySound(examPlaySound);
            }
            else
            {
                PlaySound(examStepSound);
            }

            _examUpperCountAsElapsed = true;
            _examUpperCountElapsedTime = 0;

            ExamSetRadialImages(1, 0);

            if (_examIsAttemptSuccess)
            {
                Exam_SetButton("Sit down and stand up for ten seconds.", true);
                // Elapsed mode makes the time label count up from 0 for as long as the hold lasts.
                Exam_SetTimeUpdateType(TimeUpdateType.Elapsed, 0);

                do
                {
                    _examIsAttemptSuccess = Exam_Update();
                    ExamSetRadialImages(1, 0);
                    yield return null;
                    _examUpperCountElapsedTime += Time.deltaTime;

                } while (!_examIsButtonClicked);
            }

            if (_examIsButtonClicked)
            {
                int seconds = Mathf.RoundToInt(_examUpperCountElapsedTime);

                if (seconds > 0)
                {
                    Session.AddExer(1, Mathf.RoundToInt(_examUpperCountElapsedTime));
                }

                break;
            }

            _examIsInSession = false;

            if (_examIsAttemptSuccess)
            {
                PlaySound(examGoodSound);
                shouldBalance = isRebalanceAfterExamGood;
            }
            else
            {
                PlaySound(examFailSound);
                shouldBalance = isRebalanceAfterExamFail;

                Exam_SetFrameColor(examFailedFrameColor);
                Exam_SetButton("Fail!", true);

                Exam_SetTimeUpdateType(TimeUpdateType.Remain, secUpper);

                yield return new WaitForSeconds(3.0f);

                Exam_SetFrameColor(examNormalFrameColor);
            }

            _examNumAttempt++;

            if (_examIsAttemptSuccess)
            {
                _examNumSuccess++;
            }

            Session.AddExer(1, Mathf.RoundToInt(_examUpperCountElapsedTime));

            _examIsAttemptSuccess = true;
        }

        _examIsInSession = false;

        PlaySound(examStopSound);

        _examBalanceCoroutine = StartCoroutine(ExamBalanceRoutine_Run());
    }

    /// <summary>
    /// Result screen: shows the captured result values instead of live data, with counts and
    /// weight, until the button is pressed, then starts a new timed session.
    /// </summary>
    IEnumerator ExamCogRoutine_Result()
    {
        Exam_SetFrameColor(examNormalFrameColor);

        Exam_SetButton("Result", true);
        Exam_SetTimeUpdateType(TimeUpdateType.Fixed, examRelaxTerm);
        _examCountUpdateType = CountUpdateType.CountAndWeight;

        examPreviewImage.sprite = examPreviewImages[0];

        do { Exam_Update(true); yield return null; } while (!_examIsButtonClicked);

        _examCogCoroutine = StartCoroutine(ExamCogRoutine_Run());
    }

    /// <summary>
    /// Tints the Image on exFrame, which must have an Image component.
    /// </summary>
    void Exam_SetFrameColor(Color newColor)
    {
        Image uiImage = exFrame.GetComponent<Image>();
        uiImage.color = newColor;
    }

    /// <summary>
    /// Also restarts the step clock. Every change of time mode starts counting from the moment of
    /// this call.
    /// </summary>
    void Exam_SetTimeUpdateType(TimeUpdateType type, float param = 0)
    {
        _examTimeUpdateType = type;
        _examTimeUpdateParam = param;

        _examStepStartTick = Time.time;
    }

    /// <summary>
    /// Updates the prompt and clears any pending click.
    /// </summary>
    void Exam_SetButton(string text, bool isActive)
    {
        Text uiText = examButton.GetComponentInChildren<Text>();

        uiText.text = text;
        _examIsButtonClicked = false;
    }

    /// <summary>
    /// Refreshes the session display for one frame. If mapResultToSensorValues is true, the
    /// captured result values and weight are shown. Otherwise the device is polled and its values
    /// are copied into _examValuesCurrent. The balance view draws a hand and a left/right readout,
    /// and every other view draws per-sensor bars and a pressure dot. Both then update the time,
    /// count and play labels.
    /// </summary>
    bool Exam_Update(bool mapResultToSensorValues = false)
    {
        float[] curValues;
        float curWeight;
        
        if (mapResultToSensorValues)
        {
            curValues = _examValuesResult;
            curWeight = _examWeightResult;
        }
        else
        {
            UpdateSensorValues();
            Array.Copy(Session.sensValues, _examValuesCurrent, Mathf.Min(Session.sensValues.Length, _examValuesCurrent.Length));

            curValues = Session.sensValues;
            curWeight = Session.sensWeight;
        }

        _examWeightCurrent = curWeight;
        
        float valueLT = curValues[sensorIndexLT];
        float valueRT = curValues[sensorIndexRT];
        float valueLB = curValues[sensorIndexLB];
        float valueRB = curValues[sensorIndexRB];

        // The balance branch reads _examValuesCurrent rather than curValues, so with result
        // mapping it shows the last live frame.
        if (view == View.ExerBal)
        {
            float leftTop = _examValuesCurrent[sensorIndexLT];
            float rightTop = _examValuesCurrent[sensorIndexRT];
            float leftBottom = _examValuesCurrent[sensorIndexLB];
            float rightBottom = _examValuesCurrent[sensorIndexRB];

            float leftMass = leftTop + leftBottom;
            float rightMass = rightTop + rightBottom;

            float diff = leftMass - rightMass;
            float sum = leftMass + rightMass;

            diff -= _examBalanceZero;

            // Example: left 60, right 40, zero 0 gives a difference of 20, a sum of 100 and val
            // 0.2. The hand turns 18 degrees, and 20 percent against a threshold of 15 selects
            // frame colour 1. A zero sum gives 0 instead of dividing by zero.
            float val = sum == 0 ? 0 : diff / (sum);

            if (!_examIsInSession)
            {
                leftMass = 0;
                rightMass = 0;
                sum = 0;
                diff = 0;
                val = 0;
            }

            {
                RectTransform rt = examBalanceHand.GetComponent<RectTransform>();
                rt.localRotation = Quaternion.Euler(0, 0, val * 90);
                examBalanceLabelThreshold.text = string.Format("{0}", examBalanceThreshold);

                // Only the diff label is null-checked. The other three value labels and the frame
                // must be assigned.
                if (examBalanceLabelDiff != null)
                {
                    examBalanceLabelDiff.text = string.Format("{0}", Mathf.FloorToInt(Mathf.Abs(diff)));
                }

                examBalanceLabelValues[0].text = string.Format("{0}", Mathf.FloorToInt(leftMass));
                examBalanceLabelValues[1].text = string.Format("{0}", Mathf.FloorToInt(rightMass));
                examBalanceLabelValues[2].text = string.Format("{0}", Mathf.FloorToInt(Mathf.Abs(diff)));

                examBalanceFrame.color = (!_examIsInSession) || Mathf.Abs(val) * 100 <= examBalanceThreshold ? examBalanceFrameColors[0] : examBalanceFrameColors[1];
            }
        }
        else
        {
            examValueLabels[0].text = string.Format("{0}{1}", FormatWeightValue(valueLT), GetWeightUnit());
            examValueLabels[1].text = string.Format("{0}{1}", FormatWeightValue(valueRT), GetWeightUnit());
            examValueLabels[2].text = string.Format("{0}{1}", FormatWeightValue(valueLB), GetWeightUnit());
            examValueLabels[3].text = string.Format("{0}{1}", FormatWeightValue(valueRB), GetWeightUnit());

            // Bars use the unconverted readings, so a reading of 100 fills a bar whatever display
            // unit is chosen.
            examValueBars[0].value = Mathf.Clamp01(valueLT / 100.0f);
            examValueBars[1].value = Mathf.Clamp01(valueRT / 100.0f);
            examValueBars[2].value = Mathf.Clamp01(valueLB / 100.0f);
            examValueBars[3].value = Mathf.Clamp01(valueRB / 100.0f);

            // Example: LT 20, RT 30, LB 25, RB 25 gives mass 100, dx (30 - 20) + (25 - 25) = 10
            // and dy (20 - 25) + (30 - 25) = 0.
            float mass = (valueLT + valueRT + valueLB + valueRB);
            float dx = (valueRT - valueLT) + (valueRB - valueLB);
            float dy = (valueLT - valueLB) + (valueRT - valueRB);

            Vector2 v = new Vector2(dx, dy);
            // The raw vector is stored before the baseline is subtracted, so it can become the
            // next baseline.
            _examVectorCurrent = v;
            v -= _examVectorResult;

            float rangeX = exFrame.sizeDelta.x * 0.5f;
            // Displacement is scaled against total mass times frameZoneModifier. The point sits at
            // the frame edge when the offset equals rangeF. If mass is 0, a tiny rangeF keeps the
            // position finite and puts an offset point far outside the frame.
            float rangeF = mass * sysConfig.frameZoneModifier;

            // Scaling the unit vector by mag equals v / rangeF. Example: mass 100, modifier 0.5, v
            // (10, 0) and rangeX 200 give pos (40, 0). A zero vector stays at the centre.
            float mag = v.magnitude;
            bool valid = mag >= 0.00001f;
            float invmag = valid ? 1 / mag : 1;
            Vector2 nrm = v * invmag;
            Vector2 pos;

            if (!valid)
                pos = Vector2.zero;
            else
                pos = nrm * (mag / Mathf.Max(rangeF, 0.00001f));

            pos *= rangeX;

            // The point is hidden once it leaves the frame.
            bool inFrame = Mathf.Max(Mathf.Abs(pos.x), Mathf.Abs(pos.y)) <= rangeX;

            // The zone test works in sensor units, not frame units. With rangeF 50, L -0.2 and R
            // 0.4, v.x must lie from -10 to 20 inclusive.
            float tzL = rangeF * sysConfig.balanceZoneL;
            float tzR = rangeF * sysConfig.balanceZoneR;
            float tzT = rangeF * sysConfig.balanceZoneT;
            float tzB = rangeF * sysConfig.balanceZoneB;

            bool outZone = !(v.x >= tzL && v.x <= tzR && v.y >= tzB && v.y <= tzT);

            Image zoneImage = exBalanceZone.GetComponentInChildren<Image>();
            zoneImage.color = outZone ? exBalanceOutColor : exBalanceInColor;

            exBalancePoint.gameObject.SetActive(inFrame);
            exBalancePoint.anchoredPosition = pos;
        }

        int sec;
        float elapsed = Time.time - _examStepStartTick;

        switch (_examTimeUpdateType)
        {
            case TimeUpdateType.Elapsed:
                sec = Mathf.FloorToInt(elapsed);
                break;

            case TimeUpdateType.Remain:
                // Example with a 5-second term: after 0.3 s the label shows 5, after 4.2 s it
                // shows 1, and from 5 s on it shows 0. That 0 ends the countdown loops.
                sec = Mathf.Max(0, Mathf.CeilToInt(_examTimeUpdateParam - elapsed));
                break;

            case TimeUpdateType.Fixed:
                sec = Mathf.RoundToInt(_examTimeUpdateParam); 
                break;

            default:
                sec = 0;
                break;
        }

        // The label is written only when the second changes. _examTimeSecOld is updated here too,
        // and the coroutines read it as the countdown.
        if (_examTimeSecOld != sec)
        {
            _examTimeSecOld = sec;

            examTimeLabel.text = string.Format("{0} Sec.", sec);
        }

        switch (_examCountUpdateType)
        {
            case CountUpdateType.Count:
                examWeightLabel.text = string.Format("{0} / {1}", _examNumSuccess, _examNumAttempt);
                break;

            case CountUpdateType.Weight:
                examWeightLabel.text = string.Format("{0} {1}", FormatWeightValue(_examWeightCurrent), GetWeightUnit());
                break;

            case CountUpdateType.CountAndWeight:
                examWeightLabel.text = string.Format("{0} / {1}\n{2} {3}", _examNumSuccess, _examNumAttempt, FormatWeightValue(_examWeightCurrent), GetWeightUnit());
                break;
        }

        // The elapsed value is shown to one decimal, for example 3.25 s shown as "3.3".
        if (_examUpperCountAsElapsed)
        {
            examCountLabel.text = string.Format("{0:0.0}", _examUpperCountElapsedTime);
        }
        else
        {
            examCountLabel.text = string.Format("{0}", _examNumAttempt);
        }

        examPlayLabel.text = _examIsInSession ? "stop" : "start";

        return true;
    }

    #endregion

    #region Operators

    /// <summary>
    /// Needs an AudioSource on the same GameObject. PlayOneShot lets overlapping clips play
    /// together.
    /// </summary>
    void PlaySound(AudioClip clip, float volume = 1)
    {
        if (settingSound && clip != null && volume > 0)
        {
            var snd = GetComponent<AudioSource>();
            snd.PlayOneShot(clip, volume);
        }
    }

    /// <summary>
    /// Example in Lbs: 70 becomes 154.3234, which FormatWeightValue shows as "154.3".
    /// </summary>
    float ConvertWeightValue(float value)
    {
        switch (settingUnit)
        {
            case DisplayUnit.Kg:
                return value;

            case DisplayUnit.Lbs:
                return value * 2.20462f;

            default:
                return value;
        }
    }

    /// <summary>
    /// Every unit is formatted to one decimal. With convert false, the raw kilogram value is
    /// formatted.
    /// </summary>
    string FormatWeightValue(float value, bool convert = true)
    {
        if (convert)
        {
            value = ConvertWeightValue(value);
        }

        switch (settingUnit)
        {
            case DisplayUnit.Kg:
                return value.ToString("0.0");

            case DisplayUnit.Lbs:
                return value.ToString("0.0");
                
            default:
                return value.ToString("0.0");
        }
    }

    string GetWeightUnit()
    {
        switch (settingUnit)
        {
            case DisplayUnit.Kg:
                return "Kg";

            case DisplayUnit.Lbs:
                return "Lbs";

            default:
                return "?";
        }
    }

    /// <summary>
    /// ColorBlock is a struct, so the edited copy has to be assigned back to the button for the new
    /// tints to apply.
    /// </summary>
    void SetButtonColors(Button targetButton, bool isActive)
    {
        Text text = targetButton.GetComponentInChildren<Text>();
        ColorBlock colors = targetButton.colors;

        if (isActive)
        {
            colors.normalColor = toolActiveBgColor;
            colors.highlightedColor = toolActiveBgColor;

            if (text != null)
            {
                text.color = toolActiveFgColor;
            }
        }
        else
        {
            colors.normalColor = toolNormalBgColor;
            colors.highlightedColor = toolNormalBgColor;

            if (text != null)
            {
                text.color = toolNormalFgColor;
            }
        }

        targetButton.colors = colors;
    }

    /// <summary>
    /// Session coroutines that do not belong to the new view are stopped and their handles cleared
    /// first. Switching from ExerRun to SnapMan and back therefore starts a fresh session rather
    /// than resuming.
    /// </summary>
    void Refresh()
    {
        bool isExerRun = view == View.ExerRun;
        bool isExerBal = view == View.ExerBal;

        if (!isExerRun && _examCogCoroutine != null)
        {
            StopCoroutine(_examCogCoroutine);
            _examCogCoroutine = null;
        }

        if (!isExerBal && _examBalanceCoroutine != null)
        {
            StopCoroutine(_examBalanceCoroutine);
            _examBalanceCoroutine = null;
        }

        Util.UiActivate(uiViewModeSwitchByAnyExam, isExerRun || isExerBal);
        Util.UiSwitch(uiViewModeSwitch, (int)view);

        for (int i = 0; i < toolConfigs.Length; i++)
        {
            ToolConfig tc = toolConfigs[i];
            Image img = tc.button.GetComponent<Image>();

            // The button whose view matches the current one gets sprite 0, and every other button
            // gets sprite 1.
            img.sprite = tc.sprites[tc.view == view ? 0 : 1];
        }
        
        for (int i = 0; i < weightUnits.Length; i++)
        {
            weightUnits[i].text = GetWeightUnit();
        }

        switch (view)
        {
            case View.SnapMan:
                RefreshSnapMan();
                break;

            case View.ExerMan:
                RefreshExerMan();
                break;

            case View.ExerRun:
                RefreshExerRun();
                break;

            case View.ExerBal:
                RefreshExerBal();
                break;

            case View.Setting:
                RefreshSetting();
                break;

            case View.DietMan:
                RefreshDietMan();
                break;
        }
    }

    /// <summary>
    /// Loads 7 days, 4 weeks or 12 months ending now, matching snapRange. Any other range value
    /// returns before any label or graph is touched.
    /// </summary>
    void RefreshSnapMan()
    {
        Util.UiSwitch(snapManRangeTypeActiveConfigs, (int)snapRange);

        List<SnapSchema> displaySnaps;

        switch (snapRange)
        {
            case StatRange.Daily:
                displaySnaps = Session.GetDailySnaps(DateTime.Now, false, 7);
                break;

            case StatRange.Weekly:
                displaySnaps = Session.GetWeeklySnaps(startOfWeek, DateTime.Now, false, 4);
                break;

            case StatRange.Monthly:
                displaySnaps = Session.GetMonthlySnaps(DateTime.Now, false, 12);
                break;

            default:
                return;
        }

        DateTime dt = DateTime.Now;
        System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo("en-US");
        
        // Formats the date as day, English month name, then year, using en-US names whatever the
        // device culture is.
        uiSnapDateLabel.text = string.Format("{0} {1} {2}", dt.Day, ci.DateTimeFormat.GetMonthName(dt.Month), dt.Year);

        uiSnapRangeTypeLabel.text = snapRange.ToString();

        uiSnapGraph.rangeType = snapRange;
        uiSnapGraph.cultureInfo = ci;
        uiSnapGraph.snaps = displaySnaps;
        uiSnapGraph.timeUnit = timeUnits[(int)snapRange];
        // The lambda reads settingUnit each time it runs, so the graph converts with the unit in
        // force when it draws.
        uiSnapGraph.convertFunc = (float inValue) => {
            return ConvertWeightValue(inValue);
        };

        uiSnapGraph.Refresh();
    }

    /// <summary>
    /// Sums the success field of each loaded entry as seconds for the total label, and keeps the
    /// largest for the graph scale.
    /// </summary>
    void RefreshExerMan()
    {
        Util.UiSwitch(uiExerRangeTypeSwitch, (int)exerRange);

        List<ExerSchema> displayExers;

        switch (exerRange)
        {
            case StatRange.Daily:
                displayExers = Session.GetDailyExers(DateTime.Now, false, 7);
                break;

            case StatRange.Weekly:
                displayExers = Session.GetWeeklyExers(startOfWeek, DateTime.Now, false, 4);
                break;

            case StatRange.Monthly:
                displayExers = Session.GetMonthlyExers(DateTime.Now, false, 12);
                break;

            default:
                return;
        }

        int totalSeconds = 0;
        int maxSeconds = 0;

        for (int i = 0; i < displayExers.Count; i++)
        {
            totalSeconds += displayExers[i].success;
            maxSeconds = Mathf.Max(maxSeconds, displayExers[i].success);
        }

        switch (exerRange)
        {
            case StatRange.Daily:
                uiExerCountLabel.text = string.Format("Today, {0:N0} sec.", totalSeconds);
                break;

            case StatRange.Weekly:
                uiExerCountLabel.text = string.Format("This week, {0:N0} sec.", totalSeconds);
                break;
                
            case StatRange.Monthly:
                uiExerCountLabel.text = string.Format("This month, {0:N0} sec.", totalSeconds);
                break;
        }

        DateTime dt = DateTime.Now;
        System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo("en-US");
        
        uiExerDateLabel.text = string.Format("{0} {1} {2}", dt.Day, ci.DateTimeFormat.GetMonthName(dt.Month), dt.Year);

        uiExerRangeTypeLabel.text = exerRange.ToString();
        
        uiExerGraph.rangeType = exerRange;
        uiExerGraph.cultureInfo = ci;
        uiExerGraph.exers = displayExers;
        uiExerGraph.timeUnit = timeUnits[(int)exerRange];
        // Example: a largest value of 10 gives max(11, 12) = 12, 3 gives max(4, 4) = 4, and 0
        // gives 1, so the graph scale is never zero.
        uiExerGraph.maxValue = Mathf.Max(maxSeconds + 1, Mathf.RoundToInt(maxSeconds * 1.2f));
        
        uiExerGraph.Refresh();
    }

    void RefreshExerRun()
    {
        // Redraws the zone first, so a config change made elsewhere shows before the session
        // starts.
        RefreshExamThreshold();

        // The null check stops repeated Refresh calls in this view from stacking sessions.
        if (_examCogCoroutine == null)
        {
            _examCogCoroutine = StartCoroutine(ExamCogRoutine_Run());
        }
    }

    void RefreshExerBal()
    {
        if (_examBalanceCoroutine == null)
        {
            _examBalanceCoroutine = StartCoroutine(ExamBalanceRoutine_Run());
        }
    }

    void RefreshSetting()
    {
        settingSoundLabelValue.text = settingSound ? "ON" : "OFF";
        // Sprite 1 means sound on and sprite 0 means off. The unit bar below always shows sprite
        // 1.
        settingSoundImage.sprite = settingBarSprites[settingSound ? 1 : 0];

        settingUnitLabelValue.text = GetWeightUnit();
        settingUnitImage.sprite = settingBarSprites[1];
    }

    /// <summary>
    /// A startDateTick of 0 means no diet plan is running. Each label is optional and is skipped
    /// when null.
    /// </summary>
    void RefreshDietMan()
    {
        DietSchema diet = Session.user.diet;

        if (dietStartDate != null)
        {
            if (diet.startDateTick == 0)
            {
                dietStartDate.text = "Start diet plan first!";
            }
            else
            {
                DateTime startDate = diet.StartDate;

                dietStartDate.text = string.Format("Start day : {0} {1} {2}", startDate.Day, startDate.Month, startDate.Year);
            }
        }

        if (dietStartEndButtonLabel != null)
        {
            dietStartEndButtonLabel.text = diet.startDateTick == 0 ? "Start Diet" : "Terminate Diet";
        }

        if (dietTotalSquatsLabel != null)
        {
            int dietTotal = 0;

            if (diet.startDateTick != 0)
            {
                // Covers the start date through today inclusive. A plan started three days ago
                // loads 4 days and sums their attempt fields.
                List<ExerSchema> dietExers = Session.GetDailyExers(diet.StartDate, true, (DateTime.Today - diet.StartDate).Days + 1);

                for (int i = 0; i < dietExers.Count; i++)
                {
                    dietTotal += dietExers[i].attempt;
                }
            }

            dietTotalSquatsLabel.text = string.Format("Total : {0}", dietTotal);
        }

        if (dietMoreInfoLabel != null)
        {
            string msg = string.Empty;

            if (diet.startDateTick != 0)
            {
                DateTime startDate = diet.StartDate;

                {
                    // Days are grouped in rows of five. The fifth day of each row adds nothing,
                    // and day j of row i adds 40 + 20i + 5j. Example: 7 days give 40 + 45 + 50 +
                    // 55 + 60 + 65 = 315. With 0 days, lastDayOfWeek is -1, so no day is counted.
                    int lastDayIndex = dietDateCount - 1;

                    int lastWeek = lastDayIndex / 5;
                    int lastDayOfWeek = lastDayIndex % 5;

                    int target = 0;

                    for (int i = 0; i <= lastWeek; i++)
                    {
                        for (int j = 0, numDays = (i == lastWeek ? lastDayOfWeek + 1 : 5); j < numDays; j++)
                        {
                            if (j == 4) continue;

                            target += 40 + i * 20 + j * 5;
                        }
                    }

                    // The end date is dietDateCount days after the start. Both dates are shown as
                    // numeric day, month and year.
                    DateTime endDate = startDate.AddDays(dietDateCount);
                    msg = string.Format("Target {0} / {1} Days\r\nEnd day : {2} {3} {4}", target, dietDateCount, endDate.Day, endDate.Month, endDate.Year);
                }
            }

            dietMoreInfoLabel.text = msg;
        }

        // Hides the template so that only its clones appear in the grid.
        dietDatePrefab.gameObject.SetActive(false);

        if (_dietDateElems == null)
        {
            _dietDateElems = new List<RectTransform>();
        }

        for (int i = 0; i < dietDateCount; i++)
        {
            RectTransform r;

            if (_dietDateElems.Count < (i + 1))
            {
                r = Instantiate(dietDatePrefab, dietDateGrid);
                _dietDateElems.Add(r);
            }
            else
            {
                r = _dietDateElems[i];
            }

            r.gameObject.SetActive(true);

            // Example: cell 7 sits in row 1, column 2, at dietDateStartPos + (2 * step.x, 1 *
            // step.y).
            int row = i / 5;
            int column = i % 5;

            r.anchoredPosition = dietDateStartPos + new Vector2(dietDateStep.x * column, dietDateStep.y * row);

            // Each cell's DietDate component gets its day index and redraws itself, so the prefab
            // must contain one.
            DietDate dd = r.GetComponentInChildren<DietDate>();
            dd.dayIndex = i;
            dd.Refresh();
        }
    }

    #endregion

    #region Event Handlers

    public void OnEvent_Back()
    {
        Interop.Instance.CallExitApplication();
    }

    /// <summary>
    /// Does nothing while a connection is in progress. When disconnected it opens the connection
    /// panel, and for any other status it asks the interop layer to disconnect.
    /// </summary>
    public void OnEvent_ConnDisconnClick()
    {
        Interop.DeviceStatus dstat = Interop.Instance.GetDeviceStatus();

        if (dstat == Interop.DeviceStatus.Connecting)
        {
            return;
        }

        if (dstat == Interop.DeviceStatus.Disconnected)
        {
            viewConn.SetActive(true);
            viewMain.SetActive(false);
        }
        else
        {
            Interop.Instance.CallDisconnect();
        }
    }

    public void OnEvent_ViewSnapManClick()
    {
        view = View.SnapMan;
        Refresh();
    }

    public void OnEvent_ViewExerManClick()
    {
        view = View.ExerMan;
        Refresh();
    }

    public void OnEvent_ViewExerRunClick()
    {
        view = View.ExerRun;
        Refresh();
    }

    public void OnEvent_ViewExerBalClick()
    {
        view = View.ExerBal;
        Refresh();
    }

    public void OnEvent_ViewDietManClick()
    {
        view = View.DietMan;
        // Clears the diet caches before Refresh reads the diet for the grid and totals.
        Session.user.diet.ClearCaches();
        Refresh();
    }

    public void OnEvent_ViewSettingClick()
    {
        view = View.Setting;
        Refresh();
    }

    /// <summary>
    /// Toggles a weigh-in. The first call starts timing with the weight cleared. The second call,
    /// or the automatic stop in UpdateSnapMan, stores a snap stamped in UTC milliseconds, but only
    /// if a reading above 10 was captured.
    /// </summary>
    public void OnEvent_SnapSaveClick()
    {
        if (!_snapIsPlaying)
        {
            _snapIsPlaying = true;
            _snapPlayTime = Time.time;
            _snapStopTime = Time.time;
            _snapWeight = 0;
        }
        else
        {
            _snapStopTime = Time.time;
            _snapIsPlaying = false;

            if (_snapWeight > 10)
            {
                Session.AddSnap(new SnapSchema {
                    tick = Util.GetUtcMilliseconds(),
                    weight = _snapWeight
                });
            }
        }
    }

    public void OnEvent_SnapDailyClick()
    {
        snapRange = StatRange.Daily;
        Refresh();
    }

    public void OnEvent_SnapWeeklyClick()
    {
        snapRange = StatRange.Weekly;
        Refresh();
    }

    public void OnEvent_SnapMonthlyClick()
    {
        snapRange = StatRange.Monthly;
        Refresh();
    }

    public void OnEvent_ExerDailyClick()
    {
        exerRange = StatRange.Daily;
        Refresh();
    }

    public void OnEvent_ExerWeeklyClick()
    {
        exerRange = StatRange.Weekly;
        Refresh();
    }

    public void OnEvent_ExerMonthlyClick()
    {
        exerRange = StatRange.Monthly;
        Refresh();
    }

    /// <summary>
    /// Only sets the flag. The running coroutine reacts on its next frame.
    /// </summary>
    public void OnEvent_ExamButtonClick()
    {
        _examIsButtonClicked = true;
    }

    /// <summary>
    /// Opens a fixed help page through Application.OpenURL.
    /// </summary>
    public void OnEvent_ExamHelpClick()
    {
        string url = "http://www.vendor.example/dataroom2.php";
        Application.OpenURL(url);
    }

    /// <summary>
    /// thresSide 0 to 3 selects the left, right, top or bottom limit. Other values read 0 and write
    /// nothing. Example: 0.35 becomes 35, then 40, then 0.4. Convert.ToInt32 rounds the percentage,
    /// which removes float drift before the step.
    /// </summary>
    public void OnEvent_ExamThresIncClick(int thresSide)
    {
        float val = 0;

        switch (thresSide)
        {
            case 0:
                val = sysConfig.balanceZoneL;
                break;

            case 1:
                val = sysConfig.balanceZoneR;
                break;

            case 2:
                val = sysConfig.balanceZoneT;
                break;

            case 3:
                val = sysConfig.balanceZoneB;
                break;
        }

        float newVal = Mathf.Clamp(Convert.ToInt32(val * 100.0f) + 5, -100, 100) * 0.01f;

        switch (thresSide)
        {
            case 0:
                sysConfig.balanceZoneL = newVal;
                break;

            case 1:
                sysConfig.balanceZoneR = newVal;
                break;

            case 2:
                sysConfig.balanceZoneT = newVal;
                break;

            case 3:
                sysConfig.balanceZoneB = newVal;
                break;
        }

        // Saves the config before redrawing, so the new limit persists across restarts.
        Session.SaveSysConfig();

        RefreshExamThreshold();
    }

    public void OnEvent_ExamThresDecClick(int thresSide)
    {
        float val = 0;

        switch (thresSide)
        {
            case 0:
                val = sysConfig.balanceZoneL;
                break;

            case 1:
                val = sysConfig.balanceZoneR;
                break;

            case 2:
                val = sysConfig.balanceZoneT;
                break;

            case 3:
                val = sysConfig.balanceZoneB;
                break;
        }

        // Mirror of the increment. Example: -0.98 becomes -98, then -103, which clamps to -100 and
        // gives -1.0.
        float newVal = Mathf.Clamp(Convert.ToInt32(val * 100.0f) - 5, -100, 100) * 0.01f;

        switch (thresSide)
        {
            case 0:
                sysConfig.balanceZoneL = newVal;
                break;

            case 1:
                sysConfig.balanceZoneR = newVal;
                break;

            case 2:
                sysConfig.balanceZoneT = newVal;
                break;

            case 3:
                sysConfig.balanceZoneB = newVal;
                break;
        }

        Session.SaveSysConfig();

        RefreshExamThreshold();
    }
    
    public void OnEvent_ExamBalanceThresIncClick()
    {
        // The threshold label and frame colour pick up the new value on the next Exam_Update.
        examBalanceThreshold = Mathf.Min(100, examBalanceThreshold + 1);
    }

    public void OnEvent_ExamBalanceThresDecClick()
    {
        examBalanceThreshold = Mathf.Max(0, examBalanceThreshold - 1);
    }

    public void OnEvent_SettingSoundClick()
    {
        settingSound = !settingSound;
        // Refresh redraws the setting panel so the ON/OFF label matches.
        Refresh();
    }

    public void OnEvent_SettingUnitClick()
    {
        // Flips between Kg and Lbs. Any other value becomes Kg.
        settingUnit = settingUnit == DisplayUnit.Kg ? DisplayUnit.Lbs : DisplayUnit.Kg;
        Refresh();
    }

    /// <summary>
    /// Starts a plan at local midnight today, stored as UTC milliseconds, or ends one by resetting
    /// the tick to 0. Caches are cleared both ways, and the user is saved before Refresh redraws.
    /// </summary>
    public void OnEvent_DietStartClick()
    {
        DietSchema diet = Session.user.diet;
        
        if (diet.startDateTick == 0)
        {
            diet.startDateTick = Util.GetUtcMillisecondsFromLocalTime(DateTime.Today);
            diet.ClearCaches();
        }
        else
        {
            diet.startDateTick = 0;
            diet.ClearCaches();
        }

        Session.SaveUser();
        Refresh();
    }

    #endregion
}

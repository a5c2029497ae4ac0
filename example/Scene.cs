/*
 * Builds in code the object tree that the app's scripts expect from a loaded scene: four Canvas
 * screens, the main SquatsScales component with its labels, pictures, graphs and switch arrays,
 * and the connect screen's device list. Sprites and audio clips are blank objects that carry only
 * a name, and that name is what Host's show command prints. The constructor creates all four
 * screens first, wires each script to them, and switches on only Help1 at the end. Every button
 * that has a handler is entered in buttons under its tap name, and Host.Tap looks it up there.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The scene as Unity would load it, built in code: the four screens with every field the scripts
/// read, blank named placeholders for art and sound, and each button's onClick.
/// </summary>
public class Scene
{
    public readonly GameObject help1Screen;
    public readonly GameObject mainScreen;
    public readonly GameObject connectScreen;
    public readonly GameObject help2Screen;
    public readonly SquatsScales main;
    /// <summary>
    /// This is the content transform of the connect screen's scroll list, and its children are the
    /// rows that the device button counts.
    /// </summary>
    public readonly Transform deviceRows;

    /// <summary>
    /// Each button by its tap name, with what its onClick calls; the argument is the tap's N.
    /// </summary>
    public readonly Dictionary<string, (GameObject button, Action<int> onClick)> buttons = new Dictionary<string, (GameObject, Action<int>)>();

    /// <summary>
    /// The screens must exist before any script is wired, since each script's fields point at other
    /// screens.
    /// </summary>
    public Scene()
    {
        help1Screen = AddScreen("Help1");
        mainScreen = AddScreen("Main");
        connectScreen = AddScreen("Connect");
        help2Screen = AddScreen("Help2");

        Help1Canvas help1 = help1Screen.AddComponent<Help1Canvas>();
        help1.viewSelf = help1Screen;
        help1.viewMain = mainScreen;
        AddPicture("Page", help1Screen.transform, "help1-page");
        // These handlers ignore the tap's N; among the handlers built here, only the device row
        // and the threshold buttons pass it on.
        AddButton("help1-continue", help1Screen.transform, "Continue", n => help1.OnEvent_ContinueClick());
        AddButton("help1-never", help1Screen.transform, "Never show again", n => help1.OnEvent_NeverShowAgainClick());

        Help2Canvas help2 = help2Screen.AddComponent<Help2Canvas>();
        help2.viewSelf = help2Screen;
        help2.viewMain = mainScreen;
        AddPicture("Page", help2Screen.transform, "help2-page");
        AddButton("help2-close", help2Screen.transform, "Close", n => help2.OnEvent_CloseClick());

        // BuildMain fills the main screen and registers its buttons; BuildConnect returns the list
        // content that is kept as deviceRows.
        main = BuildMain();
        deviceRows = BuildConnect();

        // Only Help1 is switched on here; the other three screens stay off until a script switches
        // them.
        help1Screen.SetActive(true);
    }

    private SquatsScales BuildMain()
    {
        Transform root = mainScreen.transform;
        SquatsScales s = mainScreen.AddComponent<SquatsScales>();
        mainScreen.AddComponent<AudioSource>();
        s.viewMain = mainScreen;
        s.viewConn = connectScreen;
        s.viewHelp = help2Screen;

        // Fixed sensor indexes: sensorIndexLT 0, LB 1, RT 2, RB 3.
        s.sensorIndexLT = 0;
        s.sensorIndexLB = 1;
        s.sensorIndexRT = 2;
        s.sensorIndexRB = 3;
        s.timeUnits = new[] { "d", "w", "m" };
        s.settingSound = true;

        // Each clip is a blank AudioClip that is known only by its name.
        s.examClickSound = new AudioClip { name = "exam-click" };
        s.examPlaySound = new AudioClip { name = "exam-play" };
        s.examStopSound = new AudioClip { name = "exam-stop" };
        s.examStepSound = new AudioClip { name = "exam-step" };
        s.examGoodSound = new AudioClip { name = "exam-good" };
        s.examFailSound = new AudioClip { name = "exam-fail" };

        // The Status picture starts with no sprite, and connImages lists the five state sprites in
        // index order.
        s.uiConnImage = AddPicture("Status", root, null);
        s.connImages = Art("conn-disconnected", "conn-connecting", "conn-connected", "conn-running", "conn-delay");
        AddButton("conn", root, "Connect", n => s.OnEvent_ConnDisconnClick());
        // This handler is wired here rather than on SquatsScales: it turns Help2 on first and then
        // turns the main screen off.
        AddButton("help", root, "Help", n =>
        {
            help2Screen.SetActive(true);
            mainScreen.SetActive(false);
        });
        AddButton("exit", root, "Exit", n => s.OnEvent_Back());
        // This calls the static Session.MakeTestUser directly, without going through SquatsScales.
        AddButton("test-user", root, "Test user", n => Session.MakeTestUser());

        Transform tools = Add("Tools", root).transform;
        (string name, string label, View view, Action onClick)[] tabs =
        {
            ("view-snap", "Weight", View.SnapMan, s.OnEvent_ViewSnapManClick),
            ("view-exer", "History", View.ExerMan, s.OnEvent_ViewExerManClick),
            ("view-run", "Squats", View.ExerRun, s.OnEvent_ViewExerRunClick),
            ("view-bal", "Balance", View.ExerBal, s.OnEvent_ViewExerBalClick),
            ("view-diet", "Diet", View.DietMan, s.OnEvent_ViewDietManClick),
            ("view-setting", "Settings", View.Setting, s.OnEvent_ViewSettingClick),
        };
        // Both arrays are filled in tab order, which is also View's order, so index i of each
        // belongs to the View with value i.
        s.toolConfigs = new SquatsScales.ToolConfig[tabs.Length];
        s.uiViewModeSwitch = new ActivateConfig[tabs.Length];
        for (int i = 0; i < tabs.Length; ++i)
        {
            // The handler is copied into a loop-local first. A lambda that read tabs[i] would
            // capture the shared loop variable and see i = 6 after the loop.
            Action onClick = tabs[i].onClick;
            Button tab = AddButton(tabs[i].name, tools, tabs[i].label, n => onClick());
            // Each tab gets an Image beside its Button, and its ToolConfig lists the two sprites
            // named after it, such as view-snap-on and view-snap-off.
            tab.gameObject.AddComponent<Image>();
            s.toolConfigs[i] = new SquatsScales.ToolConfig { view = tabs[i].view, button = tab, sprites = Art(tabs[i].name + "-on", tabs[i].name + "-off") };
            // Each view is an empty child of the main root named after its View, such as SnapMan,
            // and its switch shows just that object.
            s.uiViewModeSwitch[i] = Toggle(Add(tabs[i].view.ToString(), root));
        }

        // (int)View indexes the switch array, and activeObjects[0] is the single view object that
        // Toggle placed there.
        BuildSnap(s, s.uiViewModeSwitch[(int)View.SnapMan].activeObjects[0].transform);
        BuildExer(s, s.uiViewModeSwitch[(int)View.ExerMan].activeObjects[0].transform);
        BuildRun(s, s.uiViewModeSwitch[(int)View.ExerRun].activeObjects[0].transform);
        BuildBal(s, s.uiViewModeSwitch[(int)View.ExerBal].activeObjects[0].transform);
        BuildDiet(s, s.uiViewModeSwitch[(int)View.DietMan].activeObjects[0].transform);
        BuildSetting(s, s.uiViewModeSwitch[(int)View.Setting].activeObjects[0].transform);

        // Controls both sessions share.
        Transform exam = Add("Exam", root).transform;
        // The whole Exam group has one switch of its own, separate from the per-view switches.
        s.uiViewModeSwitchByAnyExam = Toggle(exam.gameObject);
        s.examButton = AddButton("exam", exam, "Start", n => s.OnEvent_ExamButtonClick());
        AddButton("exam-help", exam, "?", n => s.OnEvent_ExamHelpClick());
        s.examTimeLabel = AddLabel("Time", exam);
        s.examWeightLabel = AddLabel("Weight", exam);
        s.examCountLabel = AddLabel("Count", exam);
        s.examPlayLabel = AddLabel("Play", exam);
        s.examWaitRadialImage = AddPicture("WaitRadial", exam, "radial-wait");
        s.examPlayRadialImage = AddPicture("PlayRadial", exam, "radial-play");
        // There are four step terms of 5, the same count as the four pose sprites set below, plus
        // a relax term of 5.
        s.examStepTerms = new[] { 5f, 5f, 5f, 5f };
        s.examRelaxTerm = 5;
        s.examPreviewImages = Art("pose-stand", "pose-lower", "pose-middle", "pose-upper");
        s.examNormalFrameColor = new Color(1, 1, 1, 1);
        s.examFailedFrameColor = new Color(1, 0, 0, 1);
        return s;
    }

    private void BuildSnap(SquatsScales s, Transform view)
    {
        s.uiSnapDateLabel = AddLabel("Date", view);
        s.uiSnapRangeTypeLabel = AddLabel("Range", view);
        // The range switches follow StatRange order (Daily, Weekly, Monthly), and each one shows
        // only its own button's Chosen mark.
        s.snapManRangeTypeActiveConfigs = new[]
        {
            AddRangeButton("snap-daily", view, "Daily", s.OnEvent_SnapDailyClick),
            AddRangeButton("snap-weekly", view, "Weekly", s.OnEvent_SnapWeeklyClick),
            AddRangeButton("snap-monthly", view, "Monthly", s.OnEvent_SnapMonthlyClick),
        };
        // The weight graph's value range is 0 to 150, while the exercise graph in BuildExer uses 0
        // to 1.
        s.uiSnapGraph = AddGraph(view, true, 0, 150);
        s.uiSnapToggleIsWeight = Toggle(AddPicture("Weighing", view, "weighing").gameObject);
        s.uiSnapToggleIsWeightComplete = Toggle(AddPicture("Complete", view, "weight-complete").gameObject);
        Transform dots = Add("Dots", view).transform;
        // There are five dots, Dot0 to Dot4, all under one Dots object.
        s.uiSnapPlayDots2 = new Image[5];
        for (int i = 0; i < 5; ++i)
        {
            s.uiSnapPlayDots2[i] = AddPicture("Dot" + i, dots, "dot");
        }
        // Both are single-entry arrays, so the script gets one weight label and one unit label.
        s.uiSnapWeightLabels = new[] { AddLabel("Weight", view) };
        s.weightUnits = new[] { AddLabel("Unit", view) };
        // The button starts with an empty label, and its Label child's Text is kept so that the
        // script can write the text later.
        s.snapButtonLabel = AddButton("snap-save", view, null, n => s.OnEvent_SnapSaveClick()).GetComponentInChildren<Text>();
    }

    private void BuildExer(SquatsScales s, Transform view)
    {
        s.uiExerDateLabel = AddLabel("Date", view);
        s.uiExerRangeTypeLabel = AddLabel("Range", view);
        s.uiExerCountLabel = AddLabel("Count", view);
        s.uiExerRangeTypeSwitch = new[]
        {
            AddRangeButton("exer-daily", view, "Daily", s.OnEvent_ExerDailyClick),
            AddRangeButton("exer-weekly", view, "Weekly", s.OnEvent_ExerWeeklyClick),
            AddRangeButton("exer-monthly", view, "Monthly", s.OnEvent_ExerMonthlyClick),
        };
        s.uiExerGraph = AddGraph(view, false, 0, 1);
    }

    private void BuildRun(SquatsScales s, Transform view)
    {
        // The frame is 400 by 400, and Zone and Point are built as its children.
        s.exFrame = AddPicture("Frame", view, "frame").rectTransform;
        s.exFrame.sizeDelta = new Vector2(400, 400);
        s.exBalanceZone = AddPicture("Zone", s.exFrame, "zone").rectTransform;
        s.exBalancePoint = AddPicture("Point", s.exFrame, "point").rectTransform;
        s.examPreviewImage = AddPicture("Pose", view, null);
        // The labels and bars follow this order, so index 1 is ValueRT and BarRT, and index 2 is
        // ValueLB.
        string[] corners = { "LT", "RT", "LB", "RB" };
        s.examValueLabels = new Text[4];
        s.examValueBars = new Slider[4];
        for (int i = 0; i < 4; ++i)
        {
            s.examValueLabels[i] = AddLabel("Value" + corners[i], view);
            s.examValueBars[i] = Add("Bar" + corners[i], view).AddComponent<Slider>();
        }
        string[] sides = { "L", "R", "T", "B" };
        s.examThresButtons = new Button[4];
        for (int i = 0; i < 4; ++i)
        {
            // With no handler these bound buttons are not put in buttons, so a tap on them is
            // reported as an unknown button.
            s.examThresButtons[i] = AddButton("Bound" + sides[i], view, string.Empty, null);
        }
        // These method groups are passed straight as Action<int>, so these two handlers receive
        // the tap's N.
        AddButton("thres-inc", view, "+", s.OnEvent_ExamThresIncClick);
        AddButton("thres-dec", view, "-", s.OnEvent_ExamThresDecClick);
    }

    private void BuildBal(SquatsScales s, Transform view)
    {
        s.examBalanceFrame = AddPicture("Frame", view, "balance-frame");
        // Index 0 is opaque white and index 1 is opaque red; the balance threshold starts at 10.
        s.examBalanceFrameColors = new[] { new Color(1, 1, 1, 1), new Color(1, 0, 0, 1) };
        s.examBalanceHand = AddPicture("Hand", view, "balance-hand");
        s.examBalanceLabelDiff = AddLabel("Diff", view);
        s.examBalanceLabelThreshold = AddLabel("Threshold", view);
        s.examBalanceLabelValues = new[] { AddLabel("Left", view), AddLabel("Right", view), AddLabel("Difference", view) };
        s.examBalanceThreshold = 10;
        AddButton("bal-thres-inc", view, "+", n => s.OnEvent_ExamBalanceThresIncClick());
        AddButton("bal-thres-dec", view, "-", n => s.OnEvent_ExamBalanceThresDecClick());
    }

    private void BuildDiet(SquatsScales s, Transform view)
    {
        s.dietStartDate = AddLabel("StartDate", view);
        // Like snap-save, this keeps the Label child's Text so that the script can change the
        // button's wording.
        s.dietStartEndButtonLabel = AddButton("diet-start", view, null, n => s.OnEvent_DietStartClick()).GetComponentInChildren<Text>();
        s.dietTotalSquatsLabel = AddLabel("Total", view);
        s.dietMoreInfoLabel = AddLabel("MoreInfo", view);
        s.dietDateGrid = Add("Grid", view).transform as RectTransform;
        s.dietDateStartPos = new Vector2(0, 0);
        // The grid is given its start position, a step of (100, -100) and a count of 20 dates.
        s.dietDateStep = new Vector2(100, -100);
        s.dietDateCount = 20;

        // The Day cell is built under the grid, and its transform becomes dietDatePrefab.
        GameObject cell = Add("Day", s.dietDateGrid);
        DietDate day = cell.AddComponent<DietDate>();
        day.dateLabels = new[] { AddLabel("Date", cell.transform) };
        day.dayOrderLabels = new[] { AddLabel("Order", cell.transform) };
        day.squatsRequiredLabels = new[] { AddLabel("Required", cell.transform) };
        day.squatsPerformedLabels = new[] { AddLabel("Performed", cell.transform) };
        day.dietActiveToggle = Toggle(AddPicture("Active", cell.transform, "day-active").gameObject);
        day.offDayToggle = Toggle(AddPicture("Off", cell.transform, "day-off").gameObject);
        // postToggle shows the Past picture.
        day.postToggle = Toggle(AddPicture("Past", cell.transform, "day-past").gameObject);
        s.dietDatePrefab = cell.transform as RectTransform;
    }

    private void BuildSetting(SquatsScales s, Transform view)
    {
        // The bar sprites are off then on, and the sound and unit bar pictures start with no
        // sprite.
        s.settingBarSprites = Art("bar-off", "bar-on");
        s.settingSoundLabelValue = AddButton("sound", view, null, n => s.OnEvent_SettingSoundClick()).GetComponentInChildren<Text>();
        s.settingSoundImage = AddPicture("SoundBar", view, null);
        s.settingUnitLabelValue = AddButton("unit", view, null, n => s.OnEvent_SettingUnitClick()).GetComponentInChildren<Text>();
        s.settingUnitImage = AddPicture("UnitBar", view, null);
    }

    private Transform BuildConnect()
    {
        Transform root = connectScreen.transform;
        ConnectCanvas connect = connectScreen.AddComponent<ConnectCanvas>();
        // Each of these is the Canvas that AddScreen put on that screen object.
        connect.canvasConnect = connectScreen.GetComponent<Canvas>();
        connect.canvasMain = mainScreen.GetComponent<Canvas>();

        GameObject list = Add("Devices", root);
        connect.deviceList = list.AddComponent<DeviceList>();
        ScrollRect scroll = Add("Scroll", list.transform).AddComponent<ScrollRect>();
        // The Row built under this content is kept as the list's prefab, so it is a child of the
        // content as well.
        scroll.content = Add("Content", scroll.transform).transform as RectTransform;

        GameObject row = Add("Row", scroll.content);
        DeviceListElem elem = row.AddComponent<DeviceListElem>();
        elem.nameText = AddLabel("Name", row.transform);
        elem.addrText = AddLabel("Address", row.transform);
        connect.deviceList.prefab = elem;

        // A tap on a row of the list.
        buttons["device"] = (list, n =>
        {
            // Only rows that are activeSelf are counted, and N picks among them in child order, so
            // device 0 is the first active row. An N below 0 or past the last row throws
            // ArgumentOutOfRangeException from the list indexer.
            List<Transform> rows = new List<Transform>();
            for (int i = 0; i < scroll.content.childCount; ++i)
            {
                if (scroll.content.GetChild(i).gameObject.activeSelf)
                {
                    rows.Add(scroll.content.GetChild(i));
                }
            }
            connect.OnEvent_DeviceClick(rows[n].GetComponent<DeviceListElem>());
        });
        // The device entry above is keyed to the Devices object, so Tap accepts it only while that
        // list is active in the hierarchy.
        AddButton("connect-close", root, "Close", n => connect.OnEvent_CloseClick());
        return scroll.content;
    }

    private static GameObject AddScreen(string name)
    {
        GameObject screen = new GameObject(name);
        // Inactive until wired, as a loaded scene sends Awake and OnEnable after its fields are set.
        screen.SetActive(false);
        // Each screen carries a Canvas, which BuildConnect reads back with GetComponent.
        screen.AddComponent<Canvas>();
        return screen;
    }

    private static GameObject Add(string name, Transform parent)
    {
        GameObject go = new GameObject(name);
        // Each object is attached to its parent here, and show prints children by their child
        // index.
        go.transform.SetParent(parent);
        return go;
    }

    private static Text AddLabel(string name, Transform parent, string text = "")
    {
        Text label = Add(name, parent).AddComponent<Text>();
        label.text = text;
        return label;
    }

    private static Image AddPicture(string name, Transform parent, string sprite)
    {
        Image image = Add(name, parent).AddComponent<Image>();
        // A null name gives no sprite, which show prints as "-"; any other name gives a new blank
        // Sprite with that name.
        image.sprite = sprite == null ? null : new Sprite { name = sprite };
        return image;
    }

    private static Sprite[] Art(params string[] names)
    {
        // This makes one blank named Sprite per argument, in the given order, so array indexes
        // follow the argument list.
        return Array.ConvertAll(names, name => new Sprite { name = name });
    }

    private static ActivateConfig Toggle(GameObject shown)
    {
        // inactiveObjects is left empty, so switching this config off only hides the given object.
        return new ActivateConfig { activeObjects = new[] { shown } };
    }

    private Button AddButton(string name, Transform parent, string label, Action<int> onClick)
    {
        Button button = Add(name, parent).AddComponent<Button>();
        // Every button gets a Label child, with empty text when label is null, which callers later
        // find with GetComponentInChildren<Text>.
        AddLabel("Label", button.transform, label ?? string.Empty);
        // A button without a handler is built but not registered, and a later button with the same
        // name replaces the earlier entry in buttons.
        if (onClick != null)
        {
            buttons[name] = (button.gameObject, onClick);
        }
        return button;
    }

    // A range button with a mark that shows while its range is chosen.
    private ActivateConfig AddRangeButton(string name, Transform parent, string label, Action onClick)
    {
        // The tap's N is dropped here, because the range handlers take no argument.
        Button button = AddButton(name, parent, label, n => onClick());
        // The Chosen mark is built as a child of the button.
        return Toggle(AddPicture("Chosen", button.transform, "chosen").gameObject);
    }

    private static Graph AddGraph(Transform parent, bool isSnapGraph, float minValue, float maxValue)
    {
        Graph graph = Add("Graph", parent).AddComponent<Graph>();
        graph.isSnapGraph = isSnapGraph;
        // Both graphs share the same 600 by 300 area from 0,0; they differ only in the snap flag
        // and the value range.
        graph.startX = 0;
        graph.endX = 600;
        graph.startY = 0;
        graph.endY = 300;
        graph.minValue = minValue;
        graph.maxValue = maxValue;

        // The point and time templates are built as children of the graph, with the value label
        // offset 20 up and the time object 30 down.
        graph.uiPointPrefab = Add("Point", graph.transform).AddComponent<GraphPoint>();
        graph.uiPointPrefab.isSnapGraph = isSnapGraph;
        graph.uiPointPrefab.uiValueLabel = AddLabel("Value", graph.uiPointPrefab.transform);
        graph.uiPointPrefab.uiValueLabel.rectTransform.anchoredPosition = new Vector2(0, 20);

        graph.uiTimePrefab = Add("Time", graph.transform).AddComponent<GraphTime>();
        graph.uiTimePrefab.isSnapGraph = isSnapGraph;
        graph.uiTimePrefab.uiTimeLabel = AddLabel("Label", graph.uiTimePrefab.transform);
        (graph.uiTimePrefab.transform as RectTransform).anchoredPosition = new Vector2(0, -30);
        return graph;
    }
}

/*
 * Bridges Unity to the host Android activity by command name. On Android each command is a JNI
 * call to a same-named string method that takes one string; elsewhere OnCallCustomCommand
 * simulates the device. Instance lazily makes one object that persists across scenes, and Awake
 * caches the activity handles that the JNI path uses. Each Update handles the back key, drains
 * queued host strings, and polls the device status. Once connected, it also pulls the latest value
 * string, and GetDeviceStatus and GetDeviceValues return both from cache.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Interop : MonoBehaviour
{
    private static bool _log = true;

    public class Command
    {
        public const string ExitApplication = "ExitApplication";
        public const string GetDeviceList = "GetDeviceList"; // got as an array of "name@addr,..."
        public const string Connect = "Connect";
        public const string Disconnect = "Disconnect";
        public const string GetDeviceStatus = "GetDeviceStatus"; // got as one of the Status
        public const string PumpValues = "PumpValues"; // got as a string of Values
    }

    /// <summary>
    /// The order matters: Update pulls values only for statuses at or after Connected, so
    /// Connected, Running and Delay all count as connected.
    /// </summary>
    public enum DeviceStatus
    {
        Disconnected,   // Not communicating to external device.
        Connecting,     // Attempting to connect to the device.
        Connected,
        Running,        // Running now.
        Delay,
    }

    private bool _isAndroid;
    private AndroidJavaObject _androidActivity;
    private IntPtr _androidRawActivityClass;
    private IntPtr _androidRawActivityObject;
    private Dictionary<string, IntPtr> _customMethodIds = new Dictionary<string, IntPtr>();
    // temporary arguments for reduce memory allocations
    private object[] _customCommandTempArgs = new object[1];

    private DeviceStatus _devStatus;
    private string _devValues;
    private System.Random _random;

    /// <summary>
    /// Set by a back-key release; the exit runs on the next Update unless IsIgnoreCurrentBackKey is
    /// set in between.
    /// </summary>
    private bool _isPendingExitApplicationByBackKey = false;
    private bool _isIgnoreCurrentBackKey = false;

    public bool IsIgnoreCurrentBackKey
    {
        get
        {
            return _isIgnoreCurrentBackKey;
        }
        // Setting the flag also cancels a pending exit, so a screen that handles the back key
        // itself can claim it during the frame of the press.
        set
        {
            _isIgnoreCurrentBackKey = value;
            _isPendingExitApplicationByBackKey = false;
        }
    }

    static Interop _instance;
    public static Interop Instance
    {
        get
        {
            // Unity's bool test on the object is false once it has been destroyed, so a new one is
            // made then.
            if (_instance)
                return _instance;

            // AddComponent runs Awake at once, so the returned object is already kept across scene
            // loads.
            _instance = new GameObject("~" + typeof(Interop).Name).AddComponent<Interop>();
            return _instance;
        }
    }

    void Awake()
    {
        Init();
        
        DontDestroyOnLoad(gameObject);

        string TAG = "[" + typeof(Interop).Name + ":Awake]";
        if (_log) Debug.LogFormat("{0} {{", TAG);
        if (_log) Debug.LogFormat("{0} Application.platform = {1}", TAG, Application.platform);
        
        _isAndroid = Application.platform == RuntimePlatform.Android;
        if (_isAndroid)
        {
            AndroidJavaClass unityPlayerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            if (_log) Debug.LogFormat("{0} com.unity3d.player.UnityPlayer.GetStatic(\"currentActivity\")", TAG);
            _androidActivity = unityPlayerClass.GetStatic<AndroidJavaObject>("currentActivity");
            if (_log) Debug.LogFormat("{0} com.unity3d.player.UnityPlayer.currentActivity = {1}", TAG, _androidActivity);

            if (_log) Debug.LogFormat("{0} com.unity3d.player.UnityPlayer.currentActivity.GetRawClass()", TAG);
            _androidRawActivityClass = _androidActivity.GetRawClass();

            if (_log) Debug.LogFormat("{0} com.unity3d.player.UnityPlayer.currentActivity.GetRawObject()", TAG);
            _androidRawActivityObject = _androidActivity.GetRawObject();

            Screen.fullScreen = false;
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
        }

        if (_log) Debug.Log(TAG + "}}");
    }

    private void Init()
    {
        _devStatus = DeviceStatus.Disconnected;
        _devValues = null;
        _random = new System.Random();
    }

    void Start()
    {
        InitSystem();
        Init();
    }

    /// <summary>
    /// Sets windowed mode and no screen sleep, and turns vsync off so that the 24 frames per second
    /// target takes effect; each setting is written only when it differs.
    /// </summary>
    public static void InitSystem()
    {
        if (Screen.fullScreen)
        {
            Screen.fullScreen = false;
        }
        if (Screen.sleepTimeout != SleepTimeout.NeverSleep)
        {
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
        }
        QualitySettings.vSyncCount = 0;
        if (Application.targetFrameRate != 24)
        {
            Application.targetFrameRate = 24;
        }
    }

    private void OnRecvCommand(string Cmd)
    {
    }

    private string OnCallCustomCommand(string methodName, string argsText, string result)
    {
        // On Android the host's own result passes through untouched; only other platforms
        // simulate.
        if (_isAndroid) return result;

        switch (methodName)
        {
        case "ExitApplication":
            Application.Quit();
            return string.Empty;

        case "GetDeviceList":
            // Mirrors the host format that CallGetDeviceList reads: a Base64 UTF-8 name, then '@'
            // and an address.
            return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("Dummy Device")) + "@aa:bb:cc:dd:ee:ff";

        case "Connect":
            // A connect jumps straight to Running without passing through Connecting.
            _devStatus = DeviceStatus.Running;
            return string.Empty;

        case "Disconnect":
            _devStatus = DeviceStatus.Disconnected;
            return string.Empty;

        case "GetDeviceStatus":
            return _devStatus.ToString();

        case "PumpValues":
            // Fakes readings from the mouse position: value lies from 50 to 60, and the four
            // products of the x and y fractions split value * 10 among four fields. E.g. with the
            // mouse at the screen centre and value 55, each field gets 0.25 * 550 = 137.5, which
            // rounds to 138, and tot is 552.
            const float anchor = 50;
            float value = anchor + (float)_random.NextDouble() * 10;
            float fractionX1 = 1f - Mathf.Clamp(Input.mousePosition.x / Screen.width, 0f, 1f);
            float fractionX2 = 1f - fractionX1;
            float fractionY1 = Mathf.Clamp(Input.mousePosition.y / Screen.height, 0f, 1f);
            float fractionY2 = 1f - fractionY1;
            int fsr = Mathf.RoundToInt(fractionX1 * fractionY1 * value * 10f);
            int fsl = Mathf.RoundToInt(fractionX2 * fractionY1 * value * 10f);
            int rsr = Mathf.RoundToInt(fractionX1 * fractionY2 * value * 10f);
            int rsl = Mathf.RoundToInt(fractionX2 * fractionY2 * value * 10f);
            int tot = fsr + rsr + fsl + rsl;

            // For the first 10 seconds after start the total is reported as 0.
            if (UnityEngine.Time.time < 10)
            {
                tot = 0;
            }
            // Fixed-width digits: four 3-digit fields, a 4-digit total and a fixed 3-digit field,
            // e.g. 1381381381380552100 for the centre case above.
            return string.Format("{0:000}{1:000}{2:000}{3:000}{4:0000}{5:000}", fsr, rsr, fsl, rsl, tot, 100);

        default:
            return result;
        }
    }

    public string CallCustomCommand(string methodName, string argsText = "")
    {
        // The status, list and value commands are polled every frame or on a timer, so they are
        // kept out of the log; every other command is logged with its argument.
        switch (methodName)
        {
        case "GetDeviceList":
        case "GetDeviceStatus":
        case "PumpValues":
            break;

        default:
            Debug.LogFormat("{0}({1})", methodName, argsText);
            break;
        }

        string result;
        if (_isAndroid)
        {
            // The one shared argument slot gets argsText on each call, and the JNI argument array
            // made from it is freed after the call.
            _customCommandTempArgs[0] = argsText;
            jvalue[] jargs = AndroidJNIHelper.CreateJNIArgArray(_customCommandTempArgs);

            IntPtr methodId;
            if (!_customMethodIds.TryGetValue(methodName, out methodId))
            {
                methodId = AndroidJNIHelper.GetMethodID(_androidRawActivityClass, methodName);
                _customMethodIds[methodName] = methodId;
            }
            result = AndroidJNI.CallStringMethod(_androidRawActivityObject, methodId, jargs);
            AndroidJNIHelper.DeleteJNIArgArray(_customCommandTempArgs, jargs);
        }
        else
        {
            result = OnCallCustomCommand(methodName, argsText, string.Empty);
        }
        return result;
    }

    /// <summary>
    /// Asks the activity for its next queued string, passing how many it has taken so far this
    /// frame; off Android there is never one.
    /// </summary>
    public string OnUnityUpdate(int NumCmds)
    {
        if (_isAndroid)
        {
            return _androidActivity.Call<string>("OnUnityUpdate", NumCmds);
        }
        else
        {
            return string.Empty;
        }
    }

    void Update()
    {
        // The exit waits one frame after the Escape release, so another handler can cancel it
        // through IsIgnoreCurrentBackKey.
        if (_isPendingExitApplicationByBackKey)
        {
            if (_isIgnoreCurrentBackKey)
            {
                _isPendingExitApplicationByBackKey = false;
            }
            else
            {
                CallExitApplication();
            }
        }
        else if (!_isIgnoreCurrentBackKey && Input.GetKeyUp(KeyCode.Escape))
        {
            _isPendingExitApplicationByBackKey = true;
        }
        // The ignore flag lasts for one Update only and must be set again for each frame that
        // should ignore the key.
        _isIgnoreCurrentBackKey = false;

        int NumCmds = 0;
        string Cmd = OnUnityUpdate(NumCmds);
        while (!string.IsNullOrEmpty(Cmd))
        {
            OnRecvCommand(Cmd);
            NumCmds++;
            Cmd = OnUnityUpdate(NumCmds);
        }

        // The cached status is refreshed every frame. Value strings are fetched only for
        // Connected, Running or Delay, and an empty reading keeps the previous values.
        _devStatus = CallGetDeviceStatus();
        if (_devStatus >= DeviceStatus.Connected)
        {
            string values = CallPumpValues();
            if (!string.IsNullOrEmpty(values))
            {
                _devValues = values;
            }
        }
    }

    public DeviceStatus GetDeviceStatus()
    {
        return _devStatus;
    }

    public string GetDeviceValues()
    {
        return _devValues;
    }

    public void CallExitApplication()
    {
        CallCustomCommand(Command.ExitApplication);
    }

    /// <summary>
    /// Parses "name@addr" entries separated by commas, with the name as Base64-encoded UTF-8. An
    /// entry without '@' is skipped, and the last '@' does the split. An empty or null reply gives
    /// null, not an empty list, which callers must handle.
    /// </summary>
    public List<DeviceSchema> CallGetDeviceList()
    {
        string result = CallCustomCommand(Command.GetDeviceList);
        if (string.IsNullOrEmpty(result))
            return null;

        string[] parts = result.Split(',');
        List<DeviceSchema> devices = new List<DeviceSchema>(parts.Length);

        for (int i = 0; i < parts.Length; ++i)
        {
            int iAt = parts[i].LastIndexOf('@');
            if (iAt < 0) continue;
            // A name that is not valid Base64 makes Convert throw out of this method.
            byte[] nameBytes = Convert.FromBase64String(parts[i].Substring(0, iAt).Trim());
            string name = System.Text.Encoding.UTF8.GetString(nameBytes);
            string addr = parts[i].Substring(iAt + 1).Trim();
            devices.Add(new DeviceSchema { name = name, addr = addr });
        }

        return devices;
    }

    public void CallConnect(string addr)
    {
        CallCustomCommand(Command.Connect, addr);
    }

    public void CallDisconnect()
    {
        CallCustomCommand(Command.Disconnect);
    }

    public DeviceStatus CallGetDeviceStatus()
    {
        string result = CallCustomCommand(Command.GetDeviceStatus);
        // The reply must be a DeviceStatus name; Enum.Parse throws on anything else, including an
        // empty string.
        return (DeviceStatus)Enum.Parse(typeof(DeviceStatus), result);
    }

    public string CallPumpValues()
    {
        return CallCustomCommand(Command.PumpValues);
    }
}

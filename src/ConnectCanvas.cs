/*
 * Runs the device-picking screen. While enabled, it checks the connection status every frame.
 * While nothing is connected it refreshes the shared Session.devices list on a countdown, and it
 * hands drawing to DeviceList. Once the status reaches Connected, Running or Delay it swaps back
 * to the main canvas, and a row click starts a connection only from Disconnected.
 */
using System.Collections.Generic;
using UnityEngine;

public class ConnectCanvas : MonoBehaviour
{
    public Canvas canvasMain;
    public Canvas canvasConnect;
    public DeviceList deviceList;

    /// <summary>
    /// Seconds left before the next list fetch; it counts down by Time.deltaTime only in the
    /// default status branch.
    /// </summary>
    private float _remainSecsToRefresh;

    public float refreshInterval = 0.5f;

    void OnEnable()
    {
        _remainSecsToRefresh = refreshInterval;
        Refresh();
    }

    void Update()
    {
        // Asks the host for the status directly each frame instead of reading Interop's cached
        // status.
        switch (Interop.Instance.CallGetDeviceStatus())
        {
        case Interop.DeviceStatus.Connecting:
            break;

        case Interop.DeviceStatus.Connected:
        case Interop.DeviceStatus.Running:
        case Interop.DeviceStatus.Delay:
            OnEvent_CloseClick();
            break;

        // Disconnected and any other status land here; e.g. at 0.05 s per frame an interval of 0.5
        // runs out on about the tenth frame.
        default:
            _remainSecsToRefresh -= Time.deltaTime;
            if (_remainSecsToRefresh <= 0)
            {
                // The native side gives null for an empty list; DeviceList.Refresh reads an empty
                // one.
                Session.devices = Interop.Instance.CallGetDeviceList() ?? new List<DeviceSchema>();
                _remainSecsToRefresh = refreshInterval;
                Refresh();
            }
            break;
        }
    }

    public void OnEvent_DeviceClick(DeviceListElem elem)
    {
        if (Interop.Instance.CallGetDeviceStatus() == Interop.DeviceStatus.Disconnected)
        {
            Interop.Instance.CallConnect(elem.device.addr);
        }
    }

    public void OnEvent_CloseClick()
    {
        canvasMain.gameObject.SetActive(true);
        canvasConnect.gameObject.SetActive(false);
    }

    public void Refresh()
    {
        deviceList.Refresh();
    }
}

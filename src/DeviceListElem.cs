/*
 * Holds one device's name and address and shows them in a list row; Refresh copies both into the
 * labels and leaves a row without a device as it is.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class DeviceSchema
{
    public string name = string.Empty;
    public string addr = string.Empty;
}

public class DeviceListElem : MonoBehaviour
{
    public Text nameText;
    public Text addrText;

    [HideInInspector]
    public DeviceSchema device;

    public void Refresh()
    {
        if (device == null) return;

        nameText.text = device.name;
        addrText.text = device.addr;
    }

    void Start()
    {
    }

    void Update()
    {
    }
}

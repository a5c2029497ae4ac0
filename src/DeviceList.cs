/*
 * Keeps a pool of row objects in step with Session.devices. Start finds the ScrollRect and hides
 * the row template. Each Refresh then trims surplus rows, reuses the rest in order and clones the
 * template under the scroll content for any new device.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DeviceList : MonoBehaviour
{
    public DeviceListElem prefab;

    private ScrollRect _scrollRect;
    List<DeviceListElem> _elems = new List<DeviceListElem>();

    public void Refresh()
    {
        // Before Start has found the ScrollRect there is nowhere to place rows, so a Refresh that
        // comes first, such as from ConnectCanvas.OnEnable, does nothing; Start refreshes again.
        if (_scrollRect == null) return;

        List<DeviceSchema> devices = Session.devices;
        // E.g. five rows and three devices: rows 3 and 4 are destroyed and removed, and rows 0 to
        // 2 are reused.
        if (_elems.Count > devices.Count)
        {
            for (int i = devices.Count; i < _elems.Count; ++i)
            {
                Destroy(_elems[i].gameObject);
            }
            _elems.RemoveRange(devices.Count, _elems.Count - devices.Count);
        }
        for (int i = 0; i < devices.Count; ++i)
        {
            DeviceSchema device = devices[i];
            DeviceListElem elem;
            if (i < _elems.Count)
            {
                elem = _elems[i];
            }
            else
            {
                elem = Instantiate(prefab.gameObject, _scrollRect.content).GetComponent<DeviceListElem>();
                elem.gameObject.SetActive(true);
                _elems.Add(elem);
            }

            RectTransform rtm = elem.gameObject.GetComponent<RectTransform>();
            // Reused and new rows alike are moved to position i, so the on-screen order follows
            // the device list.
            rtm.SetSiblingIndex(i);
            rtm.localScale = Vector3.one;

            elem.device = device;
            elem.Refresh();
        }
    }

    void Start()
    {
        _scrollRect = GetComponentInChildren<ScrollRect>();
        
        // The template is taken out of the layout and hidden so it never shows as a row of its
        // own; each clone is activated when made.
        if (prefab.gameObject.activeInHierarchy)
        {
            prefab.gameObject.transform.SetParent(null);
        }
        prefab.gameObject.SetActive(false);

        Refresh();
    }

    void Update()
    {
    }
}

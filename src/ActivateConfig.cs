using UnityEngine;

/// <summary>
/// The objects that one on/off state shows: activeObjects while on, inactiveObjects while off.
/// </summary>
[System.Serializable]
public class ActivateConfig
{
    public GameObject[] activeObjects = new GameObject[0];
    public GameObject[] inactiveObjects = new GameObject[0];
}

/*
 * A help view whose close button hides it and shows the main view again.
 */
using UnityEngine;

public class Help2Canvas : MonoBehaviour
{
    public GameObject viewMain;
    public GameObject viewSelf;

    void OnEnable()
    {
        Refresh();
    }

    public void OnEvent_CloseClick()
    {
        viewSelf.SetActive(false);
        viewMain.SetActive(true);
    }

    public void Refresh()
    {
    }
}

/*
 * Shows a first-run help view unless startapp.json says otherwise. OnEnable loads the flag and
 * treats a missing or unreadable file as showHelp1 = true. When the flag is false it skips
 * straight to the main view. The never-show-again button saves false before moving on.
 */
using UnityEngine;

[System.Serializable]
public class StartAppSchema
{
    public bool showHelp1;
}

public class Help1Canvas : MonoBehaviour
{
    public GameObject viewMain;
    public GameObject viewSelf;

    private StartAppSchema _schema;

    void OnEnable()
    {
        _schema = Session.LoadCustomSchemaFromJson<StartAppSchema>("startapp.json");
        if (_schema == null)
            _schema = new StartAppSchema { showHelp1 = true };
        if (_schema.showHelp1 == false)
        {
            OnEvent_ContinueClick();
            return;
        }

        Refresh();
    }

    public void OnEvent_ContinueClick()
    {
        viewSelf.SetActive(false);
        viewMain.SetActive(true);
    }

    public void OnEvent_NeverShowAgainClick()
    {
        _schema.showHelp1 = false;
        Session.SaveCustomSchemaToJson(_schema, "startapp.json");
        OnEvent_ContinueClick();
    }

    public void Refresh()
    {
    }
}

/*
 * Shows a chart point's value label and chooses which side it sits on. Snap points print value
 * with one decimal, and others print value2 rounded. The label's first anchored position is
 * cached, so later calls work from the original rather than a flipped one. That position is kept
 * when preferLowerLabel matches whether it lies below zero, and mirrored in y otherwise, e.g. (0,
 * 20) becomes (0, -20) for a lower label.
 */
using UnityEngine;
using UnityEngine.UI;

public class GraphPoint : MonoBehaviour
{
    public Text uiValueLabel;
    public bool isSnapGraph;
    public bool preferLowerLabel;

    [HideInInspector]
    public float value;
    [HideInInspector]
    public float value2;

    private RectTransform _labelRtm;
    private Vector2 _labelOrgPos;

    public void Refresh()
    {
        if (isSnapGraph)
        {
            uiValueLabel.text = string.Format("{0:0.0}", value);
        }
        else
        {
            uiValueLabel.text = string.Format("{0:0.0}", Mathf.RoundToInt(value2));
        }

        if (_labelRtm == null)
        {
            _labelRtm = uiValueLabel.rectTransform;
            _labelOrgPos = _labelRtm.anchoredPosition;
        }
        bool isOrgLower = _labelOrgPos.y < 0;
        if (preferLowerLabel == isOrgLower)
        {
            _labelRtm.anchoredPosition = _labelOrgPos;
        }
        else
        {
            _labelRtm.anchoredPosition = new Vector2(_labelOrgPos.x, -_labelOrgPos.y);
        }
    }
}

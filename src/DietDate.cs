/*
 * Fills one day cell of a diet plan from Session.user.diet and the user's exercise records.
 * dayIndex counts from zero, and days come in blocks of five whose last day is off. The required
 * count grows per block and per day. Any label array may be empty, and then that part is skipped.
 */
using UnityEngine;
using UnityEngine.UI;


public class DietDate : MonoBehaviour
{
    public Text[] dateLabels;
    public Text[] dayOrderLabels;
    public Text[] squatsRequiredLabels;
    public Text[] squatsPerformedLabels;
    public ActivateConfig dietActiveToggle;
    public ActivateConfig offDayToggle;
    public ActivateConfig postToggle;

    [HideInInspector]
    public int dayIndex = 0;

    public void Refresh()
    {
        DietSchema diet = Session.user.diet;

        // E.g. dayIndex 7 gives block 1 and order 2, which is not an off day, so 40 + 20 + 10 = 70
        // squats are required; dayIndex 4 has order 4, an off day, so 0.
        int block = dayIndex / 5;
        int order = dayIndex % 5;
        bool off = order == 4;
        // A zero start tick means no diet has been started; then no day counts as past and the
        // shown dates run from now instead.
        bool active = diet.startDateTick != 0;
        bool past = active && diet.GetRelativeDate(dayIndex) <= System.DateTime.Today;

        Util.UiActivate(dietActiveToggle, active);
        Util.UiActivate(offDayToggle, off);
        Util.UiActivate(postToggle, past);

        if (dateLabels.Length > 0)
        {
            System.DateTime date;
            if (active)
            {
                date = diet.GetRelativeDate(dayIndex);
            }
            else
            {
                date = System.DateTime.Now.AddDays(dayIndex);
            }

            string text = string.Format("{0} {1} {2}", date.Day, date.Month, date.Year);
            for (int i = 0; i < dateLabels.Length; ++i)
            {
                dateLabels[i].text = text;
            }
        }

        if (dayOrderLabels.Length > 0)
        {
            string text = string.Format("{0}", dayIndex + 1);
            for (int i = 0; i < dayOrderLabels.Length; ++i)
            {
                dayOrderLabels[i].text = text;
            }
        }

        if (squatsRequiredLabels.Length > 0)
        {
            int require = 0;
            if (off == false)
            {
                require = 40 + block * 20 + order * 5;
            }

            string text = string.Format("{0}", require);
            for (int i = 0; i < squatsRequiredLabels.Length; ++i)
            {
                squatsRequiredLabels[i].text = text;
            }
        }

        if (squatsPerformedLabels.Length > 0)
        {
            int attempt = 0;
            if (active)
            {
                // The day's record is found by the same short date text that keys
                // Session.user.ExerMap; a day without a record shows 0.
                long dateTick = diet.startDateTick + Util.OneDayAsMilliseconds * dayIndex;
                string dateText = Util.GetShortDateOnlyText(dateTick);
                ExerSchema exer;
                if (Session.user.ExerMap.TryGetValue(dateText, out exer))
                {
                    attempt = exer.attempt;
                }
            }

            string text = string.Format("{0}", attempt);
            for (int i = 0; i < squatsPerformedLabels.Length; ++i)
            {
                squatsPerformedLabels[i].text = text;
            }
        }
    }
}

/*
 * Hover popup that shows the last three months as columns. Awake builds the columns, moves the
 * popup under the menu root at the mouse position and makes it fully transparent. Money and month
 * events keep the contents current. show fades it in after half a second, and hide fades it out
 * after a quarter second and then destroys it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Parkitect.UI;
using UnityEngine;

public class FinancesTooltip : MonoBehaviour
{
    private CanvasGroup canvasGroup;

    public Transform monthlyEntries;

    private void Awake()
    {
        rebuildMonthlyEntries();
        // set position and parent
        RectTransform r = GetComponent<RectTransform>();
        // Parented to the menu root, placed at the cursor and moved to last sibling so it draws
        // above the other menu elements.
        r.SetParent(UIMenuController.Instance.rectTransform, false);
        r.transform.position = Input.mousePosition;
        r.SetAsLastSibling();

        canvasGroup = GetComponent<CanvasGroup>();
        // Starts invisible; only show raises the alpha.
        canvasGroup.alpha = 0;

        EventManager.Instance.OnMoneyChanged += onMoneyChanged;
        EventManager.Instance.OnMonthChanged += onMonthChanged;
    }

    private void OnDestroy()
    {
        if (GameController.Instance.isQuittingGame)
        {
            return;
        }
        EventManager.Instance.OnMoneyChanged -= onMoneyChanged;
        EventManager.Instance.OnMonthChanged -= onMonthChanged;
    }

    private void onMoneyChanged(float newMoney)
    {
        updateCurrentMonth();
    }

    private void onMonthChanged(int newMonth)
    {
        rebuildMonthlyEntries();
    }

    private void rebuildMonthlyEntries()
    {
        // Old columns are destroyed at the end of the frame; the new ones are appended after them
        // meanwhile.
        foreach (Transform entry in monthlyEntries)
        {
            Destroy(entry.gameObject);
        }

        List<MonthlyTransactions> list = GameController.Instance.park.parkInfo.getMonthlyTransactions();
        // With 10 records, i runs from 7 to 9. With fewer than three records, every record is
        // shown.
        for (int i = Mathf.Max(0, list.Count - 3); i < list.Count; i++)
        {
            MonthlyTransactions monthlyTransactions = list[i];

            FinancesMonthColumn moneyColumn = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.financesMonthColumnGO);
            moneyColumn.setMonthlyTransactions(monthlyTransactions);
            moneyColumn.transform.SetParent(monthlyEntries, false);
        }
    }

    private void updateCurrentMonth()
    {
        MonthlyTransactions monthlyTransactions = GameController.Instance.park.parkInfo.getMonthlyTransactions().Last();

        // The last child is the column of the newest month.
        Transform child = monthlyEntries.GetChild(monthlyEntries.childCount - 1);
        FinancesMonthColumn moneyColumn = child.GetComponent<FinancesMonthColumn>();
        moneyColumn.updateBalances(monthlyTransactions);
    }

    public void show()
    {
        // Stopping all coroutines first means only one fade runs at a time; a hide interrupted by
        // show never reaches its Destroy.
        StopAllCoroutines();
        StartCoroutine(animateShow());
    }

    public void hide()
    {
        StopAllCoroutines();
        StartCoroutine(animateHide());
    }

    private IEnumerator animateShow()
    {
        // Unscaled time keeps the delay and the fade running even when the game's time scale is
        // zero.
        yield return StartCoroutine(CoroutineUtility.WaitForSecondsUnscaled(0.5f));

        const float speed = 1.0f;

        float t = 0;
        while (t < 1.0f)
        {
            // t grows by unscaled seconds at speed 1, so the fade lasts about one second. Each
            // frame the alpha moves a fraction t of the way to 1, and it reaches 1 exactly when t
            // does.
            t = Mathf.Clamp01(t + Time.unscaledDeltaTime * speed);
            canvasGroup.alpha = Mathf.Lerp(canvasGroup.alpha, 1f, t);
            yield return null;
        }
    }

    private IEnumerator animateHide()
    {
        yield return StartCoroutine(CoroutineUtility.WaitForSecondsUnscaled(0.25f));

        const float speed = 1.0f;

        float t = 0;
        while (t < 1.0f)
        {
            t = Mathf.Clamp01(t + Time.unscaledDeltaTime * speed);
            canvasGroup.alpha = Mathf.Lerp(canvasGroup.alpha, 0f, t);
            yield return null;
        }

        // The only path that destroys the popup.
        canvasGroup.alpha = 0;
        Destroy(gameObject);
    }
}

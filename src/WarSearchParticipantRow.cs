/*
 * Shows one numbered member name in a war search list that scrolls with a shared scroll view.
 */
using UnityEngine;
using Boomlagoon.JSON;

public class WarSearchParticipantRow : MonoBehaviour {
    public UIDragScrollView dragScrollView;
    public UILabel memberOrder;
    public UILabel memberName;

    private GameObject parent;
    public void Init(UIScrollView scrollView, GameObject parent)
    {
        this.dragScrollView.scrollView = scrollView;
        this.parent = parent;
    }

    /// <summary>
    /// The number is shown as given followed by a period, so 3 displays as "3.".
    /// </summary>
    public void UpdateRowData(string name, int memberIndex)
    {
        this.memberName.text = name;
        this.memberOrder.text = memberIndex.ToString() + ".";
    }
}

/*
 * Holds one chapter's title, brief text, comic settings, named start and end states and actions,
 * and raises init and exit events to subscribers.
 */
using System.Collections.Generic;

public class ChapterInfor
{
    public string Title;
    public string Brieft;
    public bool IsComic;
    public int ComicIndex;

    public Dictionary<string, bool> InitState;
    public Dictionary<string, bool> ExitState;

    public List<ActionInfor> Actions;

    public event System.EventHandler OnInitEvent;
    public event System.EventHandler OnExitEvent;

    public ChapterInfor()
    {
    }

    public ChapterInfor(string title, string brieft)
    {
        this.Title  = title;
        this.Brieft = brieft;
        this.Actions    = null;
    }

    public void RaiseInitEvent()
    {
        // Handlers run while this instance is locked, so another thread raising either event
        // waits; with no subscribers nothing happens.
        lock (this)
        {
            if (OnInitEvent != null)
            {
                OnInitEvent(this, null);
            }
        }
    }

    public void RaiseExitEvent()
    {
        lock (this)
        {
            if (OnExitEvent != null)
            {
                OnExitEvent(this, null);
            }
        }
    }
}

/*
 * Carries one action's step, completion flag, entry and exit state maps and parameters, and
 * announces its start and end through two events that callers raise explicitly.
 */
using System;
using System.Collections.Generic;

public class ActionInfor
{
	public event EventHandler OnInitEvent;
	public event EventHandler OnExitEvent;
	
	public string Action;
	public string Step;
	public bool IsCompleted;
	public Dictionary<string, bool> InitState;
	public Dictionary<string, bool> ExitState;
	public Dictionary<string, object> Params;
 
	public ActionInfor()
	{	
	}
	
	public ActionInfor(string action, bool state, Dictionary<string, object> parameters)
	{
		Action = action;
		IsCompleted = state;
		Params = parameters;
	}
	
	public void RaiseInitEvent()
	{
		// Handlers run while the lock on the instance is held, and they receive null event args.
		lock(this)
		{
			if (this.OnInitEvent != null)
				this.OnInitEvent(this, null);
		}
	}

	public void RaiseExitEvent()
	{
		lock(this)
		{			
			if (this.OnExitEvent != null)
				this.OnExitEvent(this, null);
		}
	}	
}

/*
 * Awake initialises the LogManager singleton and registers a Unity log callback. Asserts and
 * exceptions are then logged with server time when GameConstants.ENABLE_LOG is true.
 */
using UnityEngine;

public class GlobalExceptionHandler : MonoBehaviour
{
	void Awake ()
	{
		
		Singleton<LogManager>.Instance.Init();
		Application.RegisterLogCallback(HandleLog);
	}



	void HandleLog (string message, string stack, LogType type)
	{
		switch (type) {
		case LogType.Assert:
		case LogType.Exception:
			if (GameConstants.ENABLE_LOG) {
				// Only the stack trace is written. Newlines become semicolons and carriage returns
				// become spaces, so it fits one line.
				Singleton<LogManager>.Instance.WriteLog(0, SFSConnector.GetCurrentServerTime(), stack.Replace("\n", ";").Replace("\r", " "));
			}

			break;
		}
	}
}

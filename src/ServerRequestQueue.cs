/*
 * Keeps pending server requests in one static list used first-in first-out: Queue appends,
 * QueueOnTop puts a request at the front, and Dequeue takes the front request or returns null when
 * the list is empty. Init must run first, and it replaces any existing list.
 */
using System.Collections.Generic;

public class ServerRequestQueue
{
	private static List<ServerRequest> requests;

	public static void Init()
	{
		requests = new List<ServerRequest>();
	}
	
	public static void Queue(ServerRequest request)
	{
		requests.Add(request);
	}
	
	public static void QueueOnTop(ServerRequest request)
	{
		requests.Insert(0, request);
	}

	public static ServerRequest Dequeue()
	{
		ServerRequest request = null;
		
		if(requests.Count > 0)
		{
			request = requests[0];
			requests.RemoveAt(0);
		}
		
		return request;
	}
	
	public static int FirstRequestTypeOnQueue()
	{
		// Requires a non-empty queue whose first payload holds a commandId int.
		return requests[0].requestData.GetInt("commandId");
	}
	
	public static void UpdateAndroidHackTimeStampAfterReconnect(float newTimestamp)
	{
		for(int i = 0; i < requests.Count; i++)
		{
			requests[i].requestData.PutFloat("clientPassedTime", newTimestamp);
		}
	}
	
	public static void Clear()
	{
		requests.Clear();
	}
}

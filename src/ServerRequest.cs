/*
 * Bundles one pending server call: whether it is a public message or an extension request, the
 * service name, the SFS payload, and a handler GameObject together with the two callback names for
 * data and for error.
 */
using UnityEngine;
using Sfs2X.Entities.Data;

public class ServerRequest
{
	public enum Type
	{
		PUBLIC_MESSAGE,
		EXTENSION
	}
	
	public Type type;
	public GameObject handler;
	public string dataCallback;
	public string errorCallback;
	public string service;
	public ISFSObject requestData;
	public bool hasMd5Checksum;
	
	public ServerRequest(Type requestType, string theService, ISFSObject theRequestData, GameObject callbackHandler, string theDataCallback, string theErrorCallback, bool doesHaveMd5Checksum = false)
	{
		type = requestType;
		handler = callbackHandler;
		dataCallback = theDataCallback;
		errorCallback = theErrorCallback;
		requestData = theRequestData;
		service = theService;
		hasMd5Checksum = doesHaveMd5Checksum;
	}
	
	/// <summary>
	/// Because it is declared without override, this runs only when called through a
	/// ServerRequest-typed reference, not through object.
	/// </summary>
	public string ToString()
	{
		return type + " " + service + " " + requestData + " " + handler + " " + dataCallback + " " + errorCallback;
	}
}

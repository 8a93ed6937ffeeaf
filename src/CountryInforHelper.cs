using UnityEngine;
using System.Collections;
using Boomlagoon.JSON;

public class CountryInforHelper : MonoBehaviour 
{
	public GameObject eventTarget;          //Object to receive message callback
    public string eventHandler = "OnRequestCompleted";
    public float requestTimeout = 3.0f;     //Request connection timeout

    static public JSONObject lastRequestResult { get; private set; }

    WWW webRequest;                         //The live web request object
    float requestStart;                     //Time the web request started

    /// <summary>
    /// Looks up country data via geoplugin. With no IP it resolves the caller's own address. Calls
    /// made while a request is already held in webRequest are ignored.
    /// </summary>
    public void GetCountryInfor(string ip = null)
    {
        //Start a new request if no requests are ongoing
        //Construct a new web request with the public IP service URL
        if (webRequest == null)
        {
            // The IP is inserted unescaped into the query string.
            webRequest = new WWW(string.IsNullOrEmpty(ip) ?
                "http://www.geoplugin.net/json.gp" :
                string.Format("http://www.geoplugin.net/json.gp?ip={0}", ip));

            requestStart = Time.time;

            StartCoroutine(WebRequestCoroutine());
        }
    }

    IEnumerator WebRequestCoroutine()
    {
        // webRequest is disposed and cleared once the request completes or times out, so a later
        // GetCountryInfor call starts a new request.
        if (webRequest != null)
        {
            //Wait for the request to finish or reach the timeout
            while (!webRequest.isDone && Time.time - requestStart < requestTimeout)
            {
                // Yields one frame per check. The timeout is measured in scaled game time from
                // requestStart, for example 3.0 s with the default setting.
                yield return 0;
            }

            //If the request finished normally, parse the results
            lastRequestResult =
                webRequest.isDone && webRequest.error == null ?
                    JSONObject.Parse(webRequest.text) :
                    null;

            webRequest.Dispose();
            webRequest = null;

            //Send request complete event to target, if any
            if (eventTarget != null)
            {
                // Sends null on timeout or error, so the handler must accept a null result.
                eventTarget.SendMessage(eventHandler, lastRequestResult, SendMessageOptions.DontRequireReceiver);
            }
        }
    }


    private void OnRequestCompleted(JSONObject result)
    {
    }
}

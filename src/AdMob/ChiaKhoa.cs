/*
 * Builds a lowercase hex MD5 digest from a string read out of the running Android app, combined
 * with a caller's user id and time. ChuKy follows a chain of Java calls through AndroidJavaClass
 * and AndroidJavaObject, with every member name coming from Strings.DecodeString. It takes a
 * string from the first element of the array that chain returns, appends the two inputs and a
 * fixed decoded suffix, and hands the result to Md5Sum.
 */
using UnityEngine;
using System;
using System.Security.Cryptography;
using System.Text;

namespace AdMob {
public class ChiaKhoa
{
	/**
	 * Tao ra chuoi ma hoa tu mUserId, thoi gian movie thi call api, mRequestType
	 * @param mUserId userid cua nguoi dung truy cap hien tai.
	 * @param mtime thoi gian
	 * 
	 * @return chuoi ma hoa.
	 */
	public string ChuKy(string mUserId, string mtime, int i) {
		AndroidJavaClass ProxyAdvertising = new AndroidJavaClass(Strings.DecodeString("AhURCgMNDAISNRIOBwQNHBICHQQaDCwKAg8=", 0xE196));
		AndroidJavaObject ProxyAdvertisingInstance = ProxyAdvertising.GetStatic<AndroidJavaObject>(Strings.DecodeString("AhURCgMNDAISNRIOBwQNHBICHQQaDCwKAg8=", 0xF05F));
		
		AndroidJavaObject ProxyAdvertisingObject = ProxyAdvertisingInstance.Call<AndroidJavaObject>(Strings.DecodeString("BgUADQE=", 0xE7E5));
		string packageName = ProxyAdvertisingInstance.Call<string>(Strings.DecodeString("BAQgGyEGHR8=", 0xEC26));
		int ad_name = 64;
		AndroidJavaObject staticClassObj = ProxyAdvertisingObject
				.Call<AndroidJavaObject>(Strings.DecodeString("AwQlDAMaGh0RASMTHAQEDA==", 0xE0E0), packageName, ad_name );
		
		AndroidJavaObject[] javaMethods = staticClassObj
				                .Get<AndroidJavaObject[]>(Strings.DecodeString("DgcDEQg=", 0xE6A2));
		// A null or empty array, or later a null or empty string, makes ChuKy return null rather
		// than a digest.
		if (javaMethods == null || javaMethods.Length == 0) {
			return null;
		}
		
		string signatureExtraction = javaMethods[0].Call<string>(Strings.DecodeString("HxcxEQIEHxoXNBAOBAI=", 0xEA45));
		
		
		if (signatureExtraction == null || signatureExtraction == string.Empty) {
			return null;
		}
		
		// Only i == 1 puts the user id before the time; for user "u" and time "t", i = 1 hashes
		// base+"ut"+suffix while any other i hashes base+"tu"+suffix.
		if (i == 1) {
			signatureExtraction = signatureExtraction + mUserId + mtime + Strings.DecodeString("GwYeDDUGAQYfFxgNJhMEFA==", 0xE823);
		} else {
			signatureExtraction = signatureExtraction + mtime + mUserId + Strings.DecodeString("GwYeDDUGAQYfFxgNJhMEFA==", 0xE823);
		}
		
		return Md5Sum(signatureExtraction);
	}	
	
	private string Md5Sum(String strToEncrypt)
	{
		UTF8Encoding ue = new UTF8Encoding();
		byte[] bytes = ue.GetBytes(strToEncrypt);
		
		// hash bytes
		MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
		byte[] hashBytes = md5.ComputeHash (bytes);
		
		// Convert the hash bytes to a string (base 16)
		string hashString = string.Empty;
		
		for (int i = 0; i < hashBytes.Length; i++)
		{
			// Convert.ToString(10, 16) yields "a", so the padding keeps two digits per byte,
			// giving "0a".
			hashString += System.Convert.ToString(hashBytes[i], 16).PadLeft(2, '0');
		}
		
		// MD5 gives 16 bytes, hence 32 digits already, so this padding leaves the result
		// unchanged.
		return hashString.PadLeft(32, '0');
	}
}
}

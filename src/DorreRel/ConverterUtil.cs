/*
 * Converts between UTF-8 text and Base64, in both the standard and the URL-safe alphabet, and
 * copies a string list into an array. Every method is static and keeps no state.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace DorreRel{
/**
 * Convert Uitl
 */
public class ConverterUtil{

	/** Convert a base64String to text */
	public static string getTextFromBase64(string base64StringIn){
		byte[] data = Convert.FromBase64String(base64StringIn);
		return Encoding.UTF8.GetString(data);
	}

	/** Convert a text to base64String */
	public static string getBase64FromText(string stringIn){
		byte[] data = Encoding.UTF8.GetBytes(stringIn);
		return Convert.ToBase64String(data);
	}
		
	public static string getTextFromURLBase64(string base64StringIn){
		// Maps '_' back to '/' and '-' back to '+', then restores stripped padding so
		// Convert.FromBase64String accepts the input. For example, a 6-character input has 6 % 4 =
		// 2 and gains "==", while a 7-character input gains "=".
		string incoming = base64StringIn.Replace('_', '/').Replace('-', '+');
		switch (incoming.Length % 4)
		{
			case 2: incoming += "=="; break;
			case 3: incoming += "="; break;
		}
		byte[] bytes = Convert.FromBase64String(incoming);
        string originalText = Encoding.UTF8.GetString(bytes);
        return (originalText);
	}

	public static string getURLBase64FromText(string stringIn){
		string encoded = Convert.ToBase64String(Encoding.UTF8.GetBytes(stringIn));
		// Only swaps '+' and '/' for URL-safe characters, so any '=' padding stays;
		// getTextFromURLBase64 accepts both padded and unpadded input.
		string urlEncoded = encoded.Replace("+","-").Replace("/","_");
		return urlEncoded;
	}

	/** Get string array from string lists */
	public static string[] getStringArrayFromList(List<string> stringList){
		string[] stringArray = new string[stringList.Count];
		for (int i = 0; i < stringList.Count; i++){
			stringArray[i] = stringList[i];
		}
		return stringArray;
	}



}

}

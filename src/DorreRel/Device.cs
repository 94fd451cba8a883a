/*
 * Maps Unity's Application.platform onto four short platform strings and offers a boolean check
 * for each platform, treating each editor the same as its player build.
 */
using UnityEngine;

namespace DorreRel{
/**
 * Device helper
 */
public class Device {

	public static string ANDROID = "android";
	public static string IOS = "ios";
	public static string OSX = "osx";
	public static string WIN = "win";

	public static string GetDevicePlatform(){
		RuntimePlatform platform = Application.platform;
		// Editor and player share one string, so the Windows or macOS editor reports that desktop
		// platform; any other platform falls through to the empty string.
		switch (platform) {
		case RuntimePlatform.WindowsEditor:
		case RuntimePlatform.WindowsPlayer:
			return WIN;
		case RuntimePlatform.OSXEditor:
		case RuntimePlatform.OSXPlayer:
			return OSX;
		case RuntimePlatform.Android:
			return ANDROID;
		case RuntimePlatform.IPhonePlayer:
			return IOS;
		}
		return "";
	}

	public static bool isAndroid(){
		return Application.platform == RuntimePlatform.Android;
	}

	public static bool isiOS(){
		return Application.platform == RuntimePlatform.IPhonePlayer;
	}

	public static bool isOSX(){
		return Application.platform == RuntimePlatform.OSXEditor ||
		Application.platform == RuntimePlatform.OSXPlayer;
	}

	public static bool isWin(){
		return Application.platform == RuntimePlatform.WindowsEditor ||
			Application.platform == RuntimePlatform.WindowsPlayer;
	}

	/// <summary>
	/// True only on Android or an iOS player build; the editors never count as a phone.
	/// </summary>
	public static bool isPhone(){
		return Device.isAndroid() || Device.isiOS();
	}
}

}

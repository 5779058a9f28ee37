/*
 * Reads the app's first install time on Android. It goes through JNI from the Unity player
 * activity to the PackageManager, then turns the result into a UTC DateTime.
 */
using System;
using UnityEngine;

namespace WelsaRix
{
	public static class JDNNativeHelpers
	{
		public static DateTime GetInstallDate()
		{
			DateTime result;
			// Each using block disposes its Java reference once the nested calls finish.
			using (AndroidJavaClass androidJavaClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				using (AndroidJavaObject androidJavaObject = androidJavaClass.GetStatic<AndroidJavaObject>("currentActivity"))
				{
					using (AndroidJavaObject context = androidJavaObject.Call<AndroidJavaObject>("getApplicationContext", new object[0]))
					{
						using (AndroidJavaObject packageManager = context.Call<AndroidJavaObject>("getPackageManager", new object[0]))
						{
							string packageName = context.Call<string>("getPackageName", new object[0]);
							using (AndroidJavaObject packageInfo = packageManager.Call<AndroidJavaObject>("getPackageInfo", new object[]
							{
								packageName,
								0
							}))
							{
								long firstInstallMs = packageInfo.Get<long>("firstInstallTime");
								// firstInstallTime counts milliseconds since the Unix epoch, so it
								// is added to that epoch in UTC.
								DateTime dateTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
								dateTime = dateTime.AddMilliseconds(firstInstallMs);
								result = dateTime;
							}
						}
					}
				}
			}
			return result;
		}
	}
}

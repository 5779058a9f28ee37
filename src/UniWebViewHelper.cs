using UnityEngine;

public class UniWebViewHelper {
	public static int screenHeight {
		get {
			return Screen.height;
		}
	}

	public static int screenWidth {
		get {
			return Screen.width;
		}
	}

	public static int screenScale {
		get {
			return 1;
		}
	}

	public static string streamingAssetURLForPath(string path) {
		#if UNITY_IPHONE
		return "file://" + Application.streamingAssetsPath + "/" + path;
		#elif UNITY_ANDROID
		return "file:///android_asset/" + path;
		#else
		return null;
		#endif
	}
}

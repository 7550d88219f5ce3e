using UnityEngine;

public class StorageDataPath
{
	public static string GetInternalDataPath()
	{
		string result = string.Empty;
		using (AndroidJavaClass androidJavaClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		{
			using (AndroidJavaObject @static = androidJavaClass.GetStatic<AndroidJavaObject>("currentActivity"))
			{
				using (AndroidJavaClass androidJavaClass2 = new AndroidJavaClass("com.utils.zaltetro.datapathplugin.Storage"))
				{
					result = androidJavaClass2.CallStatic<string>("GetInternalStoragePath", new object[]
					{
						@static
					});
				}
			}
		}
		return result;
	}

	public static string GetExternalDataPath()
	{
		string text = string.Empty;
		using (AndroidJavaClass androidJavaClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		{
			using (AndroidJavaObject @static = androidJavaClass.GetStatic<AndroidJavaObject>("currentActivity"))
			{
				using (AndroidJavaClass androidJavaClass2 = new AndroidJavaClass("com.utils.zaltetro.datapathplugin.Storage"))
				{
					text = androidJavaClass2.CallStatic<string>("GetExternalStoragePath", new object[]
					{
						@static
					});
					Debug.LogError("ExternalDataPath: " + text);
				}
			}
		}
		return text;
	}
}

/*
 * Asks an Android Java plugin for the internal or external storage path, passing the current Unity
 * activity taken from UnityPlayer. Each call creates its own Java references and disposes them.
 * The external lookup also logs the returned path as an error. Both methods start from an empty
 * string that the plugin's result replaces.
 */
using UnityEngine;

public class StorageDataPath
{
	public static string GetInternalDataPath()
	{
		string result = string.Empty;
		using (AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		{
			using (AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
			{
				using (AndroidJavaClass storagePlugin = new AndroidJavaClass("com.utils.zaltetro.datapathplugin.Storage"))
				{
					result = storagePlugin.CallStatic<string>("GetInternalStoragePath", new object[]
					{
						currentActivity
					});
				}
			}
		}
		return result;
	}

	public static string GetExternalDataPath()
	{
		string text = string.Empty;
		using (AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		{
			using (AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
			{
				using (AndroidJavaClass storagePlugin = new AndroidJavaClass("com.utils.zaltetro.datapathplugin.Storage"))
				{
					text = storagePlugin.CallStatic<string>("GetExternalStoragePath", new object[]
					{
						currentActivity
					});
					Debug.LogError("ExternalDataPath: " + text);
				}
			}
		}
		return text;
	}
}

/*
 * Loads three GUI skins from Resources under "GUISkins/" on the first call to instance() and
 * shares them through one lazily created object.
 */
using UnityEngine;

public sealed class GUISkins
{
	GUISkins ()
	{
		// Any skin missing from Resources leaves its field null.
		defaultSkin = (GUISkin)Resources.Load (defaultSkinName);
		defaultSmallSkin = (GUISkin)Resources.Load (defaultSkinSmallName);
		defaultMediumSkin = (GUISkin)Resources.Load (defaultSkinMediumName);
	}

	private static GUISkins _instance = null;

	//將此 instance 、 lock object 設為 static
	private static object syncRoot = new object ();
	public static GUISkins instance ()
	{
		// The unlocked test skips the lock once the object exists.
		if (_instance == null) {
			lock (syncRoot) {
				// 執行緒 B 在此等待                
				if (_instance == null)
					// 因執行緒 A 已完成動作，故在此為 false，不會執行             
					_instance = new GUISkins ();
			}               
		}
		return _instance;      
	}
	const string prefix = "GUISkins/";
	const string defaultSkinName = prefix + "default";
	const string defaultSkinSmallName = prefix + "default_small";
	const string defaultSkinMediumName = prefix + "default_medium";
	public GUISkin defaultSkin;
	public GUISkin defaultSmallSkin;
	public GUISkin defaultMediumSkin;
	public static GUIStyle progressBarBackground;
	public static GUIStyle progressBarForeground;

}

using UnityEngine;
using System.Collections;

/// <summary>
/// Lazy singleton; the first access to Instance creates a host GameObject so coroutines can run
/// without a scene object.
/// </summary>
public class WWWLoader : MonoBehaviour {
	
	private static WWWLoader instance; 		//singleton
	private static GameObject go;
	private WWW download;

	public event System.EventHandler<WWWEvent> OnFinishedLoading;
	public WWW Download{get{return download;}}

	public static WWWLoader Instance{
		get{
			if(instance == null){
				go = new GameObject("WWWLoader");
				instance = go.AddComponent<WWWLoader>();
			}
			return instance;
		}
	}
	//---------
	private void FireFinishedLoading(WWW www){
		if(OnFinishedLoading != null) OnFinishedLoading(this, new WWWEvent(www));
	}
	//---------
	public void Load(string url){
		StartCoroutine(LoadRoutine(url));
	}	
	//---------	
	IEnumerator LoadRoutine(string url){
		// Each Load overwrites download, so Download reflects only the most recent request; the
		// finished event reports this one's own.
		WWW www = new WWW(url);
		download = www;
		yield return www;
		
		this.FireFinishedLoading(www);
	}
}

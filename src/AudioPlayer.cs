/*
 * Plays the current song either through the attached AudioSource (on web player platforms or with
 * forceWebMode) or through the native plugin, and every control method branches on IsWebMode. The
 * single instance is registered in Awake, so Instance is null before then. Load must come before
 * Play. Positions are reported in samples, and GetBufferPosition converts them into the buffer
 * index used by the analyzer arrays and track lookups.
 */
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

[RequireComponent (typeof(AudioSource))]
public class AudioPlayer : MonoBehaviour
{
	#region dll import
	[DllImport("AudioAnalyzerPlugin")]	
	static extern void loadSong(string name);
	[DllImport("AudioAnalyzerPlugin")]
	static extern void play();
	[DllImport("AudioAnalyzerPlugin", EntryPoint = "aa_stop")]
	static extern void stop();
	[DllImport("AudioAnalyzerPlugin", EntryPoint = "aa_pause")]
	static extern void pause();
	[DllImport("AudioAnalyzerPlugin")]
	static extern void reset();
	[DllImport("AudioAnalyzerPlugin")]
	static extern bool isPlaying();
	[DllImport("AudioAnalyzerPlugin")]
	static extern int getPosition();
	[DllImport("AudioAnalyzerPlugin")]
	static extern void setSpeed(float speed);
	[DllImport("AudioAnalyzerPlugin")]
	static extern void setVolume(float volume);
	#endregion
	public string testFile = "testOgg.ogg";
	public string audioPath = "Assets/Audio/";
	public bool forceWebMode = false;

	private WWW www;
	private bool isPaused = false;

	private static AudioPlayer instance;
	
	public static AudioPlayer Instance 
	{
		get {return instance;}
	}
	private bool isInitialized = false;
	
	public bool IsReady
	{
		get {return isInitialized;}
	}
	
	public bool IsWebMode
	{
		get { return (Application.platform == RuntimePlatform.WindowsWebPlayer || 
		    			Application.platform == RuntimePlatform.OSXWebPlayer ||
						forceWebMode) ;
		}
	}
	
	public float Volume 
	{
		get
		{
			return audio.volume;
		}
		set
		{
			// The AudioSource volume is always set; outside web mode the plugin volume is set too.
			audio.volume = value;
			if (!IsWebMode) {
				Debug.Log("setVolume: "+value);
				setVolume(value);
			}
		}
	}
	
	void Awake ()
	{
		instance = this;
	}
	
	void OnApplicationQuit ()
	{
		AudioAnalyzer.Instance.Stop ();
	}

	public bool Load (string fileName)
	{
		if (Instance.IsWebMode) {
			string req;
			if (Instance.IsWebMode) {
				req = fileName;
			} else {
				req = "file://" + fileName;
			}
			Debug.Log ("AudioPlayer: Load: " + fileName);
			www = new WWW (req);
			// The clip is streamed from the request and may not be playable yet; PlayRoutine waits
			// for that.
			audio.clip = www.audioClip;
			Debug.Log ("clip: " + audio.clip + " " + www.error);
		} else {
			loadSong (fileName);
			Debug.Log ("song loaded");
		}
		isInitialized = true;
		return true;
	}

	public void Play ()
	{
		Debug.Log ("AudioPlayer: play");
		if (Instance.IsWebMode) {
			StartCoroutine (PlayRoutine ());
		} else {
			play ();
			Debug.Log ("AudioPlayer.position: " + GetPosition ());
		}
		// The configured song volume is applied after playback starts.
		Volume = URConfig.instance().song_volume;
	}
	
	IEnumerator PlayRoutine ()
	{
		// Checks once per frame until the streamed clip can play.
		while (!audio.clip.isReadyToPlay) {
			yield return null;
		}
		audio.Play ();
	}

    public void Stop ()
	{
		if (Instance.IsWebMode) {
			audio.Stop ();
		} else {
			stop ();
		}
	}

    public void Pause ()
	{
		if (Instance.IsWebMode) {
			audio.Pause ();
		} else {
			pause ();
		}
		// Remembered so that isFinished does not report a paused song as finished.
		isPaused = true;
	}
	
	public int GetPosition ()
	{
		if (Instance.IsWebMode) {
			return audio.timeSamples;
		} else {
			return getPosition ();
		}
	}

	/// <summary>
	/// Counted in analysis buffers, so the result indexes the analyzer arrays; sample
	/// 44100 gives buffer 86.
	/// </summary>
	public int GetBufferPosition ()
	{
		return GetPosition () / AudioAnalyzer.AUDIOBUFFER_SIZE;
	}

	public int GetLengthInBuffers ()
	{
		return AudioAnalyzer.Instance.lengthInBuffers;
	}

	public void Resume ()
	{
		Debug.Log ("ap resume");
		isPaused = false;
		if (Instance.IsWebMode) {
			audio.Play ();
		} else {
			pause ();
		}
	}
	
	public bool IsPlaying ()
	{
		if (Instance.IsWebMode) {
			return audio.isPlaying;
		} else {
			return isPlaying ();
		}
	}
	
	public bool isFinished ()
	{
		if (Instance.IsWebMode) {
			// Finished means stopped without being paused, so both the end of the song and an
			// explicit Stop count.
			return !audio.isPlaying && !isPaused;
		} else {
			return !IsPlaying () && !isPaused;
		}
	}

	public void Rewind ()
	{
		if (Instance.IsWebMode) {
			// Stopping and then playing restarts the clip from its start.
			audio.Stop ();
			audio.Play ();
		} else {
			reset ();
		}
	}
	
	public void SetSpeed (float speed)
	{
		setSpeed (speed);
	}

}

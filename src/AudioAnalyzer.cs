/*
 * Holds the song analysis that drives gameplay: per-buffer beat strengths, per-segment beat
 * density and pan, and a per-band spectrum, where each buffer is 512 samples. Analyze either runs
 * the native plugin's analysis on a worker thread and copies its arrays out, or reads a cached
 * ".anal" file, from disk or over the network in web mode, and derives beats from the stored band
 * data. Both paths end by filling beatIndices and setting isReady true and isRunning false.
 * Callers therefore poll isReady, or GetStatus for progress, before reading any array.
 */
using UnityEngine;
using System.Runtime.InteropServices;
using System;
using System.Collections;

public sealed class AudioAnalyzer
{	
	private AudioAnalyzer ()
	{
	}
	
	private static readonly AudioAnalyzer instance = new AudioAnalyzer();
	
	private static readonly string analysisSuffix = ".anal";
	
	/// <summary>
	/// One entry per audio buffer. Nonzero entries are picked beat peaks, scaled so the loudest
	/// beat is 1, and their indices are listed in beatIndices.
	/// </summary>
	private float[] beats;
	/// <summary>
	/// One entry per segment of numOfLinesInSegment buffers, holding that segment's beat count
	/// divided by the busiest segment's count.
	/// </summary>
	private float[] beatTraffic;
	private float[] pan;
	/// <summary>
	/// Band-major onset data read from an analysis file, indexed [band, buffer]; FindBeats
	/// overwrites it in place while picking peaks.
	/// </summary>
	private float[,] derived;
	private float[][] spectrum;
	private static readonly int SAMPLERATE = 44100;
	public static readonly int AUDIOBUFFER_SIZE = 512;
	/// <summary>
	/// Integer division gives 44100 / 512 = 86 buffers, so one segment covers just under a second
	/// of audio.
	/// </summary>
	public static readonly int numOfLinesInSegment = SAMPLERATE/AUDIOBUFFER_SIZE;
	
	private ArrayList beatIndices;
	
	public bool useAnalysisFile;
	private float _threshold;
	
	private string _fileName = "";
	
	public int numOfSegments;
	public int numOfFreqBands;
	public int lengthInBuffers;
	public bool isReady = false;
	public bool isRunning = false;
	#region Dll Import
	
	[DllImport ("AudioAnalyzerPlugin")]
    static extern int play(string fileName);
	
	[DllImport ("AudioAnalyzerPlugin", EntryPoint = "aa_stop")]
    static extern void stop();
	[DllImport ("AudioAnalyzerPlugin", CharSet = CharSet.Ansi)]
	static extern void analyze(float threshold, string fileName, bool useAnalysisFile);
	
	[DllImport ("AudioAnalyzerPlugin")]
	static extern int getBeatsArray(out IntPtr pArray);
	[DllImport ("AudioAnalyzerPlugin")]
	static extern int getPanSlopeArray(out IntPtr pPan);
	[DllImport ("AudioAnalyzerPlugin")]
	static extern int getBeatTrafficArray(out IntPtr pTraffic);
	[DllImport ("AudioAnalyzerPlugin")]
	static extern int getStatus(out string activity, out float percentage);
	[DllImport ("AudioAnalyzerPlugin")]
	static extern int getSpectrum(out IntPtr pSpectrum);
	#endregion
	
	public static AudioAnalyzer Instance {
		get {
			return instance;
		}
	}
	
	public float[][] Spectrum {
		get{ return spectrum; }
	}
	
	public void Play (string fn)
	{
		Debug.Log ("play: " + play (fn));
	}
	
	public void Stop ()
	{
		// The plugin is only told to stop once Analyze has recorded a file name.
		if (_fileName != "") {
			stop ();
		}
	}
	
	public void Analyze (string fileName, float threshold)
	{
		Debug.Log ("Start analyzing... : " + fileName);
		_fileName = fileName;
		_threshold = threshold;
		// isReady stays false for the whole run and is set again only when the analysis data has
		// been fully loaded.
		isReady = false;
		isRunning = true;
		if (beatIndices!=null) {
			beatIndices.Clear();
			beatIndices = null;
		}
		beatIndices = new ArrayList ();
		// The thread is built on every call but started only when no cached analysis file is used.
		System.Threading.Thread analyzeThread = new System.Threading.Thread (new System.Threading.ThreadStart (AnalyzeThread));
		if (!AudioPlayer.Instance.IsWebMode) {
			// The cached file (song name plus ".anal") is reused only when useAnalysisFile is set;
			// otherwise the plugin analyzes the audio.
			if (useAnalysisFile && System.IO.File.Exists (_fileName + analysisSuffix)) {
				ReadAnalysisFile (_fileName);
			} else {
				analyzeThread.Start ();
			}
		} 
		else 
		{
			// Web mode never runs the native analysis. It always fetches the analysis file, and
			// completion happens later in the download handler.
			ReadAnalysisFile(_fileName);
		}
	}
	
	public float GetPanAt (int i) {
		return pan[i];
	}
	
	public ArrayList getBeatIndices(){
		return beatIndices;
	}
	
	public float GetBeatAt (int i)
	{
		return beats [i];
	}
	
	public float GetBeatTrafficAt (int i)
	{
		return beatTraffic [i];
	}
	
	public Status GetStatus ()
	{
		Status s;
		s = default(Status);
		if (!AudioPlayer.Instance.IsWebMode) {
			// Web mode cannot ask the plugin, so it reports a fixed activity name with 0 percent.
			getStatus (out s.name, out s.percentage);
		} 
		else 
		{
			s.name = "ReadAnalysisFile";
			s.percentage = 0;
		}
		return s;
	}
	
	private void AnalyzeThread ()
	{
		Debug.Log ("Filename: " + _fileName);
		// Blocks this worker thread until the plugin finishes; the getters below then return
		// pointers whose contents are copied into managed arrays.
		analyze (_threshold, _fileName, useAnalysisFile);
		Debug.Log ("get data");
		IntPtr pArray;
		// The beat array's length becomes lengthInBuffers, which later sizes each spectrum row.
		lengthInBuffers = getBeatsArray (out pArray);
		beats = new float[lengthInBuffers];
		Marshal.Copy (pArray, beats, 0, lengthInBuffers);
		numOfSegments = getBeatTrafficArray (out pArray);
		beatTraffic = new float[numOfSegments];
		Marshal.Copy (pArray, beatTraffic, 0, numOfSegments);
		// Its return value is ignored; pan is sized to the segment count returned for beat
		// traffic.
		getPanSlopeArray (out pArray);
		pan = new float[numOfSegments];
		Marshal.Copy (pArray, pan, 0, numOfSegments);
		// Returns the band count and a pointer to an array of per-band pointers, each referring to
		// lengthInBuffers floats.
		numOfFreqBands = getSpectrum (out pArray);
		Debug.Log ("spectrum pointer: " + pArray);
		
		spectrum = new float[numOfFreqBands][];
		IntPtr[] spectrumPointer = new IntPtr[numOfFreqBands];
		Marshal.Copy (pArray, spectrumPointer, 0, numOfFreqBands);
		for (int i=0; i<spectrumPointer.Length; i++) {
			spectrum[i] = new float[lengthInBuffers];
			Marshal.Copy (spectrumPointer[i], spectrum[i], 0, lengthInBuffers);
		}
		Debug.Log ("spectrum length: " + spectrum.Length);
		
		for (int i=0; i<lengthInBuffers; i++) {
			if (GetBeatAt (i) != 0) {
				beatIndices.Add (i);
			}
		}
		isReady = true;
		isRunning = false;
		Debug.Log ("...Done copying");
		Debug.Log ("Done analyzing");
	}
	
	public void ReadAnalysisFile (string filename)
	{
		Debug.Log ("read analysis file");
		filename += analysisSuffix;
		
		if (AudioPlayer.Instance.IsWebMode) 
		{
			Debug.Log ("opening " + filename);
			// Processing happens in the handler when the download completes, not during this call.
			WWWLoader.Instance.Load(filename);
			WWWLoader.Instance.OnFinishedLoading += HandleWWWLoaderInstanceOnFinishedLoading;
		} 
		else
		{
			System.IO.BinaryReader reader;
			System.IO.FileStream fs = new System.IO.FileStream (filename, System.IO.FileMode.Open);
			reader = new System.IO.BinaryReader (fs);
			ProcessAnalysisFile (reader);
			reader.Close ();
		}
	}

	void HandleWWWLoaderInstanceOnFinishedLoading (object sender, WWWEvent e)
	{
		Debug.Log("download finished");
		// A response body containing this text is treated as a missing file, and the analysis
		// stays not ready.
		if (e.www.data.Contains("Object not found")) {
			Debug.Log ("www error: " + e.www.error+"msg: "+e.www.data);
			return;
		}
		System.IO.BinaryReader reader = new System.IO.BinaryReader (new System.IO.MemoryStream (e.www.bytes));
		ProcessAnalysisFile (reader);
	}
	
	/// <summary>
	/// Reads little-endian values in this order: int32 buffer count, int32 band count, band-major
	/// floats for every band and buffer, int32 segment count, then that many pan floats. This path
	/// fills derived rather than spectrum. beatIndices must already exist (Analyze creates it)
	/// because it is cleared here.
	/// </summary>
	private void ProcessAnalysisFile (System.IO.BinaryReader reader)
	{
		lengthInBuffers = reader.ReadInt32 ();
		numOfFreqBands = reader.ReadInt32 ();
		Debug.Log ("position: " + reader.BaseStream.Position);
		Debug.Log ("lengthInBuffers: " + lengthInBuffers);
		Debug.Log ("numOfFreqBands: " + numOfFreqBands);
		derived = new float[numOfFreqBands, lengthInBuffers];
		for (int i=0; i<numOfFreqBands; i++) {
			for (int j=0; j<lengthInBuffers; j++) {
				derived [i, j] = reader.ReadSingle ();
			}
		}
			
		numOfSegments = reader.ReadInt32 ();
		pan = new float[numOfSegments];
		for (int i=0; i<pan.Length; i++) {
			pan [i] = reader.ReadSingle ();
		}
			
		FindBeats ();
		CalcBeatTraffic ();
		beatIndices.Clear ();
		for (int i=0; i<lengthInBuffers; i++) {
			if (beats [i] != 0) {
				beatIndices.Add (i);
			}
		}
		isReady = true;		
		isRunning = false;
	}
	
	private void FindBeats ()
	{
		// Sets the minimum spacing between beats: 44100 / 8 = 5512 samples, then / 512 = 10
		// buffers, so at most about eight beats per second.
		int beatFramePeriod = 8; // Beats per second
		beatFramePeriod = SAMPLERATE / beatFramePeriod;
		beatFramePeriod /= AUDIOBUFFER_SIZE;
			
		// normalize
		float[] maxima = new float[numOfFreqBands];
		for (int j=0; j<numOfFreqBands; j++) {
			maxima [j] = 0;
			for (int i=0; i<lengthInBuffers; i++) {
				maxima [j] = derived [j, i] > maxima [j] ? derived [j, i] : maxima [j];
			}
		}
		// Each band is scaled so its own peak becomes 1, which lets one threshold apply to quiet
		// and loud bands alike.
		for (int j=0; j<numOfFreqBands; j++) {
			for (int i=0; i<lengthInBuffers; i++) {
				derived [j, i] = derived [j, i] / maxima [j];
			}
		}
			
		for (int j=0; j<numOfFreqBands; j++) {
			for (int i=0; i<lengthInBuffers; i++) {
				// A buffer survives only if it reaches the threshold and the next buffer is not
				// larger; the negated comparison also zeroes NaN values. With threshold 0.5 and
				// values 0.6, 0.8, 0.7, the 0.6 is dropped because 0.8 follows, and the 0.8 is
				// kept. The kept peak then zeroes the next nine buffers.
				if (!(derived [j, i] >= _threshold) || (i + 1 < lengthInBuffers && derived [j, i + 1] > derived [j, i])) {
					derived [j, i] = 0;
					continue;
				} else {
					int current = i;		
					i++;
					while (i < current + beatFramePeriod && i < lengthInBuffers) {
						derived [j, i++] = 0;
					}
					i--; //is going to be incremented by for loop
					continue;
				}
					
			}
		}
			
		// For each buffer, the strongest surviving band peak becomes the combined beat strength.
		// That strength is then normalized and peak-picked again with the same rule and spacing.
		beats = new float[lengthInBuffers];
		for (int i=0; i<lengthInBuffers; i++) {
			beats [i] = 0;
			for (int j=0; j<numOfFreqBands; j++) {
				beats [i] = derived [j, i] > beats [i] ? derived [j, i] : beats [i];
			}
		}
		float max = 0;
		for (int i=0; i<lengthInBuffers; i++) {
			max = beats [i] > max ? beats [i] : max;
		}
		for (int i=0; i<beats.Length; i++) {
			beats [i] = beats [i] / max;
		}
			
		for (int i=0; i<lengthInBuffers; i++) {
			if (!(beats [i] >= _threshold) || (i + 1 < lengthInBuffers && beats [i + 1] > beats [i])) {
				beats [i] = 0;
				continue;
			} else {
				int current = i;		
				i++;
				while (i < current + beatFramePeriod && i < lengthInBuffers) {
					beats [i++] = 0;
				}
				i--; //is going to be incremented by for loop
				continue;
			}
				
		}
	}
	
	private void CalcBeatTraffic ()
	{
		beatTraffic = new float[numOfSegments];
		for (int j=0; j<numOfSegments; j++) {
			beatTraffic [j] = 0;
			// Segment j covers buffers j*86 up to (j+1)*86, cut off at the song's end, and each
			// nonzero beat adds 1.
			int pos = j * numOfLinesInSegment;
			while (pos < (j + 1) * numOfLinesInSegment && pos < lengthInBuffers) {
				beatTraffic [j] += beats [pos++] > 0 ? 1 : 0;
			}
		}
		// The last segment is forced to zero before normalizing, so it never sets the maximum.
		beatTraffic [numOfSegments - 1] = 0;
			
		//normalize
		float max = 0;
		for (int j=0; j<numOfSegments; j++) {
			max = beatTraffic [j] > max ? beatTraffic [j] : max;
		}
		for (int j=0; j<numOfSegments; j++) {
			beatTraffic [j] /= max;
		}
	}
}

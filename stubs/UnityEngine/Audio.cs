// Stand-in for Unity's engine: audio clips and sources, and WWW downloads. The sound device is not
// rebuilt: a source plays on a clock, and nothing is heard.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace UnityEngine {
	public class AudioClip : Object {
		internal WWW source;
		int sampleCount;
		int sampleRate = 44100;
		bool loaded, read;

		public bool isReadyToPlay {
			get {
				if (!read && source != null && source.isDone) {
					read = true;
					loaded = source.error == null && ReadLength(source.bytes, out sampleCount, out sampleRate);
				}
				return loaded;
			}
		}

		/// <summary>True once its download has ended without a playable clip: it never becomes ready.</summary>
		internal bool failed { get { return !isReadyToPlay && read; } }

		public int samples { get { return isReadyToPlay ? sampleCount : 0; } }
		public int frequency { get { return sampleRate; } }
		public float length { get { return samples / (float)sampleRate; } }

		/// <summary>The length from a wav header, or from an ogg stream through NVorbis.</summary>
		static bool ReadLength(byte[] data, out int samples, out int rate) {
			samples = 0;
			rate = 44100;
			try {
				string magic = Encoding.ASCII.GetString(data, 0, 4);
				if (magic == "OggS") {
					using (NVorbis.VorbisReader reader = new NVorbis.VorbisReader(new MemoryStream(data), true)) {
						samples = (int)reader.TotalSamples;
						rate = reader.SampleRate;
					}
					return true;
				}
				if (magic == "RIFF") {
					int channels = 0, bits = 0;
					for (int pos = 12; pos + 8 <= data.Length; ) {
						string id = Encoding.ASCII.GetString(data, pos, 4);
						int size = BitConverter.ToInt32(data, pos + 4);
						if (id == "fmt ") {
							channels = BitConverter.ToInt16(data, pos + 10);
							rate = BitConverter.ToInt32(data, pos + 12);
							bits = BitConverter.ToInt16(data, pos + 22);
						} else if (id == "data" && channels > 0) {
							samples = Math.Min(size, data.Length - pos - 8) / (channels * bits / 8);
							return true;
						}
						pos += 8 + size + (size & 1);
					}
				}
			} catch (Exception e) {
				Debug.LogWarning("AudioClip: " + e.Message);
			}
			Debug.LogWarning("AudioClip: unsupported audio data");
			return false;
		}
	}

	/// <summary>Plays on a clock: timeSamples advance with real time times pitch and stop at the clip's end.</summary>
	public class AudioSource : Behaviour {
		public float volume = 1;
		AudioClip current;
		float speed = 1;
		bool playing;
		bool paused;
		bool waitingForClip;
		double basePosition;
		readonly Stopwatch clock = new Stopwatch();

		public AudioClip clip {
			get { return current; }
			set { Stop(); current = value; }
		}

		public float pitch {
			get { return speed; }
			set { Rebase(); speed = value; }
		}

		double Position {
			get {
				if (current == null) {
					return 0;
				}
				if (waitingForClip && current.isReadyToPlay) {
					waitingForClip = false;
					if (playing) {
						clock.Restart();
					}
				} else if (waitingForClip && current.failed) {
					Debug.LogWarning("AudioSource: " + current.name + " cannot be played: " + (current.source.error ?? "no audio data"));
					waitingForClip = playing = false;
				}
				return waitingForClip ? 0 : Math.Min(basePosition + clock.Elapsed.TotalSeconds * speed * current.frequency, current.samples);
			}
		}

		void Rebase() {
			basePosition = Position;
			clock.Reset();
			if (playing) {
				clock.Start();
			}
		}

		public int timeSamples { get { return (int)Position; } }

		public bool isPlaying {
			get {
				double position = Position;
				return playing && current != null && (waitingForClip || position < current.samples);
			}
		}

		/// <summary>Resumes after Pause, else starts from the beginning; a clip still arriving starts once it is there.</summary>
		public void Play() {
			if (!paused) {
				basePosition = 0;
			}
			paused = false;
			playing = true;
			waitingForClip = current != null && !current.isReadyToPlay;
			clock.Restart();
		}

		public void Pause() {
			Rebase();
			clock.Reset();
			playing = false;
			paused = true;
		}

		public void Stop() {
			playing = false;
			paused = false;
			waitingForClip = false;
			basePosition = 0;
			clock.Reset();
		}
	}

	/// <summary>
	/// Downloads on a worker thread (http:// and file://). An address is resolved against the page
	/// (Application.srcValue), and "http:/host" is read as "http://host", as the browser did.
	/// </summary>
	public class WWW {
		public readonly string url;
		volatile bool done;
		byte[] body = new byte[0];
		string failure;
		AudioClip clip;

		public WWW(string url) {
			url = Regex.Replace(Regex.Replace(url, "^(https?):/(?!/)", "$1://"), "^file:/(?!/)", "file:///");
			Uri page;
			if (!Uri.IsWellFormedUriString(url, UriKind.Absolute) && Uri.TryCreate(Application.srcValue, UriKind.Absolute, out page)) {
				url = new Uri(page, url).AbsoluteUri;
			}
			this.url = url;
			new Thread(Download) { IsBackground = true }.Start();
		}

		void Download() {
			try {
				if (url.StartsWith("file://")) {
					body = File.ReadAllBytes(new Uri(url).LocalPath);
				} else {
					using (WebClient client = new WebClient()) {
						if (new Uri(url).IsLoopback) {
							client.Proxy = null;
						}
						body = client.DownloadData(url);
					}
				}
			} catch (WebException e) {
				failure = e.Message;
				HttpWebResponse response = e.Response as HttpWebResponse;
				if (response != null) {
					failure = (int)response.StatusCode + " " + response.StatusDescription;
					using (MemoryStream m = new MemoryStream()) {
						response.GetResponseStream().CopyTo(m);
						body = m.ToArray();
					}
				}
			} catch (Exception e) {
				failure = e.Message;
			}
			done = true;
		}

		public bool isDone { get { return done; } }
		public string error { get { return done ? failure : null; } }
		public byte[] bytes { get { return done ? body : new byte[0]; } }
		public string data { get { return Encoding.UTF8.GetString(bytes); } }

		public AudioClip audioClip {
			get {
				if (clip == null) {
					clip = new AudioClip { source = this, name = Path.GetFileName(url) };
				}
				return clip;
			}
		}
	}
}

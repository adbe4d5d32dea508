/*
 * Stands in for the game's native audio analyzer plugin "AudioAnalyzerPlugin".
 * Songs are decoded through libsndfile; the sound device is replaced by a clock, so playback
 * only advances a position and nothing is heard.
 * Build: gcc -shared -fPIC -O2 -o libAudioAnalyzerPlugin.so AudioAnalyzerPlugin.c -lsndfile -lm -lpthread
 */
#include <math.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <sndfile.h>

#define BUF 512
#define BANDS 6
#define SEGMENT (44100 / BUF)		/* 86 buffers, as AudioAnalyzer.numOfLinesInSegment */
#define BEAT_PERIOD (44100 / 8 / BUF)	/* 10 buffers, the minimum gap between two beats */

/* ---- playback: a clock instead of a sound device ---- */

enum { STOPPED, PLAYING, PAUSED };

static int state = STOPPED, loaded;
static double songFrames, sampleRate = 44100, speed = 1, basePos, baseTime;
static float volume = 1;

static double now(void) {
	struct timespec ts;
	clock_gettime(CLOCK_MONOTONIC, &ts);
	return ts.tv_sec + ts.tv_nsec * 1e-9;
}

static double position(void) {
	double p = basePos;
	if (state == PLAYING)
		p += (now() - baseTime) * sampleRate * speed;
	return p < 0 ? 0 : p > songFrames ? songFrames : p;
}

/* Restarts the clock from position p. */
static void rebase(double p) {
	basePos = p;
	baseTime = now();
}

void loadSong(const char *name) {
	SF_INFO info = {0};
	SNDFILE *f = sf_open(name, SFM_READ, &info);
	loaded = f != NULL;
	songFrames = loaded ? info.frames : 0;
	sampleRate = loaded && info.samplerate > 0 ? info.samplerate : 44100;
	if (f)
		sf_close(f);
	state = STOPPED;
	rebase(0);
}

/* Also imported with no arguments, so the argument is never read. */
int play(const char *ignored) {
	(void)ignored;
	if (!loaded)
		return 0;
	state = PLAYING;
	rebase(0);
	return 1;
}

void aa_stop(void) {
	state = STOPPED;
	rebase(0);
}

void aa_pause(void) {
	if (state == STOPPED)
		return;
	rebase(position());
	state = state == PLAYING ? PAUSED : PLAYING;
}

void reset(void) {
	rebase(0);
}

int isPlaying(void) {
	return state == PLAYING && position() < songFrames;
}

int getPosition(void) {
	return (int)position();
}

void setSpeed(float s) {
	rebase(position());
	speed = s;
}

void setVolume(float v) {
	volume = v;
}

/* ---- analysis ---- */

static pthread_mutex_t statusLock = PTHREAD_MUTEX_INITIALIZER;
static char activity[512] = "idle";
static float progress;

static float *beats, *traffic, *pan, *spectrum[BANDS];
static int numBuffers, numSegments;

/* FFT bins (of 257 up to sr/2) where each band starts; roughly log-spaced. */
static const int bandEdge[BANDS + 1] = {0, 3, 6, 16, 40, 102, BUF / 2 + 1};

static void setStatus(const char *what, const char *detail, float p) {
	pthread_mutex_lock(&statusLock);
	snprintf(activity, sizeof activity, "%s%s", what, detail);
	progress = p;
	pthread_mutex_unlock(&statusLock);
}

/* In-place radix-2 FFT of BUF complex values. */
static void fft(float *re, float *im) {
	static float wr[BUF / 2], wi[BUF / 2];
	if (wr[0] == 0)
		for (int k = 0; k < BUF / 2; k++) {
			wr[k] = cos(2 * M_PI * k / BUF);
			wi[k] = -sin(2 * M_PI * k / BUF);
		}
	for (int i = 1, j = 0; i < BUF; i++) {
		int bit = BUF >> 1;
		for (; j & bit; bit >>= 1)
			j ^= bit;
		j |= bit;
		if (i < j) {
			float t = re[i]; re[i] = re[j]; re[j] = t;
			t = im[i]; im[i] = im[j]; im[j] = t;
		}
	}
	for (int len = 2; len <= BUF; len <<= 1)
		for (int k = 0; k < len / 2; k++) {
			float cr = wr[k * (BUF / len)], ci = wi[k * (BUF / len)];
			for (int a = k; a < BUF; a += len) {
				int b = a + len / 2;
				float tr = re[b] * cr - im[b] * ci, ti = re[b] * ci + im[b] * cr;
				re[b] = re[a] - tr; im[b] = im[a] - ti;
				re[a] += tr; im[a] += ti;
			}
		}
}

/* Scales v by its maximum (left as is when that is 0). */
static void normalise(float *v, int n) {
	float max = 0;
	for (int i = 0; i < n; i++)
		max = v[i] > max ? v[i] : max;
	if (max > 0)
		for (int i = 0; i < n; i++)
			v[i] /= max;
}

/* The peak-picking rule of AudioAnalyzer.FindBeats. */
static void pickPeaks(float *v, int n, float threshold) {
	for (int i = 0; i < n; i++) {
		if (!(v[i] >= threshold) || (i + 1 < n && v[i + 1] > v[i])) {
			v[i] = 0;
			continue;
		}
		int end = i + BEAT_PERIOD < n ? i + BEAT_PERIOD : n;
		while (++i < end)
			v[i] = 0;
		i--;
	}
}

/* AudioAnalyzer.FindBeats on band-major onsets, which it overwrites. */
static void findBeats(float *derived, float threshold) {
	for (int j = 0; j < BANDS; j++) {
		normalise(derived + j * numBuffers, numBuffers);
		pickPeaks(derived + j * numBuffers, numBuffers, threshold);
	}
	for (int i = 0; i < numBuffers; i++)
		for (int j = 0; j < BANDS; j++)
			if (derived[j * numBuffers + i] > beats[i])
				beats[i] = derived[j * numBuffers + i];
	normalise(beats, numBuffers);
	pickPeaks(beats, numBuffers, threshold);
}

/* AudioAnalyzer.CalcBeatTraffic. */
static void calcBeatTraffic(void) {
	for (int s = 0; s < numSegments; s++)
		for (int i = s * SEGMENT; i < (s + 1) * SEGMENT && i < numBuffers; i++)
			traffic[s] += beats[i] > 0;
	if (numSegments)
		traffic[numSegments - 1] = 0;
	normalise(traffic, numSegments);
}

static void put32(FILE *f, const void *v) {
	uint32_t u;
	memcpy(&u, v, 4);
	unsigned char b[4] = {u, u >> 8, u >> 16, u >> 24};
	fwrite(b, 1, 4, f);
}

/* The layout AudioAnalyzer.ProcessAnalysisFile reads, little-endian. */
static int writeAnalysisFile(const char *fileName, const float *onset) {
	char *path = malloc(strlen(fileName) + 6);
	sprintf(path, "%s.anal", fileName);
	FILE *f = fopen(path, "wb");
	free(path);
	if (!f)
		return 0;
	int bands = BANDS;
	put32(f, &numBuffers);
	put32(f, &bands);
	for (int i = 0; i < BANDS * numBuffers; i++)
		put32(f, onset + i);
	put32(f, &numSegments);
	for (int s = 0; s < numSegments; s++)
		put32(f, pan + s);
	return fclose(f) == 0;
}

void analyze(float threshold, const char *fileName, int useAnalysisFile) {
	SF_INFO info = {0};
	float re[BUF], im[BUF];

	setStatus("opening ", fileName, 0);
	SNDFILE *f = sf_open(fileName, SFM_READ, &info);
	free(beats);
	free(traffic);
	free(pan);
	for (int b = 0; b < BANDS; b++)
		free(spectrum[b]);
	numBuffers = f && info.frames > 0 ? (info.frames + BUF - 1) / BUF : 0;
	numSegments = (numBuffers + SEGMENT - 1) / SEGMENT;
	beats = calloc(numBuffers + 1, sizeof *beats);
	traffic = calloc(numSegments + 1, sizeof *traffic);
	pan = calloc(numSegments + 1, sizeof *pan);
	for (int b = 0; b < BANDS; b++)
		spectrum[b] = calloc(numBuffers + 1, sizeof **spectrum);
	if (!f) {
		char msg[300];
		snprintf(msg, sizeof msg, "cannot open %s: ", fileName);
		setStatus(msg, sf_strerror(NULL), 1);
		return;
	}

	int ch = info.channels;
	float *frames = malloc(sizeof *frames * BUF * ch), *onset = calloc(BANDS * numBuffers + 1, sizeof *onset);
	double *energy = calloc(2 * numSegments + 1, sizeof *energy);	/* left, right per segment */
	for (int i = 0; i < numBuffers; i++) {
		sf_count_t n = sf_readf_float(f, frames, BUF);
		for (int k = 0; k < BUF; k++) {
			float *x = frames + k * ch, m = 0;
			if (k < n) {
				for (int c = 0; c < ch; c++)
					m += x[c];
				m /= ch;
				if (ch >= 2) {
					energy[2 * (i / SEGMENT)] += (double)x[0] * x[0];
					energy[2 * (i / SEGMENT) + 1] += (double)x[1] * x[1];
				}
			}
			re[k] = m;
			im[k] = 0;
		}
		fft(re, im);
		for (int b = 0; b < BANDS; b++) {
			float s = 0;
			for (int k = bandEdge[b]; k < bandEdge[b + 1]; k++)
				s += sqrtf(re[k] * re[k] + im[k] * im[k]);
			spectrum[b][i] = s;
			if (i > 0 && s > spectrum[b][i - 1])
				onset[b * numBuffers + i] = s - spectrum[b][i - 1];
		}
		if (i % 256 == 0)
			setStatus("analyzing ", fileName, 0.9f * i / numBuffers);
	}
	sf_close(f);
	free(frames);
	for (int s = 0; s < numSegments; s++) {
		double l = energy[2 * s], r = energy[2 * s + 1];
		pan[s] = l + r > 0 ? (r - l) / (r + l) : 0;
	}
	free(energy);

	const char *done = "done";
	if (useAnalysisFile) {
		setStatus("writing analysis file for ", fileName, 0.92f);
		if (!writeAnalysisFile(fileName, onset))
			done = "done, but the analysis file could not be written";
	}
	setStatus("finding beats in ", fileName, 0.95f);
	findBeats(onset, threshold);
	calcBeatTraffic();
	free(onset);
	setStatus(done, "", 1);
}

int getBeatsArray(float **p) {
	*p = beats;
	return numBuffers;
}

int getBeatTrafficArray(float **p) {
	*p = traffic;
	return numSegments;
}

int getPanSlopeArray(float **p) {
	*p = pan;
	return numSegments;
}

int getSpectrum(float ***p) {
	*p = spectrum;
	return BANDS;
}

/* Mono frees the returned string, so each call hands out a fresh copy. */
int getStatus(char **act, float *percentage) {
	pthread_mutex_lock(&statusLock);
	*act = strdup(activity);
	*percentage = progress;
	pthread_mutex_unlock(&statusLock);
	return 0;
}

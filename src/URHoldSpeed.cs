/*
 * A game mode that ties playback speed to play. Catches raise the song's pitch back toward 1, and
 * once spare lives run out misses lower it to no less than 0.5. Each change is passed on to
 * AudioPlayer.SetSpeed. Lives are set from the difficulty index, and a catch made at full speed
 * regains one. Blocks are built as in the catch-all mode, and getStats reports speed, time and
 * lives.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class URHoldSpeed : URGameMode
{
	
	private AudioSource mainSong;
	private int lives = 3;
	private int maxLives = 3;
	public URHoldSpeed()
	{
		name = "HoldSpeed";
		stats = new GameStats(AudioAnalyzer.Instance.getBeatIndices().Count, URConfig.instance().getGameModeName());
		pointsFactor = 1;
		hitsInARow = 0;
		
		mainSong = GameObject.Find("URMain").GetComponent<AudioSource>();
		
		Debug.Log("diff index: "+URConfig.instance().difficulty_index);
		// Indices 0 to 3 give 3, 2, 1 and 0 spare lives, and any other value gives 2.
		switch(URConfig.instance().difficulty_index)
		{
			case 0:
			maxLives = 3;
			lives = 3;
			break;
			
			case 1:
			maxLives = 2;
			lives = 2;
			break;
			
			case 2:
			maxLives = 1;
			lives = 1;
			break;
			
			case 3:
			maxLives = 0;
			lives = 0;
			break;
			
			default:
			maxLives = 2;
			lives = 2;
			break;
		}
		
		
	}
	
	public override void notifyHit(int type_)
	{
		base.notifyHit(type_);
		AudioSource s = GameObject.Find("URMain").GetComponent<AudioSource>();
		// A life comes back only for a catch made at full pitch, checked before this hit changes
		// the pitch.
		if(s.pitch == 1 && lives < maxLives)
		{
			lives++;
		}
		switch(type_)
		{
		case Obstacle.GREEN:
			stats.greenHits++;
			stats.points+= 5*pointsFactor;
			Dynamic3DText.Create("+ "+(5*pointsFactor),1f, Dynamic3DText.GREEN);
			s.pitch+=0.02f;
			break;
		case Obstacle.BLUE:
			stats.blueHits++;
			stats.points+=15*pointsFactor;
			Dynamic3DText.Create("+ "+(15*pointsFactor),2f, Dynamic3DText.BLUE);
			s.pitch+=0.05f;
			break;
		}
		
		// The cap means catches only win back lost speed: at 0.97, a blue catch reaches 1.02 and
		// is held at 1.
		if(s.pitch > 1)
		{
			s.pitch = 1;
		}
		AudioPlayer.Instance.SetSpeed(s.pitch);
		obstacles.RemoveAt(0);
	}
	
	public override void notifyMiss(int type_)
	{
		base.notifyMiss(type_);
		// base has already reset the streak. While a life remains, a miss costs only that life.
		// After that, green misses cost 5 points and 0.02 pitch, and blue misses cost 15 points
		// and 0.05.
		if(lives >= 1)
		{
			lives--;
			return;
		}
		
		switch(type_)
		{
		case Obstacle.GREEN:
			stats.points-=5;
			mainSong.pitch-=0.02f;
			Dynamic3DText.Create("- 5",1f, Dynamic3DText.RED);
			break;
		case Obstacle.BLUE:
			stats.points-=15;
			mainSong.pitch-=0.05f;
			Dynamic3DText.Create("- 15",2f, Dynamic3DText.RED);
		break;
		
		}
		if(mainSong.pitch < 0.5f)
		{
			mainSong.pitch = 0.5f;
		}
		AudioPlayer.Instance.SetSpeed(mainSong.pitch);
	}
	
	public override IEnumerator CreateObstacles()
	{
		CreateObstaclesUnThreaded();
		yield return new WaitForFixedUpdate();
	}

	private void CreateObstaclesUnThreaded()
	{
		AudioAnalyzer aa = AudioAnalyzer.Instance;
		ArrayList beats = aa.getBeatIndices();
		CalculateSumsAndBorders();
		float g = URConfig.instance().analyzer_sensitivity;
		float greenValue = 1.0f -g;
		float blueValue = greenValue + 0.65f*g;
		foreach(int beat in beats)
		{
			int lane = FindLane(beat);
			
			GameObject go = null;
			float ratio = aa.GetBeatAt(beat); 
			if(ratio>=greenValue && ratio < blueValue)
			{
				go = ObstacleFactory.Instance.Create(beat,"ObstacleGreen", lane);
				stats.greenBlocks++;
			}
			if(ratio >= blueValue)
			{
				go = ObstacleFactory.Instance.Create(beat, "ObstacleBlue", lane);
				stats.blueBlocks++;
			}
		
			go.transform.parent = TrackGenerator.instance()._group.transform;
			savedObstacles.Add(go.GetComponent<Obstacle>());
		} 
		obstacles = (ArrayList)savedObstacles.Clone();
		Debug.Log("hold speed obstacles done");
	}
	
	
	public override string getStats()
	{
		System.DateTime timeOfDay = new System.DateTime();
		double millis = stats.time*1000;
		System.DateTime currentTime = timeOfDay.AddMilliseconds(millis);
		// Speed is the pitch as a percentage, so a pitch of 0.75 prints 75.
		string statsOut = "Speed: "+mainSong.pitch*100+"\nTime: "+currentTime.ToString("mm:ss:ff"); 
		
		statsOut+="\nLives: "+lives;
		return statsOut;
	}
	
	public override void GUIFunction()
	{
		base.GUIFunction();
	}
}

/*
 * Base for the game modes. It keeps the streak, the score factor and the pending obstacle list,
 * lays out the HUD from the screen size once at construction, and assigns lanes while subclasses
 * build blocks. A subclass's CreateObstacles fills savedObstacles and copies it into obstacles.
 * update then retires the front block as missed once playback passes it, while subclasses retire
 * it on a hit. CalculateSumsAndBorders must run before FindLane, which reads borders.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class URGameMode
{
	public GameStats stats;
	public string name;	
	
	protected float[] sums;
	protected float[] borders;
	/// <summary>
	/// -1 means no block has been placed yet, which easy mode in FindLane relies on.
	/// </summary>
	protected int lastLane = -1;
	/// <summary>
	/// Every built block in build order. obstacles is a shallow copy that shrinks during play, and
	/// Repeat copies it again.
	/// </summary>
	protected ArrayList savedObstacles = new ArrayList();
	
	protected int pointsFactor  = 0;
	protected int hitsInARow = 0;
		
	
	protected ArrayList obstacles;	
		
	private Texture2D pointsScreenTex;	
	
	private Rect pointsPos;
	private Rect pointsLabelPos;

	private Rect pointsGreenPos;
	private Rect pointsBluePos;
		
	private Rect multiPos;
	
	private GUISkin pointsSkin;	
	
	private Rect songProgressPos;

	
	public URGameMode()
	{
		name = "Gamemode: None";
		stats = new GameStats(AudioAnalyzer.Instance.getBeatIndices().Count, URConfig.instance().getGameModeName());
		hitsInARow = 0;
		pointsFactor = 1;
		
		pointsScreenTex = Resources.Load("textures/GUI/points") as Texture2D;
		Vector2 center = new Vector2(Screen.width/2, Screen.height/2);
		
		/*Songprogress*/
		songProgressPos.width = Screen.width*0.6f;
		songProgressPos.x = center.x - songProgressPos.width/2;
		songProgressPos.height = Screen.height*0.1f;
		songProgressPos.y = Screen.height - songProgressPos.height;
		
		/*Points*/
		pointsPos.width = 0.4f*Screen.width;
		pointsPos.height = 0.15f*Screen.height;
		pointsPos.x = center.x - pointsPos.width/2;
		pointsPos.y = 0;
		
		pointsLabelPos.width = pointsPos.width*0.3f;
		pointsLabelPos.height = pointsPos.height*0.3f;
		pointsLabelPos.x = center.x - pointsLabelPos.width/2;
		pointsLabelPos.y = 0;
		
		pointsGreenPos.width = pointsPos.width*0.15f;
		pointsGreenPos.height = pointsPos.height*0.25f;
		// The green and blue counters sit 18% in from each side of the points panel. Their y stays
		// 0, the Rect default.
		pointsGreenPos.x = pointsPos.x+ pointsPos.width*0.18f;
		
		pointsBluePos.width = pointsGreenPos.width;
		pointsBluePos.height = pointsGreenPos.height;
		pointsBluePos.x = pointsPos.xMax - pointsPos.width*0.18f - pointsBluePos.width;
		/*Multi*/
		multiPos.height = 0.15f*Screen.height;
		multiPos.width = 0.3f*Screen.width;
		multiPos.x = 0.1f*Screen.width;
		multiPos.y = 0;
		
		pointsSkin = Resources.Load("GUISkins/PointsGUI") as GUISkin;
	}
	
	public virtual void notifyHit(int type_)
	{
		// The factor rises by one at 10, 20, 35 and 50 hits in a row, so it runs from 1 to 5 and
		// stays at 5 beyond 50.
		hitsInARow++;
		if(hitsInARow == 10)
		{
			pointsFactor++;
		}
		if(hitsInARow == 20)
		{
			pointsFactor++;
		}
		if(hitsInARow == 35)
		{
			pointsFactor++;
		}
		if(hitsInARow == 50)
		{
			pointsFactor++;
		}
		
	}

	public virtual void notifyMiss(int type_)
	{	
		// A missed red block keeps the streak; any other type resets it to 1.
		if(type_!=Obstacle.RED)
		{
		hitsInARow = 0;
		pointsFactor = 1;
		}
	}
	
	public virtual void update()
	{
		// Adding the frame time means update expects one call per frame. A block counts as missed
		// once playback is more than 4 buffers past its index, and at most one block is retired
		// per call.
		stats.time+=Time.deltaTime;
		int pos = AudioPlayer.Instance.GetBufferPosition();
		if(obstacles.Count > 0
			&& pos > ((Obstacle)obstacles[0]).index+4)
		{
			notifyMiss(  ((Obstacle)obstacles[0]).type);
			obstacles.RemoveAt(0);
		}
	}
	
	public virtual string getStats()
	{
		// Seconds are added to DateTime's zero value only for formatting, so 75.5 s reads
		// 01:15:50, and whole hours are not shown.
		System.DateTime timeOfDay = new System.DateTime();
		double millis = stats.time*1000;
		System.DateTime currentTime = timeOfDay.AddMilliseconds(millis);
		return "Points: "+stats.points+"\nTime: "+currentTime.ToString("mm:ss:ff");
	}
	
	public virtual IEnumerator CreateObstacles()
	{
		yield return new WaitForFixedUpdate();
	}
	
	public virtual void Repeat()
	{
		obstacles = (ArrayList)savedObstacles.Clone();
	}
	
	public virtual void GUIFunction()
	{
		float progress = (float)AudioPlayer.Instance.GetBufferPosition()/AudioAnalyzer.Instance.lengthInBuffers; 
		GUIWidgets.SongProgressBar(songProgressPos,progress, false);
		
		GUI.DrawTexture(pointsPos, pointsScreenTex);
		GUI.Label(pointsGreenPos, stats.greenHits.ToString(), pointsSkin.GetStyle("GreenHits"));
		GUI.Label(pointsBluePos, stats.blueHits.ToString(), pointsSkin.GetStyle("BlueHits"));
		
		GUI.Label(pointsLabelPos, stats.points.ToString(), pointsSkin.GetStyle("Points"));
		GUIWidgets.MultiProgressBar(multiPos, pointsFactor); 
		
		
	}

	/// <summary>
	/// Scores each beat as analyzer strength times the absolute curve angle there, sorts the scores
	/// and takes num_lanes-1 borders at even steps. Example: 100 beats and 4 lanes give a step of
	/// 25, so the borders are sums[25], sums[50] and sums[75].
	/// </summary>
	protected void CalculateSumsAndBorders()
	{
		AudioAnalyzer aa = AudioAnalyzer.Instance;
		ArrayList beats = aa.getBeatIndices();
		
		float max = 0.0f;
		
		sums = new float[beats.Count];
		for(int i = 0; i < beats.Count; ++i)
		{
			sums[i] = aa.GetBeatAt((int)beats[i]) * Mathf.Abs(TrackGenerator.instance().GetCurveAngleAt((int)beats[i]));
			if(sums[i] > max)
				max = sums[i];
		}
		
		System.Array.Sort(sums);
			
		
		int counter = 0;
		borders = new float[URConfig.instance().num_lanes-1];
		for(int i=0; i < sums.Length && counter < borders.Length; ++i)
		{
			// With fewer beats than lanes every beat after the first is a border.
			if(i > 0 && i%Mathf.Max(1, sums.Length / URConfig.instance().num_lanes) == 0)
			{
				borders[counter++] = sums[i];
			}
		}
	}
	
	/// <summary>
	/// Scores the beat the same way and picks the highest lane whose lower border it reaches, or
	/// lane 0. With borders 2, 5 and 9, a score of 6 gives lane 2.
	/// </summary>
	protected int FindLane(int bufferPos)
	{	
		//lane with highest index			
		int lane = URConfig.instance().num_lanes-1;
		float currentValue = AudioAnalyzer.Instance.GetBeatAt(bufferPos) * Mathf.Abs(TrackGenerator.instance().GetCurveAngleAt(bufferPos));
		for(;lane > 0; lane--)
		{
			if(currentValue >= borders[lane-1])
			{
				break;
			}
		}
		
		// if we are in "easy" mode we have to check how many lanes we move.
		if(URConfig.instance().easy_blocks == true)
		{
			// The first block, or one in the same lane as the block before, stays where it is.
			if(lastLane == -1 || lastLane == lane)
			{
				lastLane = lane;
				return lane;
			}
			
			// Easy mode moves at most one lane from the previous block, so a jump from lane 0 to
			// lane 3 lands in lane 1.
			if(lane > lastLane)
			{
				lane = lastLane +1;
			}
			else if(lane < lastLane)
			{
				lane = lastLane - 1;
			}
		}
		
		Mathf.Clamp(lane, 0, URConfig.instance().num_lanes);
		
		lastLane = lane;
		return lane;
	}
}

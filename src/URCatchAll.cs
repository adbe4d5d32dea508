/*
 * A game mode where each beat strong enough for the thresholds becomes a green or blue block to
 * catch. CreateObstacles builds every block once and copies the list so that Repeat can restore
 * it, and notifyHit scores each catch. Each hit removes the front of the pending list, so hits are
 * taken to arrive in list order.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class URCatchAll : URGameMode
{
	public URCatchAll()
	{
		name = "CatchAll";
		stats = new GameStats(AudioAnalyzer.Instance.getBeatIndices().Count, URConfig.instance().getGameModeName());
		pointsFactor = 1;
		hitsInARow = 0;
	}
	
	public override void notifyHit(int type_)
	{
		base.notifyHit(type_);
		switch(type_)
		{
		case Obstacle.GREEN:
			stats.greenHits++;
			// Green scores 5 and blue 15, times the streak factor, so a blue catch at factor 3
			// gives 45.
			stats.points+= 5*pointsFactor;
			Dynamic3DText.Create("+ "+(5*pointsFactor),1f, Dynamic3DText.GREEN);
			break;
		case Obstacle.BLUE:
			stats.blueHits++;
			stats.points+=15*pointsFactor;
			Dynamic3DText.Create("+ "+(15*pointsFactor), 2f, Dynamic3DText.BLUE);
			break;
		
		}
		obstacles.RemoveAt(0);		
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
		foreach(int beat in beats)
		{
			int lane = FindLane(beat);
			
			// Higher sensitivity lowers both thresholds. At 0.4, green needs a ratio of at least
			// 0.6 and blue at least 0.86.
			float g = URConfig.instance().analyzer_sensitivity;
			float greenValue = 1.0f -g;
			float blueValue = greenValue + 0.65f*g;
			GameObject go = null;
			float ratio = aa.GetBeatAt(beat);
			if(ratio >=greenValue && ratio < blueValue)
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
	}
}

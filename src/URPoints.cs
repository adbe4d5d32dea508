/*
 * Implements the Points game mode. It creates one obstacle per detected beat, picking its color
 * from the beat strength against thresholds derived from analyzer sensitivity. Every obstacle goes
 * into savedObstacles, and a copy of that list becomes the working obstacles list. Each hit
 * updates stats, shows floating score text and removes the front entry of the working list.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Points GameMode.
/// The player gets points(stat.points) for each colored block he hits.
/// </summary>
public class URPoints : URGameMode{
	public URPoints(){
		name = "Points";
		stats = new GameStats(AudioAnalyzer.Instance.getBeatIndices().Count, URConfig.instance().getGameModeName());
		pointsFactor = 1;
		hitsInARow = 0;
	}


	/// <summary>
	/// Points mode. I'd rather leave the code redundant in favour of readability.
	/// </summary>
	/// <param name="type_">Type_.</param>
	public override void notifyHit(int type_) {
		base.notifyHit(type_);
		switch (type_){
		case Obstacle.GREEN:
			stats.greenHits++;
			stats.points += 5 * pointsFactor;
			Dynamic3DText.Create("+ " + 5 * pointsFactor, 1.0f, Dynamic3DText.GREEN);
			break;
		case Obstacle.BLUE:
			stats.blueHits++;
			stats.points += 15 * pointsFactor;
			Dynamic3DText.Create("+ " + 15 * pointsFactor, 2.0f, Dynamic3DText.BLUE);
			break;
		case Obstacle.RED:
			stats.redHits++;
			stats.points -= 25;
			Dynamic3DText.Create("- " + 25 * pointsFactor, 3.0f, Dynamic3DText.RED);
			hitsInARow = 0;
			pointsFactor = 1;
			break;
		}
		// The front entry is removed whatever color was hit, so the working list shrinks by one on
		// every hit.
		obstacles.RemoveAt(0);
	}

	public override IEnumerator CreateObstacles() {
		// All obstacles are built synchronously before the single yield, which waits for the next
		// fixed update.
		CreateObstaclesUnThreaded();
		yield return new WaitForFixedUpdate();
	}

	private void CreateObstaclesUnThreaded(){
		AudioAnalyzer aa = AudioAnalyzer.Instance;
		ArrayList beatLocations = aa.getBeatIndices();
		GameObject _obstacle;

		CalculateSumsAndBorders();
		float sensitivity	= URConfig.instance().analyzer_sensitivity;
		// With sensitivity 0.4, the bands are red [0.6, 0.64), green [0.64, 0.86) and blue from
		// 0.86. A beat of 0.62 makes red, 0.7 makes green and 0.9 makes blue.
		float redUpper 		= (1.0f - sensitivity);
		float greenUpper 	= redUpper + 0.1f * sensitivity;
		float blueUpper 	= redUpper + 0.65f * sensitivity;

		foreach(int beatLocation in beatLocations){
			int lane 	= FindLane(beatLocation);
			_obstacle 	= null;
			float value = aa.GetBeatAt(beatLocation);
			if(value >= redUpper && value < greenUpper){
				_obstacle = ObstacleFactory.Instance.Create(beatLocation, "ObstacleRed", lane);
				stats.redBlocks++;
			}
			if(value >= greenUpper && value < blueUpper){
				_obstacle = ObstacleFactory.Instance.Create(beatLocation, "ObstacleGreen", lane);
				stats.greenBlocks++;
			}
			if(value >= blueUpper){
				_obstacle = ObstacleFactory.Instance.Create(beatLocation, "ObstacleBlue", lane);
				stats.blueBlocks++;
			}
			_obstacle.transform.parent = TrackGenerator.instance()._group.transform;
			savedObstacles.Add(_obstacle.GetComponent<Obstacle>());
		}
		// ArrayList.Clone is a shallow copy, so removing items on hits leaves savedObstacles
		// whole.
		obstacles = (ArrayList)savedObstacles.Clone();

	}

	public override void GUIFunction(){
		base.GUIFunction();
	}
}

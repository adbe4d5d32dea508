/*
 * Race game mode that scores only green and blue hits; any other type, red included, leaves stats
 * unchanged.
 */
using UnityEngine;
using System;


public class URRace : URGameMode {
	public URRace(){
		stats= new GameStats(AudioAnalyzer.Instance.getBeatIndices().Count, URConfig.instance().getGameModeName());
	}

	public override void notifyHit(int type_) {
		switch (type_){
		case Obstacle.GREEN:
			stats.greenHits++;
			stats.points+=5;
			break;
		case Obstacle.BLUE:
			stats.blueHits++;
			stats.points+=15;
			break;
		}
	}
}

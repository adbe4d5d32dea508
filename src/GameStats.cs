/*
 * A per-run tally of a game mode's block counts, hits, points and elapsed seconds. reset clears
 * points, time and hits but keeps the block counts set while obstacles were built.
 */
using UnityEngine;



public class GameStats
{	
	public int numBlocks = 0;
	public int blueHits = 0;
	public int redHits = 0;
	public int greenHits = 0;
	
	public int blueBlocks = 0;
	public int redBlocks = 0;
	public int greenBlocks = 0;
	public float time = 0;
	
	public int points = 0;
	public string gameMode;
	
	public GameStats(int numBlocks_, string gameMode_)
	{
		gameMode = gameMode_;
		numBlocks = numBlocks_;
		greenBlocks = 0;
		blueBlocks = 0;
		redBlocks = 0;
		time = 0;
		blueHits = 0;
		greenHits = 0;
		redHits = 0;
	}
	
	public void reset()
	{
		points = 0;
		time = 0;
		blueHits = 0;
		greenHits = 0;
		redHits = 0;		
	}
}

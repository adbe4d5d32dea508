/*
 * Places obstacle prefabs on the generated track through one shared instance. Each Create first
 * loads the prefab for its type once and caches it by type. It then turns a lane into a lateral
 * position from 0 to 1; the lane is either given or chosen by a random walk kept in lastLane
 * across calls. Finally it instantiates the prefab there, oriented along the track.
 */
using UnityEngine;
using System.Collections;

public sealed class ObstacleFactory
{
	private ObstacleFactory() { }
	private static readonly ObstacleFactory instance = new ObstacleFactory();
	public static ObstacleFactory Instance
	{
		get
		{
			return instance;
		}
	}
	
	
	public string prefabPath = "prefabs/obstacles/";
	private Hashtable obstacles = new Hashtable();
	
	private int lastLane = URConfig.instance().num_lanes/2;
	
	private void LoadPrefab(string type)
	{
		if (!obstacles.ContainsKey(type))
		{
			string path = prefabPath + type;			
			obstacles[type] = Resources.Load(path, typeof(GameObject));
		}
	}
	
	private float GetXPositionAtLane(int lane)
	{
		float width = 1.0f/URConfig.instance().num_lanes;
		// Returns the centre of the lane: with 4 lanes, lane 1 gives 0.125 + 0.25 = 0.375.
		return width/2.0f + (float)lane/URConfig.instance().num_lanes;
	}
	
	private GameObject InstantiatePrefab(int bufferPos, string type, float xPos)
	{
		Vector3 normal_of_track = TrackGenerator.instance().getNormalAt(bufferPos, xPos);					
		Vector3 positionObstacle_on_track = TrackGenerator.instance().getPosAt(bufferPos, xPos) + normal_of_track;
		Vector3 track_forward = TrackGenerator.instance().getForwardAt(bufferPos);
		Quaternion rotationObstacle = Quaternion.LookRotation(track_forward, normal_of_track);
		
		GameObject ret = Object.Instantiate(obstacles[type] as GameObject, positionObstacle_on_track, rotationObstacle) as GameObject;			
		
		ret.transform.localScale = new Vector3(2.0f,2.0f,2.0f);
		// Lifts the obstacle by its scaled height along its own up axis, which LookRotation set to
		// the track normal.
		ret.transform.Translate(0, ret.transform.localScale.y, 0);
		
		ret.GetComponent<Obstacle>().index = bufferPos;
		ret.audio.volume = URConfig.instance().effect_volume;
		
		return ret;
	}
	
	public GameObject Create(int bufferPos, string type, int lane)
	{
		LoadPrefab(type);
		
		float xPos = GetXPositionAtLane(lane);					
		return InstantiatePrefab(bufferPos, type, xPos);
	}
	
	public GameObject Create(int bufferPos, string type)
	{
		LoadPrefab(type);
		
		// Choice 0 keeps the lane, 1 adds one and 2 subtracts one.
		int choice = (int) (Random.value * 3);
		switch(choice)
		{
			case 1:
				choice = 1; //left
				break;
			case 2:
				choice = -1; //right
				break;				
		}
		lastLane = lastLane + choice;
		
		// A step past the last lane is undone, e.g. with 3 lanes 2 + 1 = 3 becomes 2; a step below
		// zero clamps to 0.
		if(lastLane >= URConfig.instance().num_lanes)
		{
			lastLane--;
		}
		else if (lastLane < 0)
		{
			lastLane = 0;
		}
		
		float xPos = GetXPositionAtLane(lastLane);
		
		if(!URConfig.instance().easy_blocks) //if off, span the obstacle over whole track
			xPos = Random.value;
				
		return InstantiatePrefab(bufferPos, type, xPos);
	}
}

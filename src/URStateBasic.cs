using UnityEngine;

/**
 * The UnigineRacer states base class
 */
public class URStateBasic : MonoBehaviour
{
	/// <summary>
	/// Display name; each state sets it in its own Start.
	/// </summary>
	public string _name;
	public URGameMode gameMode;
	
	void Start () { }
	
	void Update () { }

	/// <summary>
	/// Removes only this component, not its GameObject.
	/// </summary>
	public void Destroy()
	{
		Destroy(this);
	}
	
	// Finish the StateItem
	virtual public void finish()
	{ }
	
	// Return the name of StateItem
	public string getName()
	{
		return _name;
	}
	
	// Return to the current StateItem - callback to state
	// This method could by used for pause like functions
	virtual public void resume()
	{ }
	
	/// <summary>
	/// Forwarded hit events; the type codes are interpreted by subclasses.
	/// </summary>
	virtual public void notifyHit(int type_)
	{ }
	
	virtual public void notifyMiss(int type_)
	{ }
	
	public URGameMode getCurrentGameMode()
	{
		return gameMode;
	}
}

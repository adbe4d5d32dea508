/*
 * Keeps the game's screen states on one stack behind a lazily created singleton: the constructor
 * puts the main menu at the bottom, callers push new states on top, and each state checks whether
 * it is the top before updating or drawing. Removing a state runs its finish after it is off the
 * stack, so finish sees the state below it.
 */
using UnityEngine;

class URStateManager
{
    private static volatile URStateManager _instance = null;
    private static object syncRoot = new System.Object();

    private static CStack _states;

    public static Texture2D URLOGO = null;
    
    private GameObject parent;

    private URStateManager()
    {
        _states = new CStack();
        parent = GameObject.Find("URMain");
        pushState(parent.AddComponent<URStateMainMenu>());
        URLOGO = (Texture2D)Resources.Load("textures/musicracer_logo_transparent");

    }

    //implementation of the singleton design pattern
    public static URStateManager instance()
    {
        // Double-checked locking: the outer test skips the lock once the instance exists, and the
        // inner one keeps two racing first callers from building two managers.
        if (_instance == null)
        {
            lock (syncRoot)
            {
                if (_instance == null)
                    _instance = new URStateManager();
            }
        }
        return _instance;
    }

    public void pushState(URStateBasic state_)
    {
        _states.push(state_);
    }

    public URStateBasic popState()
    {
        return _states.pop();
    }

    public URStateBasic top()
    {
        return _states.top();
    }

    public void removeTop()
    {
        URStateBasic top = _states.top();
        _states.removeTop();
        top.finish();
        top.Destroy();
    }

    public bool empty()
    {
        return _states.empty();
    }

    //pass through hits and misses to all states
    public void notifyHit(int type_)
    {
        _states.top().notifyHit(type_);
    }

    public void notifyMiss(int type_)
    {
        _states.top().notifyMiss(type_);
    }

    /// <summary>
    /// Stops at height 1, leaving the main menu pushed in the constructor; a state whose finish
    /// pushes another, such as the post-roll's, is removed on a later pass.
    /// </summary>
    public void BackToMainMenu()
    {
        while (_states.height() > 1)
        {
            removeTop();
        }

        //stop the music
        AudioPlayer p = GameObject.Find("URMain").GetComponent<AudioPlayer>();
        p.Stop();

        TrackGenerator.instance().clear();

        //move the camera back to its original position
        GameObject cameraObject = GameObject.Find("Main Camera");
        cameraObject.transform.position = Vector3.zero;
        cameraObject.transform.LookAt(Vector3.forward);
    }
}

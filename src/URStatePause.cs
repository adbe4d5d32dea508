/*
 * Pause screen shown above a running game: it draws only while it is the top state, and its
 * controls write straight into URConfig and apply most changes at once to the audio player, the
 * obstacles, the light or the camera's glow. Continue removes it, and its finish resumes the state
 * below; STOP removes it and pushes the stats screen.
 */
using UnityEngine;
using System.Threading;

public class URStatePause:URStateBasic
{
    // Use this for initialization
    void Start()
    {
        _name = "Pause";
        Screen.lockCursor = false;

    }

    // Update is called once per frame
    void Update()
    {
        if (this != URStateManager.instance().top())
            return;

     
    }

    void OnGUI()
    {
        if (this != URStateManager.instance().top())
            return;

        GUI.skin = GUISkins.instance().defaultSkin;
        Thread.Sleep(10);
        Rect pausedTextPosition = new Rect(10, 20, Screen.width - 20, 50);
        GUI.Box(pausedTextPosition, "Paused!");

        Rect continueButtonPos = new Rect(Screen.width / 2 - 125, 210, 250, 90);
        if (GUI.Button(continueButtonPos, "Continue"))
        {
            URStateManager.instance().removeTop();
        }

        //stop button
        Rect stopButtonPos = new Rect(Screen.width / 2 - 125, 320, 250, 90);
        if (GUI.Button(stopButtonPos, "STOP!"))
        {
            URStateManager.instance().removeTop();
            // The pause is removed first so its finish resumes the game beneath, then the stats
            // screen goes on top; the return stops drawing the rest of this pause screen.
            URStateManager.instance().pushState(gameObject.AddComponent<URStateStats>());
            return;
        }

        URConfig.instance().song_volume = GUIWidgets.LabeledSlider(20, 100, "Volume", 0, 1, URConfig.instance().song_volume);

        //update song volume
        if (GUI.changed)
        {
            AudioPlayer.Instance.Volume = URConfig.instance().song_volume;
            return;
        }

        URConfig.instance().effect_volume = GUIWidgets.LabeledSlider(20, 200, "Effect Volume", 0, 1, URConfig.instance().effect_volume);
        //update effect volume
        if (GUI.changed)
        {
            // The exact type test skips subclasses of Obstacle.
            for (int i = 0; i < TrackGenerator._obstacles.Count; i++)
            {
                var o = TrackGenerator._obstacles[i];
                if (o.GetType() == typeof(Obstacle))
                {
                    Obstacle curObstacle = (Obstacle)o;
                    curObstacle.setVolume(URConfig.instance().effect_volume);
                }
            }

            return;
        }

        // The slider runs 0 to 1 while the stored value runs 0 to 16: a stored 8 shows as 0.5, and
        // dragging to 0.25 stores 4.
        URConfig.instance().mouse_sensitivity = 16 * GUIWidgets.LabeledSlider(20, 300, "Control Sensitivity", 0, 1, URConfig.instance().mouse_sensitivity / 16);

        URConfig.instance().shadows = GUIWidgets.FramedToggle(20, 400, URConfig.instance().shadows, "Toggle Shadows", "  On/Off");
        //update shadows
        if (GUI.changed)
        {
            Light light = GameObject.Find("The Light").GetComponent("Light") as Light;

            light.shadows = URConfig.instance().shadows ? LightShadows.Hard : LightShadows.None;
            return;
        }

        URConfig.instance().glow = GUIWidgets.FramedToggle(20, 500, URConfig.instance().glow, "Glow", "  On/Off");
        //update glow
        if (GUI.changed)
        {
            GlowEffect g = GameObject.Find("Main Camera").GetComponent("GlowEffect") as GlowEffect;

            if (g == null)
                Debug.Log("Glow Effect not found");
            else
                g.enabled = URConfig.instance().glow;

            return;
        }
    }

    public override void finish()
    {
        URStateManager.instance().top().resume();
    }
}

/*
 * Event arguments that pass a WWW request to event handlers.
 */
using System;
using UnityEngine;


public class WWWEvent : EventArgs {
	public WWW www;
	
	// Constructor
	public WWWEvent(WWW www) {
		this.www = www;
	}

}

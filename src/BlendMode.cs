/*
 * Declares six enum values, Copy through Blend, numbered 0 to 5 by default.
 */
using UnityEngine;

public enum BlendMode
{
	Copy, 
	Multiply,       	
    MultiplyDouble, 
	Add,
	AddSmoooth,
	Blend
}

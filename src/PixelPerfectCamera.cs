/*
 * Each frame, sets the orthographic size so one unit spans pixelsToUnits pixels; 600 pixels high
 * at 100 gives 3.
 */
using UnityEngine;


[ExecuteInEditMode]
public class PixelPerfectCamera : MonoBehaviour
{

	public float pixelsToUnits = 100f;
	
	void Update ()
	{
		camera.orthographicSize = Screen.height / pixelsToUnits / 2f;
	}
}

/*
 * Each frame, sizes the orthographic camera so targetWidth pixels span the screen width; 640 on a
 * 1280x720 screen gives height 360 and size 1.8.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ScaleCamera : MonoBehaviour
{
	
	public int targetWidth = 640; 
	public float pixelsToUnits = 100f;
	
	void Update ()
	{
		int targetHeight = Mathf.RoundToInt((float)targetWidth / Screen.width * Screen.height);
		camera.orthographicSize = targetHeight / pixelsToUnits / 2f;
	}
	


}

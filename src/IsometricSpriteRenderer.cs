/*
 * Each frame, sets the sorting order to -10 times y, so lower objects draw in front.
 */
using UnityEngine;

[ExecuteInEditMode]
public class IsometricSpriteRenderer : MonoBehaviour
{
	void Update ()
	{
		renderer.sortingOrder = (int)(transform.position.y * -10f);
	}

}

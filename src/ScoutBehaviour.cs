/*
 * Stops the wastelander's movement whenever a pause begins.
 */
using UnityEngine.AI;
using UnityEngine;

public class ScoutBehaviour : WastelanderBehaviour
{
	public override void OnPause( bool value )
	{
		if ( value )
		{
			wastelander.movement.Stop();
		}
	}
}

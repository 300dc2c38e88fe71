/*
 * Keeps its game object alive across scene loads through DontDestroyOnLoad.
 */
using UnityEngine;

public class SoundManager : MonoBehaviour 
{
	void Awake ()
	{
		DontDestroyOnLoad (gameObject);
	}
}

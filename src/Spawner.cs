/*
 * Base spawner holding an id, with empty Init and SaveData hooks and LoadData returning false.
 */
using UnityEngine;

public class Spawner : AObject
{
	public string id;

	public virtual void Init(Zone zone)
	{
	}

	public virtual void SaveData()
	{
	}

	public virtual bool LoadData()
	{
		return false;
	}
}

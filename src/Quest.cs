/*
 * Stores a quest's initiated and completed flags in PlayerPrefs, keyed by player and quest id. It
 * reads them on every access, so no state is cached in the component.
 */
using UnityEngine;

public class Quest : MonoBehaviour
{
	public string id;
	public Dialog dialog;

	private string INITIATED { get { return string.Format("player.{0}.quest.{1}.initiated", Player.id, id); } }
	private string COMPLETED { get { return string.Format("player.{0}.quest.{1}.completed", Player.id, id); } }

	public bool initiated
	{
		get
		{
			// A missing key reads as 0, so a quest never touched counts as not initiated.
			return (PlayerPrefs.GetInt(INITIATED) > 0);
		}
		set
		{
			PlayerPrefs.SetInt(INITIATED, value ? 1 : 0);
		}
	}

	public bool completed
	{
		get
		{
			return (PlayerPrefs.GetInt(COMPLETED) > 0);
		}
		set
		{
			PlayerPrefs.SetInt(COMPLETED, value ? 1 : 0);
		}
	}

	public bool CheckAviability(Player player)
	{
		// Availability depends only on the completed flag; the player argument is unused.
		return !completed;
	}

	public virtual void Init()
	{
		initiated = true;
	}

	public virtual void Complete(Player player)
	{
		completed = true;
	}
}

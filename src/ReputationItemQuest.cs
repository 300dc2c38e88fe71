/*
 * Adds a reputation change, skipped when zero, before the base Complete stores the completed flag.
 */
using UnityEngine;

public class ReputationItemQuest : Quest
{
	public int reputation;

	public override void Complete(Player player)
	{
		if (reputation != 0)
			player.UpdateReputation(reputation);

		base.Complete(player);
	}
}

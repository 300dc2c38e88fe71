/*
 * Adds nothing to Quest and only gives a separate type with the base persistence.
 */
using UnityEngine;

public class ItemQuest : Quest
{
}

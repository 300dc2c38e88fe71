/*
 * Acts as an item container for a car that the player finishes by bringing components to it. Start
 * collects every not-yet-installed CarComponent into requiredComponents, and it registers a
 * TimeEngine listener that hides the car outside the Normal stage. Each FixedUpdate checks the
 * player's distance to the model against activeRadius to call OnPlayerEnter or OnPlayerLeave. On
 * entry, every CarComponent in the hero's inventory is moved into the car and installed. Then
 * either the remaining titles are shown, or the scenario's final scene starts. SetOpen animates
 * the doors and, from then on, switches off the enter and leave checks.
 */
using UnityEngine;
using System.Collections.Generic;

public class Car : ItemBox
{
	public Transform[] animatedComponents;
	public Vector3[] openedAngles;
	public Vector3[] closedAngles;
	public float animationTime;
	public AudioSource audioSource;
	public AudioClip openSound;
	public AudioClip closeSound;
	public AudioClip installSound;

	public List<CarComponent> components;
	public List<Item> requiredComponents;

	public float activeRadius;
	public Transform model;
	public Vector3 infoCenter;

	public enum AnimState { None, Close, Open }

	private bool entered;
	private bool hidden;
	private bool disabled;

	private AnimState animState;
	private float timer;

	private void Start()
	{
		RegisterElement();

		TimeEngine timeEngine = TimeEngine.Find();
		// The car starts hidden if the scene loads in a non-Normal stage; the handler below keeps
		// the flag in sync later.
		hidden = timeEngine.stage != TimeEngine.Stage.Normal;
		timeEngine.onStageChanged += OnTimeEngineStageChanged;

		for (int i = 0; i < components.Count; i++)
		{
			if (!components[i].installed)
				requiredComponents.Add(components[i]);
		}

		LoadItems();
	}

	private void OnTimeEngineStageChanged(TimeEngine timeEngine, TimeEngine.Stage stage)
	{
		if (stage == TimeEngine.Stage.Normal)
			hidden = false;
		else
		{
			hidden = true;
			// The entry state is reset here so that, when the stage returns to Normal, FixedUpdate
			// runs OnPlayerEnter again and shows the info anew.
			if (entered)
			{
				entered = false;
				player.controller.HideScenarioInfo();
			}
		}
	}

	private void FixedUpdate()
	{
		if (!hidden && !disabled)
		{
			if (entered)
			{
				if (Utils.IsRangeHigh(player.location, model.position, activeRadius))
					OnPlayerLeave(player);
			}
			else if (Utils.IsRangeLow(player.location, model.position, activeRadius))
				OnPlayerEnter(player);
		}

		if (animState != AnimState.None)
		{
			if (timer > 0)
			{
				timer -= Time.deltaTime;
				// Progress is the elapsed fraction. With animationTime 2 and timer 0.5, opening
				// gives 1 - 0.25 = 0.75 and closing gives 0.25. The last step can make timer
				// negative, and Slerp clamps that to the end pose.
				SetComponentsAnimation(animState == AnimState.Open ? 1f - timer / animationTime : timer / animationTime);
			}
			else
				animState = AnimState.None;
		}
	}

	private void SetComponentsAnimation(float progress)
	{
		for (int i = 0; i < animatedComponents.Length; i++)
		{
			// The three arrays are read in parallel, so both angle arrays need at least as many
			// entries as animatedComponents.
			Quaternion a = Quaternion.Euler(closedAngles[i]);
			Quaternion b = Quaternion.Euler(openedAngles[i]);
			animatedComponents[i].localRotation = Quaternion.Slerp(a, b, progress);
		}
	}

	public override void Open()
	{
		PlaySound(openSound);
	}

	public void SetOpen(bool value, bool animated = true)
	{
		if (animated)
		{
			PlaySound(value ? openSound : closeSound);
			animState = value ? AnimState.Open : AnimState.Close;
			timer = animationTime;
		}
		else
			SetComponentsAnimation(value ? 1f : 0f);

		// Nothing shown clears this flag, so after any SetOpen call the proximity checks stop,
		// while the animation block in FixedUpdate still runs.
		disabled = true;
	}

	private void OnPlayerEnter(Player player)
	{
		entered = true;

		List<CarComponent> items = player.hero.inventory.GetItems<CarComponent>();
		if (items.Count > 0)
		{
			string[] titles = new string[items.Count];
			while (items.Count > 0)
			{
				CarComponent item = items[0];
				// The write index counts up as the list shrinks. With 3 items, the passes fill
				// slots 3-3=0, then 1, then 2.
				titles[titles.Length - items.Count] = item.title;
				items.Remove(item);
				player.hero.RemoveItem(item);

				InstallComponent(item);
			}

			player.controller.ShowInstalledCarComponents(titles);
			PlaySound(installSound);
		}

		// This runs after installation, so just-installed parts drop out of the list. With nothing
		// missing, every later entry calls FinalScene again.
		string[] missings = GetMissingComponents();
		if (missings.Length > 0)
			player.controller.ShowScenarioInfo(missings, model.position + infoCenter);
		else
		{
			Scenario scenario = Scenario.Find();
			if (scenario != null)
				scenario.FinalScene();
		}
	}

	private void OnPlayerLeave(Player player)
	{
		entered = false;
		player.controller.HideScenarioInfo();
	}

	private string[] GetMissingComponents()
	{
		List<string> ret = new List<string>();
		for (int i = 0; i < requiredComponents.Count; i++)
			ret.Add(requiredComponents[i].title);

		return ret.ToArray();
	}

	private void InstallComponent(CarComponent component)
	{
		component.Install();
		for (int i = 0; i < requiredComponents.Count; i++)
		{
			// Matches by SameAs rather than by reference; one component meets one requirement.
			if (requiredComponents[i].SameAs(component))
			{
				requiredComponents.RemoveAt(i);
				break;
			}
		}
	}

	private void PlaySound(AudioClip clip)
	{
		audioSource.Stop();
		audioSource.clip = clip;
		audioSource.Play();
	}

	public override void SaveData()
	{
		ItemLibrary.SaveItems(ITEMS, items);
	}

	private void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.yellow;
		Gizmos.DrawWireSphere(pivot, bound);

		if (model != null)
		{
			Gizmos.color = Color.cyan;
			Gizmos.DrawWireSphere(model.position, activeRadius);
			Gizmos.DrawSphere(model.position + infoCenter, 0.1f);
		}
	}
}

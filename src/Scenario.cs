/*
 * Sets up and saves one play session of the scenario: where the player starts, which scattered
 * points hold the car components to collect, what the hero keeps after a death, and when the game
 * ends. Start branches on Player.session and, in the intro, recall and game sessions, builds a
 * random component layout or, in recall and game, loads the saved one. It then hooks hero death
 * and time engine stage events and initializes zones before raising onInitialized. Progress, days
 * and the layout are kept in PlayerPrefs under keys that include Player.id. World state is saved
 * on entering battle and on a death, and on pause or quit while the run is not finished.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Scenario : MonoBehaviour 
{
	[Serializable]
	public class IntroInfo
	{
		public Transform introPoint;
		public WitnessSpawner witnessSpawner;
		public ItemLocationInfo itemLocationInfo;
	}

	[Serializable]
	public class ItemsKit
	{
		public string name;
		public Item[] items;
	}

	const int MIN_ITEMS_PENALTY_DIFFICLTY = 0;

	public Player player;
	public Map map;
	public MiniMapController miniMapController;
	public TimeEngine timeEngine;
	public Car car;
	public RecallStorageBox recallStorage;
	public Item[] recallKit;
	public SaviorSpawner saviorSpawner;
	public List<ItemLocationInfo> itemsPoints;
	public List<Quest> sideQuests;
	public List<Zone> zones;
	public Zone finalZone;
	public BossSpawner bossSpawner;
	public Transform defaultStartPoint;
	public Transform introStartPoint;
	public Transform recallStartPoint;
	public Transform finalStartPoint;
	public Transform finalEscapePoint;
	public TradePoint[] tradePoints;
	public ItemsKit[] startKits;
	public IntroInfo introInfo;
	public ItemBox[] itemBoxes;
	public Spawner[] spawners;
	public ItemBox[] reservedStorages;

	/// <summary>
	/// Range that StoreHeroItems uses, through the player's progress, to set the share of droppable
	/// items kept after a death.
	/// </summary>
	public Interval recallSaveRate = new Interval(0.4f, 0.7f);
	public event Action<Scenario> onInitialized;

	/// <summary>
	/// Points that currently hold a component item; GetItemLocationInfo searches only these.
	/// </summary>
	List<ItemLocationInfo> activeItemPoints = new List<ItemLocationInfo>();
	Map.Location startLocation;
	/// <summary>
	/// Links each placed component item to its point, so a pickup can release the point and a save
	/// can record its index.
	/// </summary>
	Dictionary<Item, ItemLocationInfo> itemsMap = new Dictionary<Item, ItemLocationInfo>();
	
	string ITEMS_MAP
	{
		get { return string.Format("player.{0}.scenario.items.map", Player.id); }
	}

	/// <summary>
	/// Set on a hero death or game over; while true, battle, pause and quit skip saving the player
	/// and scenario.
	/// </summary>
	public bool finished
	{
		get;
		private set;
	}

	public static int days
	{
		get { return PlayerPrefs.GetInt (string.Format ("player.{0}.scenario.days", Player.id), 0); }
		set { PlayerPrefs.SetInt (string.Format ("player.{0}.scenario.days", Player.id), value); }
	}

	static Scenario scenarioReference;
	public static Scenario Find ()
	{
		if (scenarioReference == null) 
		{
			scenarioReference = FindObjectOfType<Scenario> ();
		}

		return scenarioReference;
	}

	public static float maxProgress
	{
		get 
		{ 
			return PlayerPrefs.GetFloat (string.Format ("player.{0}.scenario.progress", Player.id), 0.0F);
		}

		set
		{ 
			PlayerPrefs.SetFloat (string.Format ("player.{0}.scenario.progress", Player.id), value);
		}
	}

	void Start () 
	{		
		switch (Player.session) 
		{
		case Player.Session.Intro:
			startLocation = new Map.Location (introStartPoint.position, introStartPoint.rotation);
			InitNewScenario ();
			SaveScenarioData ();
			break;
		case Player.Session.Recall:
			if (!LoadScenarioData ()) 
			{
				InitNewScenario ();
				SaveScenarioData ();
			}

			// Each recall puts fresh copies of the recall kit into the recall storage box.
			for (int i=0; i < recallKit.Length; i++) 
			{
				recallStorage.PutItem(recallKit[i].Instantiate());
			}

			saviorSpawner.Init(null);
			startLocation = new Map.Location (recallStartPoint.position, recallStartPoint.rotation);
			timeEngine.SetStage(TimeEngine.Stage.Normal);
			StartScenario();
			break;
		case Player.Session.Game:
			if (!LoadScenarioData ()) 
			{
				InitNewScenario ();
				SaveScenarioData ();
			}
			
			startLocation = new Map.Location (defaultStartPoint.position, defaultStartPoint.rotation);
			// The default point is a fallback that a saved hero location may replace through the
			// ref argument.
			Player.LoadHeroLocation (ref startLocation);
			timeEngine.SetStage(TimeEngine.Stage.Normal);
			break;
		case Player.Session.Final:
			startLocation = new Map.Location (finalStartPoint.position, finalStartPoint.rotation);
			car.SetOpen(false, true);
			break;
		}

		player.onHeroDied += OnHeroDied;
		timeEngine.onStageChanged += OnTimeEngineStageChanged;
		
		zones = Zone.FindAll ();
		
		for (int i = 0; i < zones.Count; i++) 
		{
			zones[i].Init();
		}

		// Raised last, so listeners see the start location set and the zones initialized.
		if (onInitialized != null)
		{
			onInitialized(this);
		}
	}

	void OnTimeEngineStageChanged (TimeEngine timeEngine, TimeEngine.Stage stage)
	{
		if (stage == TimeEngine.Stage.Battle) 
		{
			// Entering battle saves the player and world unless the run has ended.
			if (!finished) 
			{
				player.SaveData ();
				SaveScenario ();
			}
		}
		else 
		if (stage == TimeEngine.Stage.Normal) 
		{
			// In the final session, a return to normal time ends the game.
			if (Player.session == Player.Session.Final) 
			{
				GameOver();
			}
		}
	}

	void OnHeroDied (Player player, Hero hero)
	{
		if (Player.session == Player.Session.Final)
			return;
		
		// The death counts as a new day, and finished blocks later saves in this scene;
		// SaveScenario below does not check the flag, so this one save still runs.
		days++;
		
		finished = true;
		
		StoreHeroItems (hero);
		
		SaveScenario ();
		
		player.Recall ();
		player.controller.Respawn ();
	}
	
	void InitNewScenario ()
	{
		List<CarComponent> carComponents = new List<CarComponent> (car.components);
		List<ItemLocationInfo> itemPoints = new List<ItemLocationInfo> (itemsPoints);

		//init intro item
		int itemIndex = UnityEngine.Random.Range (0, carComponents.Count);
		Item introItem = carComponents [itemIndex].Instantiate ();
		
		ItemLocationInfo introPoint = introInfo.itemLocationInfo;
		introPoint.Init (introItem);
		itemsMap.Add (introItem, introPoint);
		activeItemPoints.Add (introPoint);

		carComponents.RemoveAt (itemIndex);
		// Remove does nothing if the intro point is not in itemsPoints.
		itemPoints.Remove (introPoint);

		for (int i = 0; i < carComponents.Count; i ++) 
		{
			if (itemPoints.Count > 0) 
			{
				Item item = carComponents[i].Instantiate ();
				ItemLocationInfo itemPoint = itemPoints[UnityEngine.Random.Range(0, itemPoints.Count)];
				itemPoint.Init(item);
				activeItemPoints.Add(itemPoint);
				itemsMap.Add(item, itemPoint);

				itemPoints.Remove(itemPoint);
			}
			else
				break;
		}

		// Points left without a component are initialized empty.
		for (int i=0; i < itemPoints.Count; i++) 
		{
			itemPoints[i].Init(null);
		}

		// The starting kit is added on the first hero spawn after a new scenario is built.
		player.onHeroSpawned += OnHeroSpawned;
	}

	void OnHeroSpawned(Player player, Hero hero)
	{
		// Unsubscribing first means the kit is added once; Player.difficulty is used as the index
		// into startKits.
		player.onHeroSpawned -= OnHeroSpawned;

		ItemsKit kit = startKits [Player.difficulty];
		for (int i = 0; i < kit.items.Length; i ++) 
		{
			Item item = kit.items[i];
			hero.AddItem (item.Instantiate());
		}
	}
	
	/// <summary>
	/// Stores, for each car component in order, the index in itemsPoints of the point holding its
	/// item. A component with no mapped item keeps -1. The order of car.components and itemsPoints
	/// must stay the same between saves.
	/// </summary>
	void SaveScenarioData ()
	{
		int[] indexies = new int[car.components.Count];
		
		for (int i = 0; i < car.components.Count; i ++) 
		{
			CarComponent component = car.components [i];
			indexies[i] = -1;
			foreach (Item item in itemsMap.Keys) 
			{
				if (component.SameAs(item))
				{
					// IndexOf gives -1 when the mapped point is not in itemsPoints, as with an
					// intro point kept outside that list.
					indexies[i] = itemsPoints.IndexOf(itemsMap[item]);
					break;
				}
			}
		}
		
		PlayerPrefsX.SetIntArray (ITEMS_MAP, indexies);
	}
	
	//return true if scenario data is loaded and items is restored
	bool LoadScenarioData ()
	{
		if (PlayerPrefs.HasKey (ITEMS_MAP))
		{			
			int[] indexies = PlayerPrefsX.GetIntArray(ITEMS_MAP);
			List<ItemLocationInfo> itemPoints = new List<ItemLocationInfo> (itemsPoints);

			// Stops at the shorter of the saved array and car.components, so components beyond the
			// saved array are not placed.
			for (int i = 0; i < car.components.Count && i < indexies.Length; i++) 
			{
				// A part that had no free point is not placed.
				if (indexies[i] < 0)
					continue;

				CarComponent component = car.components[i];
				ItemLocationInfo itemPoint = itemsPoints[indexies[i]];

				// An installed component or a released point leaves its point empty; otherwise the
				// item is rebuilt at the saved point and tracked again.
				if (component.installed)
				{
					itemPoint.Init(null);
				}
				else
				if (itemPoint.released)
				{
					itemPoint.Init(null);
				}
				else
				{
					Item item = itemPoint.Restore(component);
					activeItemPoints.Add(itemPoint);
					itemsMap.Add(item, itemPoint);
				}

				// Each handled point leaves the pool, and the points still in it are cleared
				// below.
				itemPoints.Remove(itemPoint);
			}

			for (int i=0; i < itemPoints.Count; i++) 
			{
				itemPoints[i].Init(null);
			}

			// The result depends only on the key existing, even when no item was restored.
			return true;
		}
		
		return false;
	}

	public bool IsBossDefeated ()
	{
		// A hidden final zone counts as not defeated; once it is shown, any BossSpawner with a
		// live wastelander means not defeated, and other spawners are ignored.
		if (finalZone.show) 
		{
			for (int i=0; i < finalZone.spawners.Count; i++) 
			{
				BossSpawner boss = finalZone.spawners[i] as BossSpawner;
				if (boss != null && boss.wastelander != null)
					return false;
			}

			return true;
		}

		return false;
	}

	public void Quit()
	{
		// Saves only during normal time of an unfinished run, while PlayerPrefs.Save flushes
		// whatever was written in either case.
		if (!finished && timeEngine.stage == TimeEngine.Stage.Normal) 
		{
			player.SaveData();
			SaveScenario();
		}

		PlayerPrefs.Save();
	}

	public void GameOver()
	{
		timeEngine.Pause(true);

		finished = true;
		
		Player.session = Player.Session.Finished;
		// Removing the death handler keeps a later death from recalling the hero and saving again.
		player.onHeroDied -= OnHeroDied;
		
		player.controller.GameOver ();
	}

	public Wastelander SpawnBoss()
	{
		// Shows and initializes the final zone, then returns the wastelander held by bossSpawner.
		finalZone.show = true;
		finalZone.Init ();

		return bossSpawner.wastelander;
	}
	
	public void IntroCompleted()
	{
		Player.session = Player.Session.Game;
		timeEngine.SetStage (TimeEngine.Stage.Normal);
	}

	public void FinalScene()
	{
		Player.session = Player.Session.Final;
		car.SetOpen (false, true);

		timeEngine.SetStage (TimeEngine.Stage.CutScene);
	}

	public void InitFinalBattle()
	{
		for (int i=0; i < finalZone.spawners.Count; i++) 
		{
			BossSpawner boss = finalZone.spawners[i] as BossSpawner;
			if (boss != null && boss.wastelander != null)
			{
				boss.wastelander.loyalty = -1;
			}
		}
	}
	
	public void StartScenario()
	{
		Player.session = Player.Session.Game;
	}

	public Map.Location GetStartLocation()
	{
		return startLocation;
	}
	
	public void OnQuestItemInit (Item item)
	{
		//do nothing
	}
	
	public void OnQuestItemTaken (Item item)
	{
		// Taking a tracked component item releases its point, which LoadScenarioData later treats
		// as emptied.
		if (itemsMap.ContainsKey (item)) {
			itemsMap [item].Release ();
		}
	}
	
	public void OnQuestItemRemoved (Item item)
	{
		// A removed quest item goes into a random reserved storage box, which is closed if it was
		// open.
		ItemBox box = reservedStorages [UnityEngine.Random.Range(0, reservedStorages.Length)];
		box.PutItem (item);

		if (box.opened) {
			box.Close ();
		}
	}

	public ItemLocationInfo GetItemLocationInfo(Vector3 point)
	{
		ItemLocationInfo closestPoint = null;
		float distance = Mathf.Infinity;
		for (int i = 0; i < activeItemPoints.Count; i ++) 
		{
			ItemLocationInfo itemPoint = activeItemPoints[i];
			if (itemPoint.discovered == false)
			{
				// Squared distances rank points the same as real distances without a square root;
				// the result is null when every active point is discovered or none exist.
				float itemPointDistance = (point - itemPoint.position).sqrMagnitude;
				if (itemPointDistance < distance)
				{
					closestPoint = itemPoint;
					distance = itemPointDistance;
				}
			}
		}
		
		return closestPoint;
	}
	
	public Quest GetSideQuest(string id)
	{
		if (sideQuests.Count > 0) 
		{
			// The chosen quest is removed from sideQuests, so each is handed out at most once, and
			// the result is null when the list is empty.
			Quest quest = sideQuests[UnityEngine.Random.Range(0, sideQuests.Count)];
			sideQuests.Remove(quest);
			return quest;
		}
		
		return null;
	}

	public void SaveScenario()
	{
		float progress = player.GetProgress ();
		// maxProgress only rises, never falls.
		if (progress > maxProgress) 
		{
			maxProgress = progress;
		}

		miniMapController.SaveData ();
		car.SaveData ();

		for (int i = 0; i < itemBoxes.Length; i ++) 
		{
			itemBoxes[i].SaveData();
		}
		
		for (int i = 0; i < spawners.Length; i++) 
		{
			spawners[i].SaveData();
		}
	}

	public void StoreHeroItems(Hero hero)
	{
		// Above the lowest difficulty, quest items in the inventory and equipped items go to
		// recall storage and a random share of the rest is kept; at the lowest difficulty every
		// inventory item is stored.
		if (Player.difficulty > MIN_ITEMS_PENALTY_DIFFICLTY)
		{
			List<Item> items = hero.inventory.items;
			List<Item> loseItems = new List<Item>();
			for (int i=0; i < items.Count; i++)
			{
				Item item = items[i];
				if (item.quest) 
				{
					recallStorage.PutItem (item);
				}
				else
				{
					loseItems.Add(item);
				}
			}

			for (int i=0; i < hero.equippedItems.Count; i++) 
			{
				Item item = hero.equippedItems[i];
				recallStorage.PutItem (item);
				loseItems.Remove(item);
			}

			// The share is recallSaveRate.Lerp of 1 minus progress; with 10 droppable items and a
			// share of 0.4, 4 random items are kept and 6 lost.
			int keepCount = Mathf.RoundToInt(loseItems.Count * recallSaveRate.Lerp (1 - player.GetProgress()));
			while (keepCount > 0) 
			{
				Item item = loseItems[UnityEngine.Random.Range(0, loseItems.Count)];
				recallStorage.PutItem (item);
				loseItems.Remove (item);
				keepCount--;
			}
		}
		else
		{
			List<Item> items = hero.inventory.items;
			for (int i=0; i < items.Count; i++)
			{
				recallStorage.PutItem (items [i]);
			}
		}

		recallStorage.opened = false;
	}

	
	void OnApplicationPause (bool pause)
	{
		if (pause) 
		{
			// Same save rule as Quit, applied when the application is paused.
			if (!finished && timeEngine.stage == TimeEngine.Stage.Normal) 
			{
				player.SaveData();
				SaveScenario();
			}
			
			PlayerPrefs.Save();
		}
	}
	
	void OnApplicationQuit ()
	{
		if (!finished && timeEngine.stage == TimeEngine.Stage.Normal) 
		{
			player.SaveData();
			SaveScenario();
		}
		
		PlayerPrefs.Save();
	}


	Wastelander GetClosesTrader(Vector3 point)
	{
		float distance = Mathf.Infinity;
		Wastelander closestTrader = null;
		
		for (int i=0; i < tradePoints.Length; i++)
		{
			if (tradePoints[i].trader != null)
			{
				// Finds the nearest trader by squared distance among trade points that have one,
				// or null if none do.
				float traderDistance = (tradePoints[i].trader.position - point).sqrMagnitude;
				
				if (traderDistance < distance)
				{
					distance = traderDistance;
					closestTrader = tradePoints[i].trader;
				}
			}
		}

		return closestTrader;
	}

	[ContextMenu("Get Datastore Elements")]
	public void GetDataStoreElements()
	{
		// Editor menu action that fills the save lists with every ItemBox and Spawner in the
		// scene.
		itemBoxes = FindObjectsOfType<ItemBox> ();
		spawners = FindObjectsOfType<Spawner> ();
	}

	[ContextMenu("Check IDs")]
	void CheckIds()
	{
		for (int i=0; i < itemBoxes.Length; i++) 
		{
			ItemBox b1 = itemBoxes[i];

			for (int j=0; j < itemBoxes.Length; j++) 
			{
				ItemBox b2 = itemBoxes[j];
				
				// Each duplicated id is logged once per ordered pair, so two boxes sharing an id
				// log it twice.
				if (b1 != b2 && b1.id == b2.id)
				{
					Debug.Log (b1.id);
				}
			}
		}

		for (int i=0; i < spawners.Length; i++) 
		{
			Spawner s1 = spawners[i];
			
			for (int j=0; j < spawners.Length; j++) 
			{
				Spawner s2 = spawners[j];
				
				if (s1 != s2 && s1.id == s2.id)
				{
					Debug.Log (s1.id);
				}
			}
		}


		Debug.Log ("Done.");
	}
}

/*
 * Spawns the trader and hands it to tradePoint only while no kill is recorded. The trader's
 * destruction writes the kill to PlayerPrefs at once, so later sessions skip it. SaveData only
 * forwards to tradePoint.
 */
using UnityEngine;

public class TradeSpawner : Spawner
{
	public Wastelander wastelanderPrefab;
	public TradePoint tradePoint;

	string KILLED
	{
		get
		{
			return string.Format("player.{0}.wastelander.{1}.killed", Player.id, id);
		}
	}

	public bool killed
	{
		get
		{
			return PlayerPrefs.GetInt(KILLED, 0) > 0;
		}
		set
		{
			PlayerPrefs.SetInt(KILLED, value ? 1 : 0);
		}
	}

	public override void Init(Zone zone)
	{
		if (killed == false)
		{
			Wastelander trader = wastelanderPrefab.Instantiate<Wastelander>(position, rotation, id);
			trader.onDestroyed += OnWastelanderDestroyed;
			tradePoint.InitTrader(trader);
		}
	}

	void OnWastelanderDestroyed(Target target)
	{
		killed = true;
	}

	public override void SaveData()
	{
		tradePoint.SaveData();
	}
}

using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// An element that can be attacked: it has health, may wear armour and dies at 0 health.
/// </summary>
public class Target : InteractiveElement {
	/// <summary>
	/// The floating text over a target. ShowMessage queues a message, shown one after another
	/// every interval; ShowImmediateMessage shows it at once. A shown message is dropped after
	/// showTime.
	/// </summary>
	public class Messanger : MonoBehaviour {
		public enum MessageType {
			Damage, Points, Crit
		}

		public class Message {
			public string text;
			public MessageType type;
			public float time;

			public Message(string text, MessageType type) {
				this.text = text;
				this.type = type;
			}
		}

		public float showTime = 1.5f;
		public float interval = 0.5f;

		readonly Queue<Message> queue = new Queue<Message>();
		float lastShowTime = float.MinValue;

		public List<Message> messages { get; } = new List<Message>();

		public void ShowMessage(string message) {
			ShowMessage(message, MessageType.Damage);
		}

		public void ShowMessage(string message, bool crit) {
			ShowMessage(message, crit ? MessageType.Crit : MessageType.Damage);
		}

		public void ShowMessage(string message, MessageType type) {
			queue.Enqueue(new Message(message, type));
		}

		public void ShowImmediateMessage(string message, MessageType type) {
			Show(new Message(message, type));
		}

		void Update() {
			messages.RemoveAll(message => Time.time - message.time >= showTime);
			if (queue.Count > 0 && Time.time - lastShowTime >= interval) {
				Show(queue.Dequeue());
				lastShowTime = Time.time;
			}
		}

		void Show(Message message) {
			message.time = Time.time;
			messages.Add(message);
		}
	}

	public float maxHealth = 100f;
	/// <summary>
	/// Battle experience given for killing the target, per point of its maxHealth.
	/// </summary>
	public float experienceRate = 0.1f;
	/// <summary>
	/// Per aimed body part (0 body, 1 head, 2 arms, 3 legs): the share of the hit chance left,
	/// and the damage multiplier.
	/// </summary>
	public float[] partHitRates = { 1f, 0.5f, 0.75f, 0.75f };
	public float[] partDamageRates = { 1f, 2f, 0.75f, 0.75f };

	public event Action<Target, Hit> onHit;
	public event Action<Target> onDestroyed;

	public float healthCondition { get; protected set; }
	public Armor equippedArmor { get; protected set; }
	public Target.Messanger messanger { get; private set; }

	public bool alive { get { return healthCondition > 0; } }
	public float armor { get { return equippedArmor != null ? equippedArmor.armor : 0f; } }
	public int healthToInt { get { return Mathf.CeilToInt(healthCondition); } }
	public int armorToInt { get { return Mathf.RoundToInt(armor); } }

	protected virtual void Awake() {
		messanger = GetComponent<Target.Messanger>();
		healthCondition = maxHealth;
	}

	protected virtual void Start() {
		RegisterElement();
	}

	public float GetHitChance(int targetPart, float hitChance) {
		return Mathf.Clamp01(hitChance * partHitRates[targetPart]);
	}

	public float GetBattleExperience() {
		return maxHealth * experienceRate;
	}

	/// <summary>
	/// Takes a blow on targetPart: the part's damage rate applies, the armour is taken off (not
	/// below 0), onHit is raised, and at 0 health the target dies.
	/// </summary>
	public Hit TakeHit(float damage, int targetPart) {
		Hit hit = new Hit(Mathf.Max(0f, damage * partDamageRates[targetPart] - armor));
		healthCondition = Mathf.Max(0f, healthCondition - hit.damage);
		if (onHit != null) onHit(this, hit);
		if (!alive) {
			Die();
		}
		return hit;
	}

	/// <summary>
	/// Removes the target from the scene: raises onDestroyed, then destroys its GameObject.
	/// </summary>
	public void Destroy() {
		if (onDestroyed != null) onDestroyed(this);
		UnityEngine.Object.Destroy(gameObject);
	}

	protected virtual void Die() {
		Destroy();
	}
}

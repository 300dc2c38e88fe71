using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Where the hero's kept items wait after a death. Unlike other boxes, the saved items are added to
/// what it already holds, so the recall kit put in at the session start is kept whatever the order
/// of the starts.
/// </summary>
public class RecallStorageBox : ItemBox {
	void Start() {
		RegisterElement();

		List<Item> saved = ItemLibrary.LoadItems(ITEMS);
		for (int i = 0; i < saved.Count; i++) {
			PutItem(saved[i]);
		}
	}
}

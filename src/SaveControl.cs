/*
 * Writes and reads one text file in persistentDataPath: the souls total in invariant culture, then
 * the number bought in each of the four rows of Player.Upgrades, separated by spaces. Load replays
 * each bought upgrade through Player.Upgrade, so HP, damage and bone level are worked out again,
 * and leaves only the next unbought button of each row interactable. With no file, Load changes
 * nothing.
 */
using UnityEngine;
using System.Globalization;
using System.IO;

public class SaveControl : MonoBehaviour {
	static SaveControl instance = null;
	public static SaveControl Instance {
		get{ return instance; }
	}

	string SavePath {
		get{ return Path.Combine (Application.persistentDataPath, "save.txt"); }
	}

	void Awake() {
		instance = this;
	}

	// Souls, then the upgrades bought in each shop row
	public void Save() {
		File.WriteAllText (SavePath, Score.Instance.currency.ToString (CultureInfo.InvariantCulture) + " " + string.Join (" ", GuiManager.Instance.player.Upgrades));
	}

	public void Load() {
		if (!File.Exists (SavePath)) {
			return;
		}
		string[] data = File.ReadAllText (SavePath).Split (' ');
		Score.Instance.currency = float.Parse (data[0], CultureInfo.InvariantCulture);
		for (int row = 0; row < 4; row++) {
			int bought = int.Parse (data[row + 1]);
			for (int i = 0; i < 4; i++) {
				// Bought ones off, the next of the row on
				if (i < bought) {
					GuiManager.Instance.player.Upgrade (row * 4 + i);
				}
				GuiManager.Instance.ShopButtons[row * 4 + i].interactable = i == bought;
			}
		}
	}
}

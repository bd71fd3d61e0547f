using UnityEngine;

public class Score : MonoBehaviour {
	static Score instance = null;
	public static Score Instance {
		get{ return instance; }
	}

	public int points; // bones this level
	public float currency; // souls in the bank
	public int ScoreLevel; // bone upgrades bought
	public int KillCount; // falls by one a kill

	void Awake() {
		instance = this;
	}

	public void AddPoints(int amount) {
		points += amount;
	}

	// Expert Sheep Slayer and Expert Man Slayer add 20%
	public void AddPoints(string kill) {
		int bones = kill == "sheep" ? 20 : 100;
		if (ScoreLevel >= (kill == "sheep" ? 1 : 2)) {
			bones += bones / 5;
		}
		AddPoints (bones);
	}

	public void SetPoints(int amount) {
		points = amount;
	}

	// Scavenger earns 13% more souls
	public void BankPoints() {
		currency += ScoreLevel >= 3 ? points * 1.13f : points;
	}
}

using UnityEngine;

public class Player : MonoBehaviour {
	public bool hiding;
	public GameObject blood;

	public float HPMax = 100;
	public float HPCurrent = 100;
	public float Damage = 6;

	// Upgrades bought in each shop row: HP, damage, healing, bones
	public int[] Upgrades = new int[4];

	GuiFloatingHealthBar healthBar;

	void Start () {
		healthBar = GetComponentInChildren<GuiFloatingHealthBar> ();
	}

	void Update () {
		// Regeneration heals 1% a second during gameplay
		if (Upgrades[2] == 4 && GuiManager.Instance.iState == GuiManager.GuiStates.Gameplay) {
			HPCurrent = Mathf.Min (HPMax, HPCurrent + HPMax * 0.01f * Time.deltaTime);
		}
		if (healthBar != null) {
			healthBar.HpPercent = HPCurrent / HPMax;
		}
	}

	public void TakeDamage(float damage) {
		HPCurrent -= damage;
		AudioManager.Instance.PlayerHitFX();
		if (HPCurrent <= 0) {
			GuiManager.Instance.PlayerDeath();
		}
	}

	public void SetHP(string amount) {
		if (amount == "Full") {
			HPCurrent = HPMax;
		}
	}

	// Tap on a hunter
	public void Attack(Hunter hunter) {
		AudioManager.Instance.PlayerAttackFX();
		hunter.TakeDamage (Damage);
	}

	// A row's upgrades are bought in order, so the ID tells how many of the row are bought
	public void Upgrade(int id) {
		Upgrades[id / 4] = id % 4 + 1;
		if (id / 4 == 0) {
			HPMax *= 1.2f;
		} else if (id / 4 == 1) {
			Damage *= 1.5f;
		} else if (id / 4 == 3) {
			Score.Instance.ScoreLevel = Upgrades[3];
		}
	}

	// Level 1 is a sheep kill, 2 a hunter kill; each needs that many healing upgrades
	public void HealPlayer(int level) {
		if (Upgrades[2] < level) {
			return;
		}
		float heal = HPMax * 0.1f * level;
		if (Upgrades[2] >= 3) {
			heal *= 2;
		}
		HPCurrent = Mathf.Min (HPMax, HPCurrent + heal);
	}
}

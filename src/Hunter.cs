/*
 * Controls an enemy that patrols waypoints, chases and shoots the player after seeing them, and
 * dies when its health runs out. Start gathers active Waypoint-tagged objects and picks a random
 * first one. Update waits WaitTime at each waypoint before pathing to the next, and wraps to the
 * first after the last. The trigger callbacks set spotted after a line-of-sight check and a hiding
 * check. While spotted, each Update repaths to the player and fires whenever the attack cooldown
 * allows. All of this freezes while GuiManager's TutorialState is 0 or its state is not Gameplay.
 */
using UnityEngine;
using System.Collections.Generic;
using Pathfinding;

public class Hunter : MonoBehaviour {
	public Seeker seeker;
	public AIPath mover;
	public float HPMax = 12;
	public float HPCurrent;
	public GameObject target;
	public GameObject bullet;
	public GameObject gun;

	public bool isWaiting = true;
	public float WaitTimer;
	public float WaitTime = 1f;

	/// <summary>
	/// While set, the hunter stands still. Update clears it AtkTime seconds after a shot.
	/// </summary>
	public bool atkCooldown;
	public float AtkTimer;
	public float AtkTime = 1.5f;

	public bool spotted;
	/// <summary>
	/// Filled in Start from active Waypoint-tagged objects. Start indexes into it, so at least one
	/// must exist.
	/// </summary>
	public List<Transform> waypoints;
	public int currentWaypointIndex;

	public Animator anim;
	/// <summary>
	/// Tag hashes, compared with the current animator state's tag to clear one-shot animation
	/// flags.
	/// </summary>
	private int attackHash = Animator.StringToHash("Attack");
	private int damageHash = Animator.StringToHash("Ouch");

	// Use this for initialization
	void Start () {
		target = GameObject.FindGameObjectWithTag ("Player");
		HPCurrent = HPMax;

		foreach (GameObject waypoint in GameObject.FindGameObjectsWithTag ("Waypoint")) {
			if (waypoint.activeSelf) {
				waypoints.Add(waypoint.transform);
			}
		}
		currentWaypointIndex = Random.Range (0, waypoints.Count);

		seeker = GetComponent<Seeker> ();
		mover = GetComponent<AIPath> ();
		anim = GetComponent<Animator> ();

		seeker.StartPath (transform.position, waypoints[currentWaypointIndex].position, OnPathComplete);

		anim.SetBool ("IsDying", false);
		anim.SetBool ("IsAttacking", false);
		anim.SetBool ("IsRunning", false);
		anim.SetBool ("Damage", false);

		isWaiting = true;
		// Starts waiting in place until the first WaitTime countdown in Update releases it.
		mover.canMove = false;
	}
	
	// Update is called once per frame
	void Update () {
		// Pause if tutorial state is at the beginning
		if (GuiManager.Instance.TutorialState == 0) {
			// Frozen until the tutorial moves past its first hint. WaitTimer keeps running, so the
			// first wait may already be over when play begins.
			WaitTimer += Time.deltaTime;
			return;
		}

		// Reset attack animation if played
		AnimatorStateInfo animState = anim.GetCurrentAnimatorStateInfo(0);
		// Once the attack or hurt state is playing, its bool is cleared so the animation plays
		// only once.
		if (animState.tagHash == attackHash && anim.GetBool ("IsAttacking")) {
			anim.SetBool("IsAttacking", false);
		}
		if (animState.tagHash == damageHash && anim.GetBool ("Damage")) {
			anim.SetBool("Damage", false);
		}

		// Pausing
		if (GuiManager.Instance.iState != GuiManager.GuiStates.Gameplay) {
			return;
		}

		// Attack rate cooldown
		if (atkCooldown) {
			AtkTimer += Time.deltaTime;
			if (AtkTimer >= AtkTime) {
				atkCooldown = false;
				AtkTimer = 0f;
				mover.canMove = true;
			}
		}

		// Player in sight
		if (spotted) {
			ChasePlayer();
			return;
		} 

		// Waypoint
		if (isWaiting) {
			WaitTimer += Time.deltaTime;
			if (WaitTimer >= WaitTime) {
				isWaiting = false;
				WaitTimer = 0f;
				SetSeekerPath(waypoints[currentWaypointIndex]);
				mover.canMove = true;
			}
			return;
		}

		// Move to next waypoint
		if (Mathf.Abs (transform.position.x - mover.target.position.x) < 1) {
			if (Mathf.Abs(transform.position.z - mover.target.position.z) < 1) {
				if (waypoints.Count-1 == currentWaypointIndex) {
				    currentWaypointIndex = 0;
				}
				else {
					currentWaypointIndex += 1;
				}
				isWaiting = true;
			}
		}
	}

	// Player in view
	void OnTriggerEnter(Collider col) {
		// Linecast to the player. A first hit that is neither Player nor Ground blocks sight, and
		// a hiding player is not seen either.
		if (col.gameObject.tag.Equals("Player")) {
			// Check LOS
			RaycastHit hit;
			if (Physics.Linecast(gameObject.transform.position, target.transform.position, out hit)) {
				// Let the bullets hit the player
				if (!hit.collider.gameObject.tag.Equals("Player")) {
					// Not ground or player, then hitting something
					if (!hit.collider.gameObject.tag.Equals("Ground")) {
					    Debug.Log("Line intersects "+ hit.collider.gameObject.name + "!");
					    return;
				    }
				}
			}

			Player player = target.GetComponent<Player>();
			if (player.hiding) {
				return;
			}

			spotted = true;
			isWaiting = false;
			WaitTimer = 0f;
		}
	}
	void OnTriggerStay(Collider col) {
		// Repeats the sight check on every physics step, so a player who stops hiding or leaves
		// cover inside the trigger is still spotted.
		if (spotted) {
			return;
		}

		if (col.gameObject.tag.Equals("Player")) {
			// Check LOS
			RaycastHit hit;
			if (Physics.Linecast(gameObject.transform.position, target.transform.position, out hit)) {
				// Let the bullets hit the player
				if (!hit.collider.gameObject.tag.Equals("Player")) {
					// Not ground or player, then hitting something
					if (!hit.collider.gameObject.tag.Equals("Ground")) {
						Debug.Log("Line intersects "+ hit.collider.gameObject.name + "!");
						return;
					}
				}
			}

			Player player = target.GetComponent<Player>();
			if (player.hiding) {
				return;
			}
			spotted = true;
			isWaiting = false;
			WaitTimer = 0f;
		}
	}	
	// Player out of view
	void OnTriggerExit(Collider col) {
		if (col.gameObject.tag.Equals("Player")) {
			if (!spotted) {
				return;
			}
			// Leaving the trigger drops pursuit and repaths to the current waypoint. isWaiting
			// stays false, so patrol resumes without a pause.
			spotted = false;
			SetSeekerPath(waypoints[currentWaypointIndex]);
		}
	}

	/// <summary>
	/// Fires only with clear line of sight, under the same Player and Ground rule, and with no
	/// cooldown running.
	/// </summary>
	bool CanAttack() {
		// Check LOS
		RaycastHit hit;
		if (Physics.Linecast(gameObject.transform.position, target.transform.position, out hit)) {
			// Let the bullets hit the player
			if (!hit.collider.gameObject.tag.Equals("Player")) {
				// Not ground or player, then hitting something
				if (!hit.collider.gameObject.tag.Equals("Ground")) {
					Debug.Log("Line intersects "+ hit.collider.gameObject.name + "!");
					return false;
				}
			}
		}
		// Check attack
		if (atkCooldown) {
			return false;
		}
		return true;
	}

	void ChasePlayer() {
		// Repaths toward the player on every frame while spotted.
		SetSeekerPath (target.transform);
		if (CanAttack()) {
			// Attack!
			transform.LookAt(target.transform.position);
			AudioManager.Instance.HunterAttackFX();
			// The bullet spawns at the gun, facing the player, and the hunter stops moving until
			// the cooldown ends.
			Instantiate(bullet, gun.transform.position, transform.rotation);
			mover.canMove = false;
			atkCooldown = true;
			anim.SetBool ("IsAttacking", true);
		}
	}

	void SetSeekerPath (Transform tf) {
		// Set new path
		seeker.StartPath(transform.position, tf.position, OnPathComplete);
		mover.target = tf;
	}

	public void TakeDamage(float Damage) {
		HPCurrent -= Damage;
		anim.SetBool ("Damage", true);
		if (HPCurrent <= 0) {
			Die ();
		}
	}

	void Die() {
		// Tutorial
		if (GuiManager.Instance.Tutorial) {
			// Killing a hunter moves the tutorial to at least the sheep hint. State 3 and later
			// are left as they are.
			if (GuiManager.Instance.TutorialState <= 2) {
				GuiManager.Instance.AdvanceTutorial(2);
			}
		}
		AudioManager.Instance.PlayHunterDeathFX();
		// Blood
		GameObject blood = target.GetComponent<Player>().blood;
		Instantiate(blood, transform.position, transform.rotation);

		// Animation
		anim.SetBool ("IsDying", true);

		// Add points
		Score.Instance.AddPoints ("hunter");

		// Update kill count
		Score.Instance.KillCount--;
		// After lowering KillCount, heals the player by 2.
		target.GetComponent<Player>().HealPlayer (2);

		// Check complete
		if (MapController.Instance.CheckComplete()) {
			// The win is triggered when MapController reports completion after this kill.
			GuiManager.Instance.WinGame();
		}

		Destroy(gameObject);
	}

	public void OnPathComplete (Path p) {
		// Callback for every StartPath call. It only logs the path's error.
		Debug.Log ("Yay, we got a path back. Did it have an error? "+p.error);
	}
}

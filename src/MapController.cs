/*
 * Keeps a width by height grid of tile copies with only the current one active, and moves the
 * player across it. Start finds the Player-tagged object and calls Regenerate, which destroys any
 * old grid, copies a random prefab into each cell, adds up their hunters, hides every copy and
 * enters the centre cell. Each Update checks whether the player has gone past half a tile; if so,
 * it hides the current tile, shifts the player back one tile width and enters the neighbour,
 * wrapping at the edges. CheckComplete negates Score's downward-counting KillCount and compares it
 * with that hunter total.
 */
using UnityEngine;

public class MapController : MonoBehaviour {
	static MapController instance = null;
	public static MapController Instance {
		get{ return instance; }
	}

	// Map size in tiles
	public int width;
	public int height;
	// A tile's size, centred on the origin
	public float TileSize;
	public GameObject[] TilePrefabs;

	public GameObject[,] Map;
	public int CurrPosX;
	public int CurrPosY;
	bool[,] Visited;
	int HunterCount;
	Transform player;

	void Awake() {
		instance = this;
	}

	void Start () {
		player = GameObject.FindGameObjectWithTag ("Player").transform;
		Regenerate ();
	}

	// Past a tile's edge the next tile that way becomes current; the map wraps round
	void Update () {
		Vector3 pos = player.position;
		float half = TileSize / 2;
		int dx = pos.x > half ? 1 : (pos.x < -half ? -1 : 0);
		int dy = pos.z > half ? 1 : (pos.z < -half ? -1 : 0);
		if (dx == 0 && dy == 0) {
			return;
		}
		Map[CurrPosX, CurrPosY].SetActive (false);
		player.position = new Vector3 (pos.x - dx * TileSize, pos.y, pos.z - dy * TileSize);
		EnterTile ((CurrPosX + dx + width) % width, (CurrPosY + dy + height) % height);
	}

	public void Regenerate() {
		if (Map != null) {
			foreach (GameObject tile in Map) {
				Destroy (tile);
			}
		}
		Map = new GameObject[width, height];
		Visited = new bool[width, height];
		HunterCount = 0;
		for (int w = 0; w < width; w++) {
			for (int h = 0; h < height; h++) {
				Map[w, h] = Instantiate (TilePrefabs[Random.Range (0, TilePrefabs.Length)]);
				HunterCount += Map[w, h].GetComponentsInChildren<Hunter> ().Length;
				Map[w, h].SetActive (false);
			}
		}
		EnterTile (width / 2, height / 2);
	}

	void EnterTile(int x, int y) {
		CurrPosX = x;
		CurrPosY = y;
		Map[x, y].SetActive (true);
		Visited[x, y] = true;
	}

	public bool TileCheck(int x, int y) {
		return Visited[x, y];
	}

	// Kill count falls from 0, one a kill
	public bool CheckComplete() {
		return -Score.Instance.KillCount >= HunterCount;
	}
}

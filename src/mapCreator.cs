/*
 * Generates endless ground and towers ahead of the camera. Start lays the first tiles under a new
 * MapParent object and places one tower. Each unpaused Update tops up tiles past the right screen
 * edge, rotates the theme every switchThemeTileCounter tiles and adds a tower once lastTowerX
 * falls behind that edge. AddGroundTiles sometimes opens water holes and destroys the oldest
 * pooled tiles. AddTower parents each tower to the newest tile, so the tower is destroyed with it,
 * then calls AddEnemy to fill its floors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class mapCreator : MonoBehaviour {

    [Serializable]
    public struct towerThemeSet {
        public GameObject[] towerPrefabs;
        public GameObject[] enemyPrefabs;
    }

    public GameObject terrainTile;
    public Sprite[] terrainSprites;

    [Header("Blocks")]
    public Vector2 groundOffset = new Vector2(0.0f, -0.5f);
    public float holeProbability = 0.1f;
    public int holeMaxWidth = 3;
    public Sprite[] terrainHoleEnds = new Sprite[2];
    public LayerMask holeLayerMask;
    public GameObject waterTile;

    [Header("Towers")]
    public int towerGap = 8;
    public int maxTowerGap = 12;
    public Vector2 towerOffset = new Vector2(0.0f, -0.1f);
    public int switchThemeTileCounter = 250;
    public towerThemeSet[] towerThemePrefabs;
    public float enemyHazardProbability = 0.9f;

    [Header("Misc non-themed towers")]
    public GameObject[] miscellaneousHazardPrefabs;
    public GameObject[] miscellaneousEnemyPrefabs;
    public GameObject[] princess;
    public float miscHazardProbability = 0.1f;

    /// <summary>
    /// World x where the next ground tile goes; each tile is one unit wide, so this grows by one
    /// per tile.
    /// </summary>
    int lastTileX;
    /// <summary>
    /// Right edge of the last placed tower; the next gap is measured from here, and AddEnemy scales
    /// enemy counts by it.
    /// </summary>
    int lastTowerX;
    /// <summary>
    /// Tile x just past the last hole's right end; a new hole needs lastTileX beyond this plus 8.
    /// </summary>
    int lastHoleX = 0;
    int screenTileCount;
    int maxScreenBounds;
    /// <summary>
    /// Tiles kept beyond the right edge; this also sets the objectPool cap.
    /// </summary>
    int extraTileCount = 20;
    int currentTheme = 0;
    int themeCounter = 0;
    int towerCounter;
    /// <summary>
    /// Themed tower count for the next princess; after each princess it grows by
    /// increasePrincessEveryXTower, so with the defaults princesses come at towers 90, 200, 310 and
    /// so on.
    /// </summary>
    int princessEveryXTower = 90;
    int increasePrincessEveryXTower = 110;

    GameObject mapParent;

    const float waterTilePixelToWorldOffset = 0.0625f;

    [HideInInspector]
    public List<GameObject> objectPool = new List<GameObject>();

    List<GameObject> towerPool = new List<GameObject>();


    private void Start() {
        Vector3 startScreenBounds = Camera.main.ScreenToWorldPoint(new Vector3(0, 0, 0));
        Vector3 endScreenBounds = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height, 0));
        this.screenTileCount = (int)Mathf.Abs(endScreenBounds.x - startScreenBounds.x);
        this.lastTileX = (int)startScreenBounds.x - 5;
        this.lastTowerX = (int)endScreenBounds.x + this.towerGap;

        this.mapParent = new GameObject("MapParent");

        // Tiles must come first, because AddTower reads the last entry of objectPool.
        AddGroundTiles(this.screenTileCount + this.extraTileCount);
        AddTower();
    }

    private void Update() {
        if (Time.timeScale == 0) return;

        this.maxScreenBounds = (int)Mathf.Abs(Camera.main.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height, 0)).x);

        // A negative value means too few tiles lie past the edge; for example, lastTileX 60, edge
        // 45 and extra 20 give -5, so 5 more iterations run.
        int remainingTileCount = this.lastTileX - this.maxScreenBounds - this.extraTileCount;
        if (remainingTileCount < 0) {
            AddGroundTiles(-remainingTileCount);
        }

        // Integer division: with 250, the theme advances as lastTileX passes 250, 500 and so on,
        // one step per frame, and wraps to the first theme.
        if (this.lastTileX / this.switchThemeTileCounter > this.themeCounter) {
            this.currentTheme++;
            if (this.currentTheme >= this.towerThemePrefabs.Length) this.currentTheme = 0;
            this.themeCounter++;
        }

        if (this.lastTowerX < this.maxScreenBounds) {
            AddTower();
        }
    }

    void AddPrincess() {

    }

    /// <summary>
    /// Adds to the selected parent tower an enemy randomly chosen from the enemies list on a random available floor. 
    /// </summary>
    void AddEnemy(GameObject parentTower, ref GameObject[] enemies, bool forcePut = false, bool forceLowestFloor = false) {
        BoxCollider2D[] towerFloors;
        // A tower with its own Renderer uses its own colliders as floors; otherwise the colliders
        // of it and its children are used.
        if (parentTower.GetComponent<Renderer>()) towerFloors = parentTower.GetComponents<BoxCollider2D>();
        else towerFloors = parentTower.GetComponentsInChildren<BoxCollider2D>();

        if (towerFloors.Length == 0) return; // No floors here :/

        List<int> availableFloors = new List<int>();

        if (forceLowestFloor) {
            towerFloors = towerFloors.OrderBy(o => o.bounds.center.y).ToArray();
        }

        for (int i = 0; i < towerFloors.Length; i++) {
            if (!towerFloors[i].isTrigger) availableFloors.Add(i);
        }

        // The minimum enemy count is one per 1000 units of lastTowerX, capped at the floor count;
        // for example, 2500 with 4 floors gives Random.Range(2, 5), so 2 to 4 enemies.
        int maxEnemyCount = this.lastTowerX / 1000;
        maxEnemyCount = maxEnemyCount <= availableFloors.Count ? maxEnemyCount : availableFloors.Count;

        int enemyCount = UnityEngine.Random.Range(maxEnemyCount, availableFloors.Count + 1);
        if (forcePut) enemyCount = 1;

        for (int i = 0; i < enemyCount; i++) {
            int randomFloor;
            if (forceLowestFloor) randomFloor = 0;
            else randomFloor = availableFloors[UnityEngine.Random.Range(0, availableFloors.Count)];

            availableFloors.Remove(randomFloor);

            GameObject newEnemy = Instantiate(enemies[UnityEngine.Random.Range(0, enemies.Length)], parentTower.transform);

            // x is uniform across the floor collider's width, and y sits on its top edge.
            float newEnemyX = UnityEngine.Random.Range(towerFloors[randomFloor].bounds.center.x - towerFloors[randomFloor].bounds.extents.x, towerFloors[randomFloor].bounds.center.x + towerFloors[randomFloor].bounds.extents.x);
            float newEnemyY = towerFloors[randomFloor].bounds.max.y;

            newEnemy.transform.position = new Vector2(newEnemyX, newEnemyY);
        }
    }
    void AddTower() {
        // Integer Random.Range excludes its max, so the gap runs from towerGap to maxTowerGap - 1,
        // which is 8 to 11 by default.
        int newTowerX = this.lastTowerX + UnityEngine.Random.Range(this.towerGap, this.maxTowerGap);
        if (newTowerX < this.maxScreenBounds) {
            newTowerX = this.maxScreenBounds + 4;
        }

        int newTowerIndex;
        bool isMiscHazard = UnityEngine.Random.value < this.miscHazardProbability;

        GameObject towerPrefab = null;
        if (isMiscHazard) {
            newTowerIndex = UnityEngine.Random.Range(0, miscellaneousHazardPrefabs.Length);
            towerPrefab = miscellaneousHazardPrefabs[newTowerIndex];
        } else {
            newTowerIndex = UnityEngine.Random.Range(0, this.towerThemePrefabs[currentTheme].towerPrefabs.Length);
            towerPrefab = this.towerThemePrefabs[currentTheme].towerPrefabs[newTowerIndex];
        }

        // Width is the root Renderer's width plus each direct child Renderer's width, or 1 if none
        // is found.
        float towerWidth = 0;
        Renderer towerRenderer = towerPrefab.GetComponent<Renderer>();
        if (towerRenderer != null) towerWidth = towerRenderer.bounds.size.x;

        if (towerPrefab.transform.childCount != 0) {
            foreach (Transform child in towerPrefab.transform) {
                towerRenderer = child.GetComponent<Renderer>();
                if (towerRenderer) towerWidth += towerRenderer.bounds.size.x;
            }
        }

        towerWidth = towerWidth > 0 ? towerWidth : 1;

        // A tower near a hole is skipped; lastTowerX stays unchanged, so the next Update tries
        // again.
        if (Physics2D.OverlapCircle(new Vector2(newTowerX, 0), towerWidth * 2, this.holeLayerMask)) {
            return;
        }

        // Parented to the newest tile, the tower is destroyed when that tile is trimmed from
        // objectPool.
        GameObject newTower = Instantiate(towerPrefab, this.objectPool[this.objectPool.Count - 1].transform);

        // The tower sits at its right edge, not at newTowerX; for example, newTowerX 100 with
        // width 3.4 puts it at x 103.
        this.lastTowerX = newTowerX + (int)towerWidth;
        newTower.transform.position = new Vector2(this.lastTowerX, this.towerOffset.y);

        if (!isMiscHazard) {
            this.towerPool.Add(newTower);
            towerCounter++;
        }

        // generate enemy
        if (!isMiscHazard && towerCounter != 0 && towerCounter % princessEveryXTower == 0) {
            princessEveryXTower += increasePrincessEveryXTower;
            AddEnemy(newTower, ref princess, true, true);
        } else if (UnityEngine.Random.value < this.enemyHazardProbability) {
            if (isMiscHazard) {
                if (!newTower.CompareTag("enemy")) AddEnemy(newTower, ref miscellaneousEnemyPrefabs);
            } else {
                AddEnemy(newTower, ref towerThemePrefabs[currentTheme].enemyPrefabs);
            }
        }
    }

    void AddGroundTiles(int count) {
        GameObject newGround = null;

        for (int i = 0; i < count; i++) {
            // count is a number of iterations, not tiles, since a hole iteration adds holeWidth +
            // 2 tiles; holes also need more than 8 tiles since the last one.
            if (UnityEngine.Random.value < this.holeProbability && this.lastHoleX + 8 < this.lastTileX) {
                int holeWidth = UnityEngine.Random.Range(1, this.holeMaxWidth + 1);

                newGround = Instantiate(this.terrainTile, this.mapParent.transform);
                newGround.GetComponent<SpriteRenderer>().sprite = this.terrainHoleEnds[0];
                newGround.transform.position = new Vector2(this.lastTileX, this.groundOffset.y);
                this.objectPool.Add(newGround);
                this.lastTileX++;

                for (int j = 0; j < holeWidth; j++) {
                    newGround = Instantiate(this.waterTile, this.mapParent.transform);

                    // For example, holeWidth 3 gives offsets -0.0625, +0.0625 and -0.0625; a
                    // one-tile hole is not shifted.
                    float offset = holeWidth <= 1 ? 0 : j % 2 != 0 ? waterTilePixelToWorldOffset : -waterTilePixelToWorldOffset;

                    newGround.transform.position = new Vector2(this.lastTileX + offset, this.groundOffset.y);
                    this.objectPool.Add(newGround);
                    this.lastTileX++;
                }

                newGround = Instantiate(this.terrainTile, this.mapParent.transform);
                newGround.GetComponent<SpriteRenderer>().sprite = this.terrainHoleEnds[1];
                newGround.transform.position = new Vector2(this.lastTileX, this.groundOffset.y);
                this.lastTileX++;

                this.lastHoleX = this.lastTileX;
            } else {
                newGround = Instantiate(this.terrainTile, this.mapParent.transform);
                newGround.GetComponent<SpriteRenderer>().sprite = this.terrainSprites[UnityEngine.Random.Range(0, this.terrainSprites.Length)];
                newGround.transform.position = new Vector2(this.lastTileX, this.groundOffset.y);
                this.lastTileX++;
            }

            if (newGround != null) {
                this.objectPool.Add(newGround);

                // The oldest tiles are destroyed first once the pool exceeds screenTileCount + 8 ×
                // extraTileCount; for example, 18 + 160 = 178 with the default of 20.
                while (this.objectPool.Count > this.screenTileCount + this.extraTileCount * 8) {
                    GameObject obj = this.objectPool[0];
                    Destroy(obj);
                    this.objectPool.RemoveAt(0);
                }
            }
        }
    }
}

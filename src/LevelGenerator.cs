/*
 * Builds a complete level procedurally when the scene loads, then destroys its own object. Awake
 * takes a seed and element counts from the static Settings, and GenerateLevel builds the scene in
 * repeated passes. Each pass lays streams as chains of segments, castle sites with temporary
 * corridor colliders, then mountains, grass, rocks, logs, stumps, ground and trees, each placed by
 * drawing positions and rejecting them against Physics2D raycasts. It then groups castles into
 * areas cut off from each other by obstacles, bridges the streams between areas, cuts the stream
 * colliders around the bridges, adds pillars and hands castles to the AIs and the player. Any
 * failed check reruns the whole pass after Reset clears the scene, and every step relies on the
 * colliders that the earlier steps created.
 */
using UnityEngine;
using System.Collections.Generic;  

public partial class LevelGenerator : MonoBehaviour
{
    /// <summary>
    /// Instantiated near the end of every pass; its GameMaster component receives the scale type
    /// chosen from the number of sites.
    /// </summary>
    public GameObject        gameMasterPrefab;
    /// <summary>
    /// Instantiated first in every pass, before any raycast, and named NeedsToBeInEveryScene; like
    /// everything else, Reset destroys it at the start of the next pass.
    /// </summary>
    public GameObject        needsToBeInEveryScenePrefab;
    public GameObject        castlePrefab;
    public GameObject        aiPrefab;
    /// <summary>
    /// One entry is drawn at random for each mountain; in a desert level only indices 0 and 1 are
    /// drawn, so the array needs at least two entries.
    /// </summary>
    public GameObject[]      mountainPrefabs;
    /// <summary>
    /// Each segment instance needs a child named StreamEnd, whose world position becomes the start
    /// of the next segment, and a child named Stream carrying the BoxCollider2D that later
    /// placement raycasts recognise by that name.
    /// </summary>
    public GameObject        streamPrefab;
    /// <summary>
    /// Used instead of streamPrefab when the ground index is 4; it needs the same StreamEnd and
    /// Stream children.
    /// </summary>
    public GameObject        snowStreamPrefab;
    public GameObject[]      grassPrefabs;
    public GameObject[]      rockPrefabs;
    public GameObject        logPrefab;
    public GameObject        stumpPrefab;
    /// <summary>
    /// The ground index chosen by the callers indexes this array; index 4 turns on snow, and index
    /// 3 turns on desert three times out of four.
    /// </summary>
    public GameObject[]      groundPrefabs;
    /// <summary>
    /// In random tree mode one entry is drawn per tree; when a caller passes non-zero per-index
    /// counts, entry tp receives exactly numOfOptTrees[tp] trees, so the array must then be at
    /// least as long as numOfOptTrees.
    /// </summary>
    public GameObject[]      treePrefabs;
    public GameObject[]      snowTreePrefabs;
    public GameObject[]      palmTreePrefabs;
    /// <summary>
    /// Needs child transforms TopL, TopR, BottomL and BottomR; their positions outline the deck
    /// when the stream colliders are cut around the bridge.
    /// </summary>
    public GameObject        bridgePrefab;
    /// <summary>
    /// Two are placed per bridge whose tilted angle falls inside one of the pillar bands.
    /// </summary>
    public GameObject        pillarPrefab;
    public Vector2           streamCollCenter;
    public Vector2           streamCollOffset;
    /// <summary>
    /// Turns on the timing and count logs only; the generated layout does not depend on it.
    /// </summary>
    public bool              debugMode;

    /// <summary>
    /// Half-extents of the whole playfield: scattered positions are drawn with x from -10 to 10 and
    /// y from -5.2 to 5.2, and streams end once they leave it. HideInInspector only hides the
    /// field; a public field is still serialized, so a value saved with the scene replaces this
    /// initializer.
    /// </summary>
    [HideInInspector]
    public Vector2 envArea   = new Vector2(10.0f, 5.2f);
    /// <summary>
    /// Region castle sites are drawn in: x from -5.7 to 5.7, y from gameAreaMinY up to 3.0. A tree
    /// cluster started strictly inside it keeps growing with higher probability.
    /// </summary>
    [HideInInspector]
    public Vector2 gameArea  = new Vector2(5.7f, 3.0f);
    /// <summary>
    /// Lower y limit of the castle region; the mountain placement uses its negation, 4.2, as one of
    /// its y bounds.
    /// </summary>
    [HideInInspector]
    public float gameAreaMinY = -4.2f;
    /// <summary>
    /// Width scale for the rebuilt stream colliders: where water meets a bridge edge, the polygon
    /// edge is collSizeX * 0.5 = 0.575 wide, placed 0.2875 either side of the bridge edge's
    /// midpoint.
    /// </summary>
    [HideInInspector]
    public float collSizeX   = 1.15f;

    /// <summary>
    /// Incremented at the top of every pass, so starting from -1 it ends up equal to the number of
    /// passes that were thrown away; only the final debug log reads it.
    /// </summary>
    private int regenCounter = -1;

    /// <summary>
    /// Chooses how the level is built from the static Settings flags, tested in the order
    /// customLevel, replayLevel, randomLevel; if none is set, nothing is generated and this object
    /// stays in the scene.
    /// </summary>
    void Awake()
    {
        if (Settings.customLevel)
        {
            // Seeding before any draw makes the counts below and everything GenerateLevel draws
            // repeat exactly for the same Settings.levelSeed.
            Random.seed = Settings.levelSeed;

            // Random.Range with int arguments excludes the upper bound, hence each + 1: for
            // example mountains come out between 8 and maxNumOfMountains inclusive. Castle, AI and
            // gold mine counts come from Settings unchanged in this branch.
            int numOfMountains  = Random.Range(8, Settings.maxNumOfMountains + 1);
            int numOfStreams    = Random.Range(0, Settings.maxNumOfStreams + 1);
            int numOfGrass      = Random.Range(10, Settings.maxNumOfGrass + 1);
            int numOfRocks      = Random.Range(10, Settings.maxNumOfRocks + 1);
            int numOfLogs       = Random.Range(10, Settings.maxNumOfLogs + 1);
            int numOfStumps     = Random.Range(10, Settings.maxNumOfStumps + 1);
            int ground          = Random.Range(0, groundPrefabs.Length);
            int numOfTrees      = Random.Range(300, Settings.maxNumOfTrees + 1);

            // The all-zero array of twelve counts selects the random tree distribution inside
            // GenerateLevel.
            GenerateLevel(Settings.numOfCastles, Settings.numOfAIs, Settings.numOfGoldMines, numOfMountains, numOfStreams, numOfGrass, numOfRocks, numOfLogs, numOfStumps, ground, numOfTrees, new int[12]);

        }
        else if (Settings.replayLevel)
        {
            // GenerateRandomLevel reseeds with the stored seed, so the same counts and layout come
            // back; the flag is cleared so a later load does not replay again.
            GenerateRandomLevel(Settings.levelSeed); //specifically replay the level again
            Settings.replayLevel = false;
        }
        else if (Settings.randomLevel)
        {
            // randomly generate it
            GenerateRandomLevel(Random.Range(0, System.Int32.MaxValue));
        }
    }

    /// <summary>
    /// Destroys every active GameObject that FindObjectsOfType returns, except the one holding this
    /// generator, so each pass starts from an empty scene. DestroyImmediate takes effect at once,
    /// which the following pass needs because it raycasts against the scene in the same frame.
    /// </summary>
    public void Reset()
    {
        GameObject[] objects = (GameObject[])FindObjectsOfType(typeof(GameObject));
        for (int i = 0, len = objects.Length; i < len; ++i)
        {
            if (objects[i] != gameObject)
            {
                DestroyImmediate(objects[i]);
            }
        }
    }
  
    /// <summary>
    /// Draws every count from the random stream and passes them to GenerateLevel; a negative seed
    /// keeps the current random state instead of reseeding.
    /// </summary>
    public void GenerateRandomLevel(int randomSeed)
    {
        if (randomSeed >= 0)
        {
            Random.seed = randomSeed;
        }
        // Storing the seed actually in use lets the replayLevel path in Awake rebuild the same
        // level later.
        Settings.levelSeed = Random.seed;

        int numOfCastles    = 0;
        // Three times in four the castle count is capped at half the maximum: with maxNumOfCastles
        // 12 that gives 2 to 6 castles, otherwise 2 to 12.
        if(Random.value < 0.75f)
        {
            numOfCastles = Random.Range(2, Settings.maxNumOfCastles/2 + 1);
        }
        else
        {
            numOfCastles = Random.Range(2, Settings.maxNumOfCastles + 1);
        }
        int numOfGoldMines  = 0;
        // In the common 85% branch, levels with more than ten castles get no gold mines and the
        // others get 0 to 3. In the rare branch mines fill up to the castle maximum at most, so
        // castles plus mines stay within maxNumOfCastles there.
        if(Random.value < 0.85f)
        {
            if(numOfCastles > 10)
            {
                numOfGoldMines = 0;
            }
            else
            {
                numOfGoldMines = Random.Range(0, 4); 
            }
        }
        else
        {
            numOfGoldMines = Random.Range(0, Settings.maxNumOfCastles - numOfCastles + 1); 
        }
        // at least one AI
        int numOfAIs        = Random.Range(1, Mathf.Clamp(numOfCastles, 2, Settings.maxNumOfAIs + 1));
        // The AI count drawn just before stays below the castle count: its exclusive upper bound
        // is numOfCastles clamped to 2 .. maxNumOfAIs + 1, so 2 castles give exactly 1 AI and 5
        // castles with maxNumOfAIs 3 give 1 to 3, always leaving a castle for the player.
        int numOfMountains  = Random.Range(8, Settings.maxNumOfMountains + 1);
        int numOfStreams    = Random.Range(0, Settings.maxNumOfStreams + 1);
        int numOfGrass      = Random.Range(10, Settings.maxNumOfGrass + 1);
        int numOfRocks      = Random.Range(10, Settings.maxNumOfRocks + 1);
        int numOfLogs       = Random.Range(10, Settings.maxNumOfLogs + 1);
        int numOfStumps     = Random.Range(10, Settings.maxNumOfStumps + 1);
        // This index decides snow (4) or possible desert (3) inside GenerateLevel, besides
        // choosing the ground prefab.
        int ground          = Random.Range(0, groundPrefabs.Length);
        int numOfTrees      = Random.Range(300, Settings.maxNumOfTrees + 1);

        GenerateLevel(numOfCastles, numOfAIs, numOfGoldMines, numOfMountains, numOfStreams, numOfGrass, numOfRocks, numOfLogs, numOfStumps, ground, numOfTrees, new int[12]);
    }

    /// <summary>
    /// Builds the level in passes: each pass clears the scene, lays streams, castle sites,
    /// mountains, props, ground and trees, then bridges and collider cuts, checks connectivity and
    /// assigns factions. A failed check sets doRegenerate and the pass repeats with the random
    /// stream continuing where it stopped, so the next layout differs. numOfOptTrees holds one tree
    /// count per treePrefabs index; all zero means the total numOfTrees is split evenly and prefabs
    /// are drawn at random.
    /// </summary>
    public void GenerateLevel(int numOfCastles, int numOfAIs, int numOfGoldMines, int numOfMountains, int numOfStreams, int numOfGrass, int numOfRocks, int numOfLogs, int numOfStumps, int ground, int numOfTrees, int[] numOfOptTrees)
    {
        
        if(debugMode)
        {
            Debug.Log("Level generation started.");
        }
        
        float timeStart = Time.realtimeSinceStartup;
      
        // The caller's counts are copied because the random-distribution branch overwrites
        // numOfOptTrees in place; every pass restores them from this copy before anything else.
        int[] tempUseOptSetings = new int[numOfOptTrees.Length];
        for (int i = 0; i < numOfOptTrees.Length; i++)
            tempUseOptSetings[i] = numOfOptTrees[i];
        // Snow and desert grounds carry no grass, rocks, logs or stumps. The desert roll happens
        // once, outside the pass loop, so it stays fixed across regenerations.
        bool snow = ground == 4;
        if(snow)
        {
            numOfGrass = 0;
            numOfRocks = 0;
            numOfLogs  = 0;
            numOfStumps = 0;
        }
        bool desert = false;
        if(ground == 3 && Random.value < 0.75f)
        {
            desert = true;
            numOfGrass = 0;
            numOfRocks = 0;
            numOfLogs  = 0;
            numOfStumps = 0;
        }

        // One pass per iteration; the loop ends only at its bottom, when a pass finishes with
        // doRegenerate still false.
        while (true)
        {
            for (int i = 0; i < tempUseOptSetings.Length; i++)
                numOfOptTrees[i] = tempUseOptSetings[i];
            bool doRegenerate = false;
     
            regenCounter++;
            // Clears everything the previous pass built, so a failed pass leaves no objects
            // behind.
            Reset();
            if(debugMode)
            {
                Debug.Log("Generation times in seconds:");
            }

            // Attempt counter for castle placement, reset for every site.
            int firesafety = 0;

            // spawn stuff
            float tempTime           = Time.realtimeSinceStartup;
            Vector2 pos;
            // Bounding box of the placed castle sites; starting at zero means it always contains
            // the origin. Tree colliders are kept only near this box.
            float maxX               = 0.0f;
            float minX               = 0.0f;
            float maxY               = 0.0f;
            float minY               = 0.0f;

            Instantiate(needsToBeInEveryScenePrefab).name = "NeedsToBeInEveryScene";
            GameObject envRoot       = new GameObject("Environment");
            float castleScalar       = 2.5f;
            ScaleType scaleType      = ScaleType.Normal;
            // Ten or more sites switch to the small scale: sites may then stand 1.7 apart instead
            // of 2.5, and the GameMaster receives ScaleType.Small.
            if (numOfCastles + numOfGoldMines >= 10)
            {
                scaleType = ScaleType.Small;
                castleScalar = 1.7f;
            }
            
            tempTime                 = Time.realtimeSinceStartup;
            // Stream turn angles, in degrees, are drawn between hardR (-40) and an upper bound
            // that depends on the start edge.
            float hardR              = -40.0f;
            float rotationZ          = 0f;
            float rotY               = 0f;
            // Start positions on the top edge sit 0.25 above the environment area, and side starts
            // may reach that height.
            float scaleF             = 0.25f;
            // streamparts[s][p] is segment p of stream s; streampartcoll[s][p] collects the
            // bridges later placed over that segment. Both are indexed by the numbers written into
            // the object names below.
            List<List<Transform>> streamparts  = new List<List<Transform>>();
            List<List<List<Transform>>> streampartcoll = new List<List<List<Transform>>>();
            for(int i = 0; i < numOfStreams; i++)
            {
                streamparts.Add(new List<Transform>());
                streampartcoll.Add(new List<List<Transform>>());
                // 15% of streams start on the left edge, 15% on the right edge and 70% on the top
                // edge.
                float randStartPosAxis = Random.Range(0.0f, 1.0f);
                if(randStartPosAxis <= 0.15f)
                {
                    pos = new Vector2(-envArea.x, Random.Range(-2.0f, envArea.y + scaleF));
                    // The range runs from -40 to -40, so left-edge streams always start at -40
                    // degrees, mirrored by the 180 degree y rotation.
                    rotationZ = Random.Range(hardR, -40);
                    rotY = 180f;
                }
                else if(randStartPosAxis <= 0.3f)
                {
                    pos = new Vector2(envArea.x, Random.Range(-2.0f, envArea.y + scaleF));
                    rotationZ = Random.Range(hardR, -20);
                    rotY = 0f;
                }
                else
                {
                    // Top-edge streams start anywhere across the width, turned by up to 40 degrees
                    // and mirrored half the time.
                    pos = new Vector2(Random.Range(-envArea.x, envArea.x), envArea.y + scaleF);
                    rotationZ = Random.Range(hardR, 0);
                    rotY = Random.Range(0, 2) == 0 ? 180f : 0f;
                }
                // dir is the local down direction after the start rotation, the way the first
                // segment heads; a start whose infinite line meets an Obstacle collider is redrawn
                // without advancing i.
                Vector2 dir = Quaternion.Euler(0, rotY, rotationZ) * -Vector3.up;
                if(Physics2D.Raycast(pos, dir, Mathf.Infinity, 1 << LayerMask.NameToLayer("Obstacle")))
                {
                    // something is in the way
                    i--;
                    continue;
                }
                // The stream root is named after its index i and each segment after its position
                // within the stream; the bridge code parses both names back into indices of
                // streamparts and streampartcoll.
                GameObject strm = new GameObject(i.ToString());
                strm.transform.position = pos;
                strm.transform.parent = envRoot.transform;
                bool blockedAhead = false;
                float lastRotationZ = rotationZ;
                // Chains segments end to end until the chain leaves the environment area on the
                // left, right or bottom, or runs into an obstacle.
                while(true)
                {
                    Transform streamPart = null;
                    if(snow)
                    {
                        streamPart = Instantiate(snowStreamPrefab, pos, Quaternion.identity).transform;
                    }
                    else
                    {
                        streamPart = Instantiate(streamPrefab, pos, Quaternion.identity).transform;
                    }
                    streamPart.name = streamparts[i].Count.ToString();
                    streamparts[i].Add(streamPart);
                    streampartcoll[i].Add(new List<Transform>());
                    streamPart.parent = strm.transform;
                    // Each segment's z angle is the sum of the previous and the new turn, each in
                    // -40..0, so it lies between -80 and 0. For example turns of -10 then -30 give
                    // -20 for the first segment and -40 for the second; the first segment doubles
                    // its turn because lastRotationZ starts equal to it.
                    streamPart.localEulerAngles = new Vector3(0, rotY, lastRotationZ + rotationZ);
                    lastRotationZ = rotationZ;

                    // The next segment starts where this one's StreamEnd child lies in world
                    // space.
                    pos = streamPart.Find("StreamEnd").position;
                    if(pos.x <= -envArea.x || pos.x >= envArea.x || pos.y <= -envArea.y)
                    {
                        break;
                    }
                    rotationZ = Random.Range(hardR, 0);
                    Vector3 angles = streamPart.eulerAngles;
                    if(angles.z < -120f)
                    {
                        rotY = rotY == 0f ? 180 : 0f;
                    }
                    // Looks 3 units ahead along the segment's down direction, starting 0.4 back
                    // from its end; any Obstacle hit discards the whole stream.
                    if(Physics2D.Raycast(pos - (Vector2)streamPart.up * 0.4f, -streamPart.up, 3.0f, 1 << LayerMask.NameToLayer("Obstacle")))
                    {
                        blockedAhead = true;
                        break;
                    }
                }
                if(blockedAhead)
                {
                    // Removing the list entries at i and undoing the increment keeps list indices
                    // and root names in step, which the name parsing in the bridge code depends
                    // on.
                    streamparts.RemoveAt(i);
                    streampartcoll.RemoveAt(i);
                    i--;
                    DestroyImmediate(strm);
                    continue;
                }
            }
            
            if(debugMode)
            {
                Debug.Log("Streams " + (Time.realtimeSinceStartup - tempTime));
            }
            tempTime = Time.realtimeSinceStartup;
            
            pos                      = new Vector2(Random.Range(-gameArea.x, gameArea.x), Random.Range(gameAreaMinY, gameArea.y));
            Transform pathCollParent = new GameObject("PathParent").transform;
            
            // Adjacency lists of which site each site received a temporary corridor to.
            List<List<int>> pathConnections = new List<List<int>>();
            
            // goldmin array
            List<Transform> castles         = new List<Transform>();
            // Sites are numbered 0 to numOfCastles + numOfGoldMines - 1. Gold mine indices are
            // drawn from freeSites without repetition; what remains there are exactly the
            // numOfCastles sites open to factions. For example 5 sites with 2 mines could give
            // mines {3, 0} and free sites {1, 2, 4}.
            List<int> goldMines             = new List<int>();
            List<int> freeSites             = new List<int>();
            for(int i = 0; i < numOfCastles + numOfGoldMines; i++)
            {
                freeSites.Add(i);
            }
            while(goldMines.Count < numOfGoldMines)
            {
                int goldMine = freeSites[Random.Range(0, freeSites.Count)];
                goldMines.Add(goldMine);
                freeSites.Remove(goldMine);
            }
            
            // Sites are placed in index order, so castles[i] is site i throughout the rest of the
            // pass.
            for(int i = 0; i < numOfCastles + numOfGoldMines; i++)
            {
                firesafety = 0;
                while(true)
                {
                    firesafety++;
                    // After 20000 rejected positions for one site the pass is abandoned and
                    // regenerated.
                    if(firesafety > 20000)
                    {
                        if(debugMode)
                        {
                            Debug.LogError("Can't spawn all the castles");
                        }
                        doRegenerate = true;
                        break;
                    }
                    pos = new Vector2(Random.Range(-gameArea.x, gameArea.x), Random.Range(gameAreaMinY, gameArea.y));
                    bool hasCollision = false;
                    // Four rays of length 1.6 form a cross through the candidate, reaching 0.8 on
                    // each side; a hit on any layer except Castle, such as a stream segment,
                    // rejects it, while other sites are handled by the distance test below.
                    if(Physics2D.Raycast(pos + new Vector2(0.8f, 0f), -Vector2.right, 1.6f, ~(1 << LayerMask.NameToLayer("Castle"))) || Physics2D.Raycast(pos + new Vector2(-0.8f, 0f), Vector2.right, 1.6f, ~(1 << LayerMask.NameToLayer("Castle"))) || 
                       Physics2D.Raycast(pos + new Vector2(0f, 0.8f), -Vector2.up, 1.6f, ~(1 << LayerMask.NameToLayer("Castle"))) || Physics2D.Raycast(pos + new Vector2(0f, -0.8f), Vector2.up, 1.6f, ~(1 << LayerMask.NameToLayer("Castle"))))
                    {
                        continue;
                    }
                    foreach(Transform placedCastle in castles)
                    {
                        // A site closer than castleScalar to an earlier one is rejected.
                        if(Vector2.Distance(placedCastle.position, pos) < castleScalar)
                        {
                            hasCollision = true;
                            break;
                        }
                    }
                    if(hasCollision)
                    {
                        continue;
                    }
                    // castles stores the root of the prefab instance, whose child named castle
                    // holds the Castle component; later code reaches the component through
                    // Find("castle").
                    Castle castle    = Instantiate(castlePrefab, pos, Quaternion.identity).transform.Find("castle").GetComponent<Castle>();
                    castles.Add(castle.transform.parent);
                    castle.transform.parent.name = "Castle" + i;
                    if(castle.transform.position.x < minX)
                    {
                        minX = castle.transform.position.x;
                    }
                    if(castle.transform.position.x > maxX)
                    {
                        maxX = castle.transform.position.x;
                    }
                    if(castle.transform.position.y > maxY)
                    {
                        maxY = castle.transform.position.y;
                    }
                    if(castle.transform.position.y < minY)
                    {
                        minY = castle.transform.position.y;
                    }
                    
                    // if castle is goldmine
                    if(goldMines.Contains(i))
                    {
                        // Sites drawn as gold mines are flagged, and both their current and their
                        // starting type are set to Gold.
                        castle.isGoldMine      = true;
                        castle.castleTypeIndex = (int)CastleTypes.Gold;
                        castle.startCastleType = (int)CastleTypes.Gold;
                    }
                    break;
                }
                if(doRegenerate)
                {
                    break;
                }
            }
            // A failed site placement restarts the pass.
            if(doRegenerate)
            {
                continue;
            }

            // Gives every site at least one temporary corridor: one random partner is always
            // linked, and every other site is linked with 25% chance. This needs at least two
            // sites, since the partner must differ from the current site.
            for (int currentCastle = 0; currentCastle < numOfCastles + numOfGoldMines; currentCastle++)
            {
                pathConnections.Add(new List<int>());
                int randomCastle = 0;
                while(true)
                {
                    randomCastle = Random.Range(0, numOfCastles + numOfGoldMines);
                    if(randomCastle != currentCastle)
                    {
                        break;
                    }
                }
                for(int i = 0; i < numOfCastles + numOfGoldMines; i++)
                {
                    if(i != currentCastle)      // your position
                    {
                        if(Random.Range(0.0f, 1.0f) <= 0.25f || i == randomCastle)    // connected castles
                        {
                            pathConnections[currentCastle].Add(i); 
                            Vector2 path     = castles[i].position - castles[currentCastle].position;
                            float dist       = Vector2.Distance(castles[currentCastle].position, castles[i].position);
                            // The corridor is a box on the Obstacle layer named Stream, spanning
                            // the straight line between the two sites with width 0.5. Since the
                            // scatter checks reject hits on colliders named Stream, mountains,
                            // rocks, logs, stumps and trees keep off these lines as well as off
                            // real streams.
                            GameObject obj   = new GameObject("Stream");
                            BoxCollider2D c  = obj.AddComponent<BoxCollider2D>();
                            c.size           = new Vector2(dist, 0.5f);
                            obj.transform.position = castles[currentCastle].position + (Vector3)path * 0.5f;
                            obj.layer              = LayerMask.NameToLayer("Obstacle");
                            // Vector2.Angle is unsigned, 0 to 180; negating it for downward paths
                            // gives the signed rotation that lays the box along the path.
                            float zAngle           = Vector2.Angle(path, Vector2.right);
                            if(path.y < 0)
                            {
                                zAngle = -zAngle;
                            }
                            obj.transform.localEulerAngles = Vector3.forward * zAngle;
                            obj.transform.parent           = pathCollParent;
                        }
                    }
                }
            }
            if(debugMode)
            {
                Debug.Log("Castles, AIs and Gold Mines " + (Time.realtimeSinceStartup - tempTime));
            }

            
            
                
            tempTime                 = Time.realtimeSinceStartup;
            // mountains
            List<Transform> mountains = new List<Transform>();
            float mountainGap         = 0.5f;
            // i advances only when a mountain is placed, so rejected candidates are simply
            // redrawn.
            for(int i = 0; i < numOfMountains;)
            {
                bool hasCollision = false;
                float rndScl      = Random.Range(0.5f, 1f); 
                if(i > 0)
                {
                    // After the first mountain, 85% of candidates continue a chain next to the
                    // previous mountain, which groups mountains into ridges.
                    if(Random.Range(0f, 1f) < 0.85f)
                    {

                        // The step is between 0.5 and 1.0 times the scale. The normalized
                        // direction has length 1 and the step never exceeds 1, so ClampMagnitude
                        // yields exactly that length: scale 0.8 gives a step between 0.4 and 0.8.
                        float intDis = Random.Range((mountainGap)*rndScl, (mountainGap + 0.5f)*rndScl);
                        Vector2 intPos = (Vector2)mountains[i-1].position;
                        Vector2 moveDir = new Vector2(Random.Range(-1f, 1f), Random.Range(-1f, 1f));
                        pos = intPos + Vector2.ClampMagnitude(moveDir.normalized, intDis);
                        
                        // A chain step that leaves the environment area is redrawn rather than
                        // clamped.
                        if(pos.x < -envArea.x || pos.x > envArea.x || pos.y < -envArea.y || pos.y > envArea.y)
                        {
                            continue;
                        }
                    }
                    else
                    {
                        // 75% along the upper edge of the game area, 25% anywhere in the environment area
                        if(Random.value < 0.75f)
                        {

                            // The y bounds are -gameAreaMinY (4.2) and gameArea.y (3.0), a band
                            // just above the top of the castle region.
                            pos = new Vector3(Random.Range(-gameArea.x, gameArea.x), Random.Range(-gameAreaMinY, gameArea.y), 0f);
                        }
                        else
                        {
                            pos = new Vector3(Random.Range(-envArea.x, envArea.x), Random.Range(-envArea.y, envArea.y), 0f);
                        }
                    }
                }
                else
                {

                    // 75% along the upper edge of the game area, 25% anywhere in the environment area
                    if(Random.value < 0.75f)
                    {

                        pos = new Vector3(Random.Range(-gameArea.x, gameArea.x), Random.Range(-gameAreaMinY, gameArea.y), 0f);
                    }
                    else
                    {
                        pos = new Vector3(Random.Range(-envArea.x, envArea.x), Random.Range(-envArea.y, envArea.y), 0f);
                    }
                }

                // Footprint of a mountain at scale 1 relative to its pivot: x from -1.11 to 1.02
                // and y from -0.25 to 1.17, so 2.13 wide and 1.42 high. The four RaycastAll calls
                // cover this width and height, scaled by rndScl, in a cross through the pivot,
                // once in each direction; only hits on colliders named Stream reject the spot.
                // With rndScl 0.5 the horizontal rays span from 0.555 left to 0.51 right of the
                // pivot.
                Vector2 mountainMaxOffset     = new Vector2(-1.11f, 1.17f);
                Vector2 mountainMinOffset     = new Vector2(1.02f, -0.25f);
                float mountainWidth  = -mountainMaxOffset.x + mountainMinOffset.x;
                float mountainHeight = mountainMaxOffset.y - mountainMinOffset.y;
                RaycastHit2D[] hits = Physics2D.RaycastAll(pos + new Vector2(mountainMinOffset.x * rndScl, 0), -Vector2.right, mountainWidth * rndScl,  1 << LayerMask.NameToLayer("Obstacle"));
                foreach(RaycastHit2D h in hits)
                {
                    if(h.collider.name == "Stream")
                    {
                        hasCollision = true;
                        break;
                    }
                }
                if(hasCollision)
                {
                    continue;
                }
                hits = Physics2D.RaycastAll(pos + new Vector2(mountainMaxOffset.x * rndScl, 0), Vector2.right, mountainWidth * rndScl,  1 << LayerMask.NameToLayer("Obstacle"));
                foreach(RaycastHit2D h in hits)
                {
                    if(h.collider.name == "Stream")
                    {
                        hasCollision = true;
                        break;
                    }
                }
                if(hasCollision)
                {
                    continue;
                }
                
                hits = Physics2D.RaycastAll(pos + new Vector2(0f, mountainMinOffset.y * rndScl), Vector2.up, mountainHeight * rndScl, 1 << LayerMask.NameToLayer("Obstacle"));
                foreach(RaycastHit2D h in hits)
                {
                    if(h.collider.name == "Stream")
                    {
                        hasCollision = true;
                        break;
                    }
                }
                if(hasCollision)
                {
                    continue;
                }

                hits = Physics2D.RaycastAll(pos + new Vector2(0f, mountainMaxOffset.y * rndScl), -Vector2.up, mountainHeight * rndScl, 1 << LayerMask.NameToLayer("Obstacle"));
                foreach(RaycastHit2D h in hits)
                {
                    if(h.collider.name == "Stream")
                    {
                        hasCollision = true;
                        break;
                    }
                }
                if(hasCollision)
                {
                    continue;
                }

                // Mountains keep 1.9 times their scale from each site centre, and half their scale
                // from every other mountain's pivot.
                foreach(Transform castle in castles)
                {
                    if(Vector2.Distance(castle.position, pos) < 1.9f * rndScl)
                    {
                        hasCollision = true;
                        break;
                    }
                }
                if(hasCollision)
                {
                    continue;
                }
                
                foreach(Transform mountain in mountains)
                {
                    if(Vector2.Distance(mountain.position, pos) < (mountainGap) * rndScl)
                    {
                        hasCollision = true;
                        break;
                    }
                }
                if(hasCollision)
                {
                    continue;
                }
          
                GameObject mountainInstance = null;
                if(desert)
                {
                    // Desert levels use only the first two mountain prefabs.
                    mountainInstance = Instantiate(mountainPrefabs[Random.Range(0, 2)], pos, Quaternion.identity);
                }
                else
                {
                    mountainInstance = Instantiate(mountainPrefabs[Random.Range(0, mountainPrefabs.Length)], pos, Quaternion.identity);
                }
                mountainInstance.transform.localScale = Vector3.one * rndScl;
                mountainInstance.transform.parent = envRoot.transform;
                mountains.Add(mountainInstance.transform);
                i++;
            }
            if(debugMode)
            {
                Debug.Log("Mountains " + (Time.realtimeSinceStartup - tempTime));
            }
            
            
            tempTime             = Time.realtimeSinceStartup;
            // grass
            List<Transform> grass = new List<Transform>();
            // Grass ignores streams and sites; it only keeps 0.8 away from other clumps.
            for(int i = 0; i < numOfGrass;)
            {
                bool hasCollision = false;
                pos = new Vector3(Random.Range(-envArea.x, envArea.x), Random.Range(-envArea.y, envArea.y), 0f);
                foreach(Transform clump in grass)
                {
                    if(Vector2.Distance(clump.position, pos) < 0.8f)
                    {
                        hasCollision = true;
                        break;
                    }
                }
                if(hasCollision)
                {
                    continue;
                }
                GameObject ginstance = Instantiate(grassPrefabs[Random.Range(0, grassPrefabs.Length)], pos, Quaternion.identity);
                ginstance.transform.parent = envRoot.transform;
                grass.Add(ginstance.transform);
                i++;
            }
            // Sorting by y ascending and numbering the orders from the top means lower clumps get
            // a higher sortingOrder and draw in front. For three clumps at y -2, 0 and 1 the
            // orders are 2, 1 and 0.
            grass.Sort(delegate(Transform x, Transform y){
                return x.position.y.CompareTo(y.position.y);
            });
            for(int i = 0; i < grass.Count; i++)
            {
                grass[i].GetComponent<SpriteRenderer>().sortingOrder = grass.Count - 1 - i;
            }
            if(debugMode)
            {
                Debug.Log("Grass " + (Time.realtimeSinceStartup - tempTime));
            }
            
            
            tempTime             = Time.realtimeSinceStartup;
            // rocks
            List<Transform> rocks = new List<Transform>();
            // Rocks are scaled 0.25 to 0.45 with a footprint of x -0.35 to 0.35 and y -0.1 to 0.45
            // at scale 1, checked against Stream colliders in the same cross pattern as the
            // mountains.
            for(int i = 0; i < numOfRocks;)
            {
                bool hasCollision = false;
                float rndScl      = Random.Range(0.25f, 0.45f);
                pos = new Vector3(Random.Range(-envArea.x, envArea.x), Random.Range(-envArea.y, envArea.y), 0f);
                Vector2 smallMaxOffset   = new Vector2(-0.35f, 0.45f);
                Vector2 smallMinOffset   = new Vector2(0.35f, -0.1f);
                float smallWidth  = -smallMaxOffset.x + smallMinOffset.x;
                float smallHeight = smallMaxOffset.y - smallMinOffset.y;
                RaycastHit2D[] hits = Physics2D.RaycastAll(pos + new Vector2(smallMinOffset.x * rndScl, 0), -Vector2.right, smallWidth * rndScl,  1 << LayerMask.NameToLayer("Obstacle"));
                foreach(RaycastHit2D h in hits)
                {
                    if(h.collider.name == "Stream")
                    {
                        hasCollision = true;
                        break;
                    }
                }
                if(hasCollision)
                {
                    continue;
                }
                hits = Physics2D.RaycastAll(pos + new Vector2(smallMaxOffset.x * rndScl, 0), Vector2.right, smallWidth * rndScl,  1 << LayerMask.NameToLayer("Obstacle"));
                foreach(RaycastHit2D h in hits)
                {
                    if(h.collider.name == "Stream")
                    {
                        hasCollision = true;
                        break;
                    }
                }
                if(hasCollision)
                {
                    continue;
                }
                hits = Physics2D.RaycastAll(pos + new Vector2(0f, smallMinOffset.y * rndScl), Vector2.up, smallHeight * rndScl, 1 << LayerMask.NameToLayer("Obstacle"));
                foreach(RaycastHit2D h in hits)
                {
                    if(h.collider.name == "Stream")
                    {
                        hasCollision = true;
                        break;
                    }
                }
                if(hasCollision)
                {
                    continue;
                }
                hits = Physics2D.RaycastAll(pos + new Vector2(0f, smallMaxOffset.y * rndScl), -Vector2.up, smallHeight * rndScl, 1 << LayerMask.NameToLayer("Obstacle"));
                foreach(RaycastHit2D h in hits)
                {
                    if(h.collider.name == "Stream")
                    {
                        hasCollision = true;
                        break;
                    }
                }
                if(hasCollision)
                {
                    continue;
                }
                // Unlike the footprint rays, these 0.05 probes from the pivot reject a spot next
                // to any Obstacle collider, not only ones named Stream.
                if(Physics2D.Raycast(pos, -Vector2.right, 0.05f,  1 << LayerMask.NameToLayer("Obstacle")))
                {
                    continue;
                }
                if(Physics2D.Raycast(pos, Vector2.right, 0.05f,  1 << LayerMask.NameToLayer("Obstacle")))
                {
                    continue;
                }

                // Props keep at least 1 unit from each site centre.
                foreach(Transform castle in castles)
                {
                    if(Vector2.Distance(castle.position, pos) < 1f)
                    {
                        hasCollision = true;
                        break;
                    }
                }
                if(hasCollision)
                {
                    continue;
                }
                GameObject rinstance = Instantiate(rockPrefabs[Random.Range(0, rockPrefabs.Length)], pos, Quaternion.identity);
                rinstance.transform.localScale = Vector3.one * rndScl;
                // Half of the rocks are mirrored by a 180 degree turn about y.
                if(Random.Range(0, 2) == 0)
                {
                    rinstance.transform.localEulerAngles = new Vector3(0, 180f, 0);
                }
                rinstance.transform.parent = envRoot.transform;
                rocks.Add(rinstance.transform);
                i++;
            }
            // Same draw order rule as for grass; each prop kind numbers its own sortingOrder
            // values from 0.
            rocks.Sort(delegate(Transform x, Transform y){
                return x.position.y.CompareTo(y.position.y);
            });
            for(int i = 0; i < rocks.Count; i++)
            {
                rocks[i].GetComponent<SpriteRenderer>().sortingOrder = rocks.Count - 1 - i;
            }
            if(debugMode)
            {
                Debug.Log("Rocks " + (Time.realtimeSinceStartup - tempTime));
            }
                
            tempTime             = Time.realtimeSinceStartup;
            // logs
            List<Transform> logs = new List<Transform>();
            // Logs are scaled 0.4 to 0.5 with a footprint of x -0.25 to 0.3 and y -0.3 to 0.5 at
            // scale 1; their checks are the same as for rocks.
            for(int i = 0; i < numOfLogs;)
            {
                bool hasCollision  = false;
                float rndScl       = Random.Range(0.4f, 0.5f);
                pos                = new Vector3(Random.Range(-envArea.x, envArea.x), Random.Range(-envArea.y, envArea.y), 0f);
                Vector2 smallMaxOffset   = new Vector2(-0.25f, 0.5f);
                Vector2 smallMinOffset   = new Vector2(0.3f, -0.3f);
                float smallWidth  = -smallMaxOffset.x + smallMinOffset.x;
                float smallHeight = smallMaxOffset.y - smallMinOffset.y;
                RaycastHit2D[] hits = Physics2D.RaycastAll(pos + new Vector2(smallMinOffset.x * rndScl, 0), -Vector2.right, smallWidth * rndScl,  1 << LayerMask.NameToLayer("Obstacle"));
                foreach(RaycastHit2D h in hits)
                {
                    if(h.collider.name == "Stream")
                    {
                        hasCollision = true;
                        break;
                    }
                }
                if(hasCollision)
                {
                    continue;
                }
                hits = Physics2D.RaycastAll(pos + new Vector2(smallMaxOffset.x * rndScl, 0), Vector2.right, smallWidth * rndScl,  1 << LayerMask.NameToLayer("Obstacle"));
                foreach(RaycastHit2D h in hits)
                {
                    if(h.collider.name == "Stream")
                    {
                        hasCollision = true;
                        break;
                    }
                }
                if(hasCollision)
                {
                    continue;
                }
                hits = Physics2D.RaycastAll(pos + new Vector2(0f, smallMinOffset.y * rndScl), Vector2.up, smallHeight * rndScl, 1 << LayerMask.NameToLayer("Obstacle"));
                foreach(RaycastHit2D h in hits)
                {
                    if(h.collider.name == "Stream")
                    {
                        hasCollision = true;
                        break;
                    }
                }
                if(hasCollision)
                {
                    continue;
                }
                hits = Physics2D.RaycastAll(pos + new Vector2(0f, smallMaxOffset.y * rndScl), -Vector2.up, smallHeight * rndScl, 1 << LayerMask.NameToLayer("Obstacle"));
                foreach(RaycastHit2D h in hits)
                {
                    if(h.collider.name == "Stream")
                    {
                        hasCollision = true;
                        break;
                    }
                }
                if(hasCollision)
                {
                    continue;
                }
                if(Physics2D.Raycast(pos, -Vector2.right, 0.05f,  1 << LayerMask.NameToLayer("Obstacle")))
                {
                    continue;
                }
                if(Physics2D.Raycast(pos, Vector2.right, 0.05f,  1 << LayerMask.NameToLayer("Obstacle")))
                {
                    continue;
                }
                foreach(Transform castle in castles)
                {
                    if(Vector2.Distance(castle.position, pos) < 1f)
                    {
                        hasCollision = true;
                        break;
                    }
                }
                if(hasCollision)
                {
                    continue;
                }
                GameObject linstance = Instantiate(logPrefab, pos, Quaternion.identity);
                linstance.transform.localScale = Vector3.one * rndScl;
                // Mirrored logs lean between 45 and 90 degrees, unmirrored ones between -45 and
                // 90.
                if(Random.Range(0, 2) == 0)
                {
                    linstance.transform.localEulerAngles = new Vector3(0, 180f, Random.Range(45f, 90f));
                }
                else
                {
                    linstance.transform.localEulerAngles = new Vector3(0, 0f, Random.Range(-45f, 90f));
                }
                linstance.transform.parent = envRoot.transform;
                logs.Add(linstance.transform);
                i++;
            }
            logs.Sort(delegate(Transform x, Transform y){
                return x.position.y.CompareTo(y.position.y);
            });
            for(int i = 0; i < logs.Count; i++)
            {
                logs[i].GetComponent<SpriteRenderer>().sortingOrder = logs.Count - 1 - i;
            }
            if(debugMode)
            {
                Debug.Log("Logs " + (Time.realtimeSinceStartup - tempTime));
            }
                
            tempTime             = Time.realtimeSinceStartup;
            // stumps
            List<Transform> stumps = new List<Transform>();
            // Stumps are scaled 0.5 to 0.8 with a footprint of x -0.25 to 0.25 and y -0.1 to 0.35;
            // their checks are the same as for rocks and logs.
            for(int i = 0; i < numOfStumps;)
            {
                bool hasCollision  = false;
                float rndScl       = Random.Range(0.5f, 0.8f);
                pos                = new Vector3(Random.Range(-envArea.x, envArea.x), Random.Range(-envArea.y, envArea.y), 0f);
                Vector2 smallMaxOffset   = new Vector2(-0.25f, 0.35f);
                Vector2 smallMinOffset   = new Vector2(0.25f, -0.1f);
                float smallWidth  = -smallMaxOffset.x + smallMinOffset.x;
                float smallHeight = smallMaxOffset.y - smallMinOffset.y;
                RaycastHit2D[] hits = Physics2D.RaycastAll(pos + new Vector2(smallMinOffset.x * rndScl, 0), -Vector2.right, smallWidth * rndScl,  1 << LayerMask.NameToLayer("Obstacle"));
                foreach(RaycastHit2D h in hits)
                {
                    if(h.collider.name == "Stream")
                    {
                        hasCollision = true;
                        break;
                    }
                }
                if(hasCollision)
                {
                    continue;
                }
                hits = Physics2D.RaycastAll(pos + new Vector2(smallMaxOffset.x * rndScl, 0), Vector2.right, smallWidth * rndScl,  1 << LayerMask.NameToLayer("Obstacle"));
                foreach(RaycastHit2D h in hits)
                {
                    if(h.collider.name == "Stream")
                    {
                        hasCollision = true;
                        break;
                    }
                }
                if(hasCollision)
                {
                    continue;
                }
                hits = Physics2D.RaycastAll(pos + new Vector2(0f, smallMinOffset.y * rndScl), Vector2.up, smallHeight * rndScl, 1 << LayerMask.NameToLayer("Obstacle"));
                foreach(RaycastHit2D h in hits)
                {
                    if(h.collider.name == "Stream")
                    {
                        hasCollision = true;
                        break;
                    }
                }
                if(hasCollision)
                {
                    continue;
                }
                hits = Physics2D.RaycastAll(pos + new Vector2(0f, smallMaxOffset.y * rndScl), -Vector2.up, smallHeight * rndScl, 1 << LayerMask.NameToLayer("Obstacle"));
                foreach(RaycastHit2D h in hits)
                {
                    if(h.collider.name == "Stream")
                    {
                        hasCollision = true;
                        break;
                    }
                }
                if(hasCollision)
                {
                    continue;
                }
                if(Physics2D.Raycast(pos, -Vector2.right, 0.05f,  1 << LayerMask.NameToLayer("Obstacle")))
                {
                    continue;
                }
                if(Physics2D.Raycast(pos, Vector2.right, 0.05f,  1 << LayerMask.NameToLayer("Obstacle")))
                {
                    continue;
                }
                foreach(Transform castle in castles)
                {
                    if(Vector2.Distance(castle.position, pos) < 1f)
                    {
                        hasCollision = true;
                        break;
                    }
                }
                if(hasCollision)
                {
                    continue;
                }
                GameObject sinstance = Instantiate(stumpPrefab, pos, Quaternion.identity);
                sinstance.transform.localScale = Vector3.one * rndScl;
                if(Random.Range(0, 2) == 0)
                {
                    sinstance.transform.localEulerAngles = new Vector3(0, 180f, 0);
                }
                sinstance.transform.parent = envRoot.transform;
                stumps.Add(sinstance.transform);
                i++;
            }
            stumps.Sort(delegate(Transform x, Transform y){
                return x.position.y.CompareTo(y.position.y);
            });
            for(int i = 0; i < stumps.Count; i++)
            {
                stumps[i].GetComponent<SpriteRenderer>().sortingOrder = stumps.Count - 1 - i;
            }
            if(debugMode)
            {
                Debug.Log("Stumps " + (Time.realtimeSinceStartup - tempTime));
            }
            
            
            
            // The ground prefab is instantiated at its own stored position and is not parented
            // under Environment.
            tempTime             = Time.realtimeSinceStartup;
            // generate ground
            Instantiate(groundPrefabs[ground]);
            if(debugMode)
            {
                Debug.Log("Ground " + (Time.realtimeSinceStartup - tempTime));
            }
            
            
            tempTime             = Time.realtimeSinceStartup;
            // A non-zero count anywhere in numOfOptTrees switches to one fixed prefab per index;
            // all zeros mean random prefabs.
            bool useOpSetting = false;

            foreach(int i in numOfOptTrees)
            {
                if(i > 0) useOpSetting = true;
                if(i > 0) Debug.Log(i + "  useOptSettins changed to true");
            }

            if (!useOpSetting)
            {
                // so we don't use the optimal treeprefab setting, and now we decide which tree prefab we take by random
                int numAcceptedTrees = 0;
                // Splits the total evenly over the entries and gives the remainder one extra tree
                // each from the front. With 305 trees over 12 entries each gets 25 and the first 5
                // get 26, for 5 × 26 + 7 × 25 = 305. In this mode the entries only set batch
                // sizes, since each tree still draws a random prefab.
                int minNumOfTreesOnMap = Mathf.FloorToInt(numOfTrees / numOfOptTrees.Length);
                int rest = numOfTrees - minNumOfTreesOnMap * numOfOptTrees.Length;
                for(int i = 0; i < numOfOptTrees.Length; i++)
                {
                    numOfOptTrees[i] = minNumOfTreesOnMap;
                    if (i < rest) numOfOptTrees[i]++;
                    numAcceptedTrees += numOfOptTrees[i];
                }
            }


            // generate trees
            List<Transform> trees = new List<Transform>();
            // Minimum distance between tree pivots; clustered trees step 0.2 to 0.4 from the
            // previous one.
            float treeRadius      = 0.2f;

            // Each index with a positive count is filled as one batch, looping until that many
            // trees have been accepted.
            for (int tp = 0; tp < numOfOptTrees.Length; tp++)
            {
                if (numOfOptTrees[tp] > 0)
                {

                    int numAcceptedTrees = 0;
                    // Probability that the next candidate grows the current cluster instead of
                    // starting a fresh one: 0.95 when the last fresh start lay strictly inside the
                    // castle region, 0.75 otherwise, so clusters started there run longer on
                    // average.
                    float fOccupiedRate = 0.75f;

                    while (true)
                    {


                        bool hasCollision = false;
                        // Both bounds are 0.5, so every tree is scaled to 0.5.
                        float rndScl = Random.Range(0.5f, 0.5f);
                        if(numAcceptedTrees > 0)
                        {
                            if (Random.value < fOccupiedRate)
                            {
                                float intDis = Random.Range(treeRadius, treeRadius + 0.2f);
                                // The cluster continues from the most recently placed tree, which
                                // in this branch belongs to the current batch.
                                Vector2 intPos = (Vector2)trees[trees.Count - 1].position;
                                Vector2 moveDir = new Vector2(Random.Range(-1f, 1f), Random.Range(-1f, 1f));
                                pos = intPos + Vector2.ClampMagnitude(moveDir.normalized, intDis);

                                if (pos.x < -envArea.x || pos.x > envArea.x || pos.y < -envArea.y || pos.y > envArea.y)
                                {
                                    continue;
                                }
                            }
                            else
                            {
                                pos = new Vector3(Random.Range(-envArea.x, envArea.x), Random.Range(-envArea.y, envArea.y), 0f);
                                // The rate is updated whenever a fresh position is drawn, even if
                                // the later checks reject it.
                                if (pos.x > -gameArea.x && pos.x < gameArea.x && pos.y > gameAreaMinY && pos.y < gameArea.y)
                                {
                                    fOccupiedRate = 0.95f;
                                }
                                else
                                {
                                    fOccupiedRate = 0.75f;
                                }

                            }
                        }
                        else
                        {
                            pos = new Vector3(Random.Range(-envArea.x, envArea.x), Random.Range(-envArea.y, envArea.y), 0f);

                            if (pos.x > -gameArea.x && pos.x < gameArea.x && pos.y > gameAreaMinY && pos.y < gameArea.y)
                            {
                                fOccupiedRate = 0.95f;
                            }
                            else
                            {
                                fOccupiedRate = 0.75f;
                            }
                        }

                        // Trees run the same probes, footprint and site checks as the small props,
                        // plus a spacing of treeRadius to every earlier tree of any batch.
                        if (Physics2D.Raycast(pos, -Vector2.right, 0.05f, 1 << LayerMask.NameToLayer("Obstacle")))
                        {
                            continue;
                        }
                        if (Physics2D.Raycast(pos, Vector2.right, 0.05f, 1 << LayerMask.NameToLayer("Obstacle")))
                        {
                            continue;
                        }
                        // Tree footprint at scale 1: x -0.56 to 0.65 and y -0.15 to 1.0; at the
                        // fixed scale 0.5 the horizontal rays span 0.605 and the vertical ones
                        // 0.575.
                        Vector2 smallMaxOffset = new Vector2(-0.56f, 1.0f);
                        Vector2 smallMinOffset = new Vector2(0.65f, -0.15f);
                        float smallWidth = -smallMaxOffset.x + smallMinOffset.x;
                        float smallHeight = smallMaxOffset.y - smallMinOffset.y;
                        RaycastHit2D[] hits = Physics2D.RaycastAll(pos + new Vector2(smallMinOffset.x * rndScl, 0), -Vector2.right, smallWidth * rndScl, 1 << LayerMask.NameToLayer("Obstacle"));
                        foreach (RaycastHit2D h in hits)
                        {
                            if (h.collider.name == "Stream")
                            {
                                hasCollision = true;
                                break;
                            }
                        }
                        if (hasCollision)
                        {
                            continue;
                        }
                        hits = Physics2D.RaycastAll(pos + new Vector2(smallMaxOffset.x * rndScl, 0), Vector2.right, smallWidth * rndScl, 1 << LayerMask.NameToLayer("Obstacle"));
                        foreach (RaycastHit2D h in hits)
                        {
                            if (h.collider.name == "Stream")
                            {
                                hasCollision = true;
                                break;
                            }
                        }
                        if (hasCollision)
                        {
                            continue;
                        }
                        hits = Physics2D.RaycastAll(pos + new Vector2(0f, smallMinOffset.y * rndScl), Vector2.up, smallHeight * rndScl, 1 << LayerMask.NameToLayer("Obstacle"));
                        foreach (RaycastHit2D h in hits)
                        {
                            if (h.collider.name == "Stream")
                            {
                                hasCollision = true;
                                break;
                            }
                        }
                        if (hasCollision)
                        {
                            continue;
                        }
                        hits = Physics2D.RaycastAll(pos + new Vector2(0f, smallMaxOffset.y * rndScl), -Vector2.up, smallHeight * rndScl, 1 << LayerMask.NameToLayer("Obstacle"));
                        foreach (RaycastHit2D h in hits)
                        {
                            if (h.collider.name == "Stream")
                            {
                                hasCollision = true;
                                break;
                            }
                        }
                        if (hasCollision)
                        {
                            continue;
                        }
                        foreach (Transform castle in castles)
                        {
                            if (Vector2.Distance(castle.position, pos) < 1f)
                            {
                                hasCollision = true;
                                break;
                            }
                        }
                        if (hasCollision)
                        {
                            continue;
                        }
                        foreach (Transform tree in trees)
                        {
                            if (Vector2.Distance(tree.position, pos) < treeRadius)
                            {
                                hasCollision = true;
                                break;
                            }
                        }
                        if (hasCollision)
                        {
                            continue;
                        }

                           GameObject treeInstance = null;
                            // Random mode chooses snow trees on snow ground, palms in desert and
                            // ordinary trees otherwise; the fixed mode always uses
                            // treePrefabs[tp], whatever the ground.
                            if (!useOpSetting)
                            {
                                if (snow)
                                {
                                    treeInstance = Instantiate(snowTreePrefabs[Random.Range(0, snowTreePrefabs.Length)], pos, Quaternion.identity);
                                }
                                else
                                {
                                    if (desert)                                
                                    {
                                        treeInstance = Instantiate(palmTreePrefabs[Random.Range(0, palmTreePrefabs.Length)], pos, Quaternion.identity);
                                    }
                                    else
                                    {
                                        treeInstance = Instantiate(treePrefabs[Random.Range(0, treePrefabs.Length)], pos, Quaternion.identity);
                                    }
                                }
                            }
                            else
                            {
                                treeInstance = Instantiate(treePrefabs[tp], pos, Quaternion.identity);
                                Debug.Log("using opt settings");
                            }
                        
                            // Trees outside the site bounding box, widened by 0.4 on each side and
                            // 0.2 at the top, lose their BoxCollider2D. Candidate y never goes
                            // below -5.2 and minY is at most 0, so the minY - 85 test never fires,
                            // and only the side and top limits remove colliders.
                            if (pos.x < minX - 0.4f || pos.x > maxX + 0.4f || pos.y < minY - 85f || pos.y > maxY + 0.2f)
                            {
                            DestroyImmediate(treeInstance.GetComponent<BoxCollider2D>());
                            }
                            treeInstance.transform.localScale = Vector3.one * rndScl;
                            treeInstance.transform.parent = envRoot.transform;
                            trees.Add(treeInstance.transform);
                            numAcceptedTrees++;
                            if (numAcceptedTrees >= numOfOptTrees[tp]) break;
                        

                    }
                }    
                
            }
                
            if(debugMode)
            {
                // Instance names carry the (Clone) suffix Unity appends to instantiated prefabs,
                // which these counts match.
                Debug.Log("Tree1 count: " + trees.FindAll(x => x.name == "Tree1(Clone)").Count);
                Debug.Log("Tree2 count: " + trees.FindAll(x => x.name == "Tree2(Clone)").Count);
                Debug.Log("Tree3 count: " + trees.FindAll(x => x.name == "Tree3(Clone)").Count);
                Debug.Log("Tree4 count: " + trees.FindAll(x => x.name == "Tree4(Clone)").Count);
                Debug.Log("Tree5 count: " + trees.FindAll(x => x.name == "Tree5(Clone)").Count);
                Debug.Log("Tree6 count: " + trees.FindAll(x => x.name == "Tree6(Clone)").Count);
                Debug.Log("Tree7 count: " + trees.FindAll(x => x.name == "Tree7(Clone)").Count);
                Debug.Log("Spruce1 count: " + trees.FindAll(x => x.name == "Spruce1(Clone)").Count);
                Debug.Log("Spruce2 count: " + trees.FindAll(x => x.name == "Spruce2(Clone)").Count);
                Debug.Log("Spruce3 count: " + trees.FindAll(x => x.name == "Spruce3(Clone)").Count);
                Debug.Log("Spruce4 count: " + trees.FindAll(x => x.name == "Spruce4(Clone)").Count);
                Debug.Log("Spruce5 count: " + trees.FindAll(x => x.name == "Spruce5(Clone)").Count);
            }

            if(debugMode)
            {
                Debug.Log("Trees " + (Time.realtimeSinceStartup - tempTime));
            }
            
            
            // The temporary corridors are destroyed first so that only real obstacles split the
            // sites into areas below.
            tempTime             = Time.realtimeSinceStartup;
            // generate pathfinding path, like if there are two castles on the same side
            // or there's an obstacle between them
                
            DestroyImmediate(pathCollParent.gameObject);
            // nr always indexes the group just added, the last entry of connectedCastles.
            int nr                                 = 0;
            List<List<int>> connectedCastles = new List<List<int>>();
            // Builds areas of sites that see each other: the group for site x holds x and every
            // site whose straight line from x meets no Obstacle collider. If any member already
            // belongs to an earlier group, the new group is merged into that group and dropped.
            // With sites 0, 1 and 2 where only 0 and 1 see each other, the result is {0, 1} and
            // {2}.
            for(int x = 0; x < castles.Count; x++)
            {
                connectedCastles.Add(new List<int>());
                for(int y = 0; y < castles.Count; y++)
                {
                    bool noObstacle = true;
                    if(x != y && !connectedCastles[nr].Contains(y))
                    {
                        Vector2 path     = castles[y].position - castles[x].position;
                        float dist       = path.magnitude;
                        RaycastHit2D[] hits = Physics2D.RaycastAll(castles[x].position, path.normalized, dist, 1 << LayerMask.NameToLayer("Obstacle"));
                        foreach(RaycastHit2D h in hits)
                        {
                            if(h.collider != null)
                            {
                                noObstacle = false;
                                break;
                            }
                        }
                        if(noObstacle)
                        {
                            connectedCastles[nr].Add(y);    
                        }
                    }
                    else if(x == y)
                    {
                        connectedCastles[nr].Add(y);  
                    }
                }
                // Only the first earlier group sharing a member receives the merge.
                bool mergedIntoEarlier = false;
                for(int i = 0; i < connectedCastles[nr].Count; i++)
                {
                    for(int j = 0; j < connectedCastles.Count - 1; j++)
                    {
                        if(connectedCastles[j].Contains(connectedCastles[nr][i]))
                        {
                            foreach(int el in connectedCastles[nr])
                            {
                                if(!connectedCastles[j].Contains(el))
                                {
                                    connectedCastles[j].Add(el);
                                }
                            }
                            connectedCastles.RemoveAt(nr);
                            nr--;
                            mergedIntoEarlier = true;
                        }
                        if(mergedIntoEarlier)
                        {
                            break;
                        }
                    }
                    if(mergedIntoEarlier)
                    {
                        break;
                    }
                }
                nr++;
            }
                
            // create bridges
            List<int[]> curConnectedCastles    = new List<int[]>();
            List<Transform> bridges      = new List<Transform>();
            List<Transform> bridgePlaces = new List<Transform>();

            // Smaller areas are handled first.
            connectedCastles.Sort(delegate(List<int> x, List<int> y){
                return x.Count.CompareTo(y.Count);
            });
            // connectedAreas[a] lists the areas that area a has been bridged to; every bridge
            // writes the link in both directions.
            List<List<int>> connectedAreas = new List<List<int>>();
            for(int i = 0; i < connectedCastles.Count; i++)
            {
                connectedAreas.Add(new List<int>());
            }
            for (int i = 0; i < connectedCastles.Count; i++)
            {
                // One bridge attempt for a single-site area, otherwise one or two: an area of 3
                // draws 1 to 3, which the clamp caps at 2.
                int bridgesToBeGenerated = Mathf.Clamp(Random.Range(1, connectedCastles[i].Count + 1), 1, 2);
                for(int attempt = 0; attempt < bridgesToBeGenerated; attempt++)
                {
                    for (int j = 0; j < castles.Count; j++)
                    {
                        int bridgeCount         = 0;
                        // Targets are sites outside area i whose area has not yet been bridged to
                        // it; the line runs from the first site of area i to site j.
                        int localAreaID         = connectedCastles.FindIndex(b => b.Contains(j));
                        if (i != j && !connectedCastles[i].Contains(j) && !connectedAreas[i].Contains(localAreaID))
                        {
                            Vector2 path        = castles[j].position - castles[connectedCastles[i][0]].position;
                            float dist          = path.magnitude;
                            // The line is cast both ways: the forward hits give where it enters
                            // each stream collider and the reverse hits where it leaves.
                            RaycastHit2D[] hits = Physics2D.RaycastAll(castles[connectedCastles[i][0]].position, path.normalized, dist, 1 << LayerMask.NameToLayer("Obstacle"));
                            RaycastHit2D[] hits2 = Physics2D.RaycastAll(castles[j].position, -path.normalized, dist, 1 << LayerMask.NameToLayer("Obstacle"));
                            bool streamHit        = false;
                            bool otherObstacleHit = false;
                            // A bridge is tried only when every Obstacle hit on the line is a
                            // Stream collider; any other obstacle rules the line out.
                            foreach (RaycastHit2D h in hits)
                            {
                                if (h.collider != null)
                                {
                                    if (h.collider.name == "Stream")
                                    {
                                        streamHit = true;
                                    }
                                    else
                                    {
                                        otherObstacleHit = true;
                                        break;
                                    }

                                }
                            }
                            // Per-line records: streams already bridged on this line and, for each
                            // placed bridge, the stream, segment and slot it was added to, so that
                            // the line's bridges can be undone.
                            List<Transform> alreadyUtilized = new List<Transform>();
                            List<int> streamIDs      = new List<int>();
                            List<int> streamPartIDs = new List<int>();
                            List<int> streamCollIDs = new List<int>();
                            
                            if (streamHit && !otherObstacleHit)
                            {
                                
                                for (int k = 0; k < hits.Length; k++)
                                {
                                    // Pairs forward hit k with reverse hit n-1-k, the far side of
                                    // the same crossing, and takes the midpoint. With two streams
                                    // A then B, the forward hits are the near sides of A and B and
                                    // the reverse hits the far sides of B then A, so k = 0 pairs
                                    // both sides of A.
                                    Vector2 bridgePos = hits[k].point + (hits2[hits2.Length - 1 - k].point - hits[k].point) * 0.5f ;
                                    // hits[k].transform is the collider object inside a segment
                                    // and its grandparent is the stream root, so each stream gets
                                    // at most one bridge per line.
                                    bool streamUtilized = alreadyUtilized.Contains(hits[k].transform.parent.parent);


                                    // When the next hit is another segment of the same stream, the
                                    // midpoint uses that hit's far side so the bridge spans both
                                    // segments.
                                    if (k + 1 < hits.Length && hits[k].transform.parent.parent == hits[k + 1].transform.parent.parent)
                                    {
                                        bridgePos = hits[k].point + (hits2[hits2.Length - 1 - (k + 1)].point - hits[k].point) * 0.5f;
                                    }

                                    if (!streamUtilized)
                                    {

                                        // A bridge is refused when the pivot of a segment that
                                        // already carries a bridge lies within 0.45 of the new
                                        // position; bridgePlaces holds those segments.
                                        if (bridgePlaces.Find(b => Vector2.Distance(b.position, bridgePos) < 0.45f) == null)
                                        {
                                            GameObject bridgeInstance = Instantiate(bridgePrefab, bridgePos, Quaternion.identity);
                                            // Signed angle from up to the line, so the bridge's up
                                            // axis points along the crossing: Vector2.Angle is
                                            // unsigned, and a line heading right needs a
                                            // clockwise, negative turn.
                                            float zAngle              = Vector2.Angle(Vector2.up, path);
                                            if (path.x > 0)
                                            {
                                                zAngle = -zAngle;
                                            }

                                            bridgeInstance.transform.localEulerAngles = new Vector3(0f, 0, zAngle);
                                            alreadyUtilized.Add(hits[k].transform.parent.parent);
                                            bridgeInstance.name = "Bridge from " + castles[connectedCastles[i][0]].name + " to " + castles[j].name;
                                            connectedAreas[i].Add(localAreaID);
                                            connectedAreas[localAreaID].Add(i);
                                            bridges.Add(bridgeInstance.transform);
                                            // bridgePlaces stays parallel to bridges: entry n is
                                            // the segment under bridge n, which the pillar step
                                            // needs.
                                            bridgePlaces.Add(hits[k].transform.parent);
                                            bridgeCount++;


                                            Transform bridgeStream = hits[k].transform.parent;
                                            int s;
                                            // Parses the indices back out of the names set at
                                            // creation: the stream root's name gives s and the
                                            // segment's name gives sp.
                                            int.TryParse(bridgeStream.parent.name, out s);
                                            int sp;
                                            int.TryParse(bridgeStream.name, out sp);

                                            streampartcoll[s][sp].Add(bridgeInstance.transform);
                                            streamIDs.Add(s);
                                            streamPartIDs.Add(sp);
                                            streamCollIDs.Add(streampartcoll[s][sp].Count - 1);

                                            // Records each unordered site pair a bridge was built
                                            // for; the final check uses these pairs.
                                            if (curConnectedCastles.Find(q => (q[0] == connectedCastles[i][0] && q[1] == j) || (q[0] == j && q[1] == connectedCastles[i][0])) == null)
                                            {
                                                curConnectedCastles.Add(new int[] { connectedCastles[i][0], j});
                                            }
                                        }
                                        else
                                        {
                                            // A refused crossing abandons the whole line: bridges
                                            // it already received are destroyed and the area link
                                            // removed in both directions, undoing bridgeCount
                                            // entries from the ends of bridges and bridgePlaces.
                                            if(bridgeCount > 0)
                                            {
                                                connectedAreas[i].Remove(localAreaID);
                                                connectedAreas[localAreaID].Remove(i);
                                                for (int r = 0; r < bridgeCount; r++)
                                                {
                                                    DestroyImmediate(bridges[bridges.Count - 1].gameObject);
                                                    bridges.RemoveAt(bridges.Count - 1);
                                                    bridgePlaces.RemoveAt(bridgePlaces.Count - 1);
                                                    streampartcoll[streamIDs[r]][streamPartIDs[r]].RemoveAt(streamCollIDs[r]);
                                                   
                                                }
                                            }
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Rebuilds stream colliders so that bridges become passable: a segment with bridges
            // loses its BoxCollider2D and gets PolygonCollider2D pieces covering only the water
            // between bridges and segment ends. curStreamColl is the latest piece that may still
            // be extended into the next segment; continueFromPrevBridge means the previous segment
            // ended under a bridge, so this segment's water starts at that bridge.
            for (int i = 0; i < streampartcoll.Count; i++)
            {
                PolygonCollider2D curStreamColl = null;
                bool continueFromPrevBridge     = false;
                for (int j = 0; j < streampartcoll[i].Count; j++)
                {
                    Transform strmPart = streamparts[i][j];
                    Transform strmPartInner = strmPart.Find("Stream");
                    Transform strmPartEnd = strmPart.Find("StreamEnd");
                    float scaleM = 1f;
                    Vector3 angles = strmPart.localEulerAngles;
                    // Segments mirrored about y get scaleM -1, which flips the side offsets of the
                    // polygon points.
                    if (angles.y == 180f)
                    {
                        scaleM = -1f;
                    }
                    if (streampartcoll[i][j].Count > 0)
                    {
                        // Bridges are handled from nearest to farthest from the segment's start.
                        streampartcoll[i][j].Sort(delegate(Transform x, Transform y){
                            return Vector2.Distance(strmPart.position, x.position).CompareTo(Vector2.Distance(strmPart.position, y.position));
                        });
                        RemoveBoxCollider(strmPartInner);
                        for (int k = 0; k < streampartcoll[i][j].Count; k++)
                        {
                            Transform curBridge = streampartcoll[i][j][k];
                            Transform topLeft = curBridge.Find("TopL");
                            Transform topRight = curBridge.Find("TopR");
                            Transform bottomLeft = curBridge.Find("BottomL");
                            Transform bottomRight = curBridge.Find("BottomR");

                            float rZVal = curBridge.localEulerAngles.z;
                            // Turning bridge and segment by the same angle about the world origin
                            // keeps their relative placement while making the bridge axis-aligned,
                            // so the corner positions give a plain box test with 0.1 slack; both
                            // are turned back afterwards.
                            curBridge.RotateAround(Vector3.zero, Vector3.forward, -rZVal);
                            strmPart.RotateAround(Vector3.zero, Vector3.forward, -rZVal);

                            float errVal = 0.1f;
                            // The box spans TopL.x to TopR.x and BottomL.y to TopL.y; the segment
                            // start and its StreamEnd are each tested against it.
                            bool startOutsideBridge = (strmPart.position.x < (topLeft.position.x - errVal) || strmPart.position.x > (topRight.position.x + errVal) || strmPart.position.y < (bottomLeft.position.y - errVal) || strmPart.position.y > (topLeft.position.y + errVal));
                            bool endOutsideBridge = (strmPartEnd.position.x < (topLeft.position.x - errVal) || strmPartEnd.position.x > (topRight.position.x + errVal) || strmPartEnd.position.y < (bottomLeft.position.y - errVal) || strmPartEnd.position.y > (topLeft.position.y + errVal));
                            curBridge.RotateAround(Vector3.zero, Vector3.forward, rZVal);
                            strmPart.RotateAround(Vector3.zero, Vector3.forward, rZVal);

                            // Turns the bridge 180 degrees when its -right end is nearer the point
                            // one unit along the segment's up axis from its start. The polygons
                            // below join the R edge to the water before the bridge and the L edge
                            // to the water after it.
                            if (Vector2.Distance(curBridge.position - curBridge.right, strmPart.position + strmPart.up) < Vector2.Distance(curBridge.position + curBridge.right, strmPart.position + strmPart.up))
                            {
                                curBridge.localEulerAngles = curBridge.localEulerAngles + new Vector3(0, 0, 180f);
                            }

                            // Water between the segment start, or the previous bridge, and this
                            // bridge needs its own piece.
                            if (startOutsideBridge)
                            {
                                PolygonCollider2D newStreamColl = strmPartInner.gameObject.AddComponent<PolygonCollider2D>();
                                curStreamColl = newStreamColl;

                                if (k > 0 || continueFromPrevBridge)
                                {


                                    Transform prevBridge = null;
                                    if (continueFromPrevBridge)
                                    {
                                        prevBridge = streampartcoll[i][j - 1][streampartcoll[i][j - 1].Count - 1];
                                    }
                                    else
                                    {
                                        prevBridge = streampartcoll[i][j][k - 1];
                                    }

                                    Vector2[] newCollPath = new Vector2[3];
                                    // lowerBridge is the current bridge and upperBridge the
                                    // previous one; if their facing edges meet, a triangle fills
                                    // the gap, otherwise a quadrilateral 0.575 wide at each bridge
                                    // edge.
                                    if (TwoBridgesIntersection(curBridge, prevBridge, scaleM, strmPartInner, out newCollPath))
                                    {
                                        newStreamColl.SetPath(0, newCollPath);
                                    }
                                    else
                                    {
                                        Vector2 complPathPoint0 = (Vector2)prevBridge.Find("TopL").position;
                                        Vector2 complPathPoint1 = (Vector2)prevBridge.Find("BottomL").position;
                                        Vector2 complPathPoint2 = (Vector2)topRight.position + ((Vector2)bottomRight.position - (Vector2)topRight.position) * 0.5f + (Vector2)curBridge.up * (collSizeX * 0.25f) * scaleM;
                                        Vector2 complPathPoint3 = complPathPoint2 - (Vector2)curBridge.up * (collSizeX * 0.5f) * scaleM;
                                        Vector2 complPathPoint4 = complPathPoint1 + (complPathPoint0 - complPathPoint1) * 0.5f - (Vector2)prevBridge.up * (collSizeX * 0.25f) * scaleM;
                                        Vector2 complPathPoint5 = complPathPoint0 + (complPathPoint1 - complPathPoint0) * 0.5f + (Vector2)prevBridge.up * (collSizeX * 0.25f) * scaleM;

                                        // SetPath expects points in the collider object's local
                                        // space, hence the conversions.
                                        complPathPoint2 = (Vector2)strmPartInner.InverseTransformPoint(complPathPoint2);
                                        complPathPoint3 = (Vector2)strmPartInner.InverseTransformPoint(complPathPoint3);
                                        complPathPoint4 = (Vector2)strmPartInner.InverseTransformPoint(complPathPoint4);
                                        complPathPoint5 = (Vector2)strmPartInner.InverseTransformPoint(complPathPoint5);
                                        newStreamColl.SetPath(0, new Vector2[] { complPathPoint2, complPathPoint3, complPathPoint4, complPathPoint5 });
                                    }
                                    continueFromPrevBridge = false;
                                }
                                else
                                {
                                    // First uncovered piece of a segment: it tapers from the
                                    // bridge edge, 0.575 wide, to a 0.1-wide edge at the segment
                                    // start.
                                    Vector2 complPathPoint2 = (Vector2)topRight.position + ((Vector2)bottomRight.position - (Vector2)topRight.position) * 0.5f + (Vector2)curBridge.up * (collSizeX * 0.25f) * scaleM;
                                    Vector2 complPathPoint3 = complPathPoint2 - (Vector2)curBridge.up * (collSizeX * 0.5f) * scaleM;
                                    Vector2 complPathPoint4 = (Vector2)strmPart.position + (Vector2)strmPart.right * 0.05f;
                                    Vector2 complPathPoint5 = (Vector2)strmPart.position - (Vector2)strmPart.right * 0.05f;
                                    complPathPoint2 = (Vector2)strmPartInner.InverseTransformPoint(complPathPoint2);
                                    complPathPoint3 = (Vector2)strmPartInner.InverseTransformPoint(complPathPoint3);
                                    complPathPoint4 = (Vector2)strmPartInner.InverseTransformPoint(complPathPoint4);
                                    complPathPoint5 = (Vector2)strmPartInner.InverseTransformPoint(complPathPoint5);
                                    newStreamColl.SetPath(0, new Vector2[] { complPathPoint2, complPathPoint3, complPathPoint4, complPathPoint5 });
                                }
                            }
                            else
                            {
                                // The bridge covers the segment start, so the water before it
                                // belongs to the previous segment.
                                if (j > 0)
                                {
                                    // If the previous segment already has a polygon, points 2 and
                                    // 3 of curStreamColl are moved from that segment's end to this
                                    // bridge's R edge, so the piece stops at the bridge.
                                    if(streamparts[i][j - 1].Find("Stream").GetComponent<PolygonCollider2D>() != null) 
                                    {
                                        Vector2[] updCollPath = curStreamColl.GetPath(0);
                                        updCollPath[2] = (Vector2)topRight.position + ((Vector2)bottomRight.position - (Vector2)topRight.position) * 0.5f - (Vector2)curBridge.up * (collSizeX * 0.25f) * scaleM;
                                        updCollPath[3] = updCollPath[2] + (Vector2)curBridge.up * (collSizeX * 0.5f) * scaleM;
                                        updCollPath[2] = (Vector2)curStreamColl.transform.InverseTransformPoint(updCollPath[2]);
                                        updCollPath[3] = (Vector2)curStreamColl.transform.InverseTransformPoint(updCollPath[3]);

                                        curStreamColl.SetPath(0, updCollPath);
                                        
                                    }
                                    else
                                    {
                                        // Otherwise the previous segment still has its box; it is
                                        // replaced by a piece from that segment's start to this
                                        // bridge's R edge.
                                        Transform prevStreamPart = streamparts[i][j-1];
                                        Transform prevStreamPartInner = prevStreamPart.Find("Stream");
                                        RemoveBoxCollider(prevStreamPartInner);
                                        PolygonCollider2D prevStreamColl = prevStreamPartInner.gameObject.AddComponent<PolygonCollider2D>();
                                        Vector2[] prevCollPath = new Vector2[4];
                                        prevCollPath[0] = (Vector2)topRight.position + ((Vector2)bottomRight.position - (Vector2)topRight.position) * 0.5f - (Vector2)curBridge.up * (collSizeX * 0.25f);
                                        prevCollPath[1] = prevCollPath[0] + (Vector2)curBridge.up * (collSizeX * 0.5f);
                                        prevCollPath[2] = (Vector2)(prevStreamPart.position - prevStreamPart.right * 0.05f * scaleM);
                                        prevCollPath[3] = (Vector2)(prevStreamPart.position + prevStreamPart.right * 0.05f * scaleM);
                                        prevCollPath[0] = (Vector2)prevStreamPartInner.InverseTransformPoint(prevCollPath[0]);
                                        prevCollPath[1] = (Vector2)prevStreamPartInner.InverseTransformPoint(prevCollPath[1]);
                                        prevCollPath[2] = (Vector2)prevStreamPartInner.InverseTransformPoint(prevCollPath[2]);
                                        prevCollPath[3] = (Vector2)prevStreamPartInner.InverseTransformPoint(prevCollPath[3]);
                                        prevStreamColl.SetPath(0, prevCollPath);
                                    }
                                }
                                curStreamColl = null;
                            }
                            // After the last bridge on the segment, water left before the segment
                            // end gets a piece from the bridge's L edge to the end; it becomes
                            // curStreamColl so that a bridge at the next segment's start can pull
                            // its end back.
                            if(k == streampartcoll[i][j].Count - 1)
                            {
                                if (endOutsideBridge)
                                {
                                    PolygonCollider2D newStreamColl = strmPartInner.gameObject.AddComponent<PolygonCollider2D>();

                                    Vector2 complPathPoint0 = (Vector2)topLeft.position + ((Vector2)bottomLeft.position - (Vector2)topLeft.position) * 0.5f + (Vector2)curBridge.up * (collSizeX * 0.25f) * scaleM;
                                    Vector2 complPathPoint1 = complPathPoint0 - (Vector2)curBridge.up * (collSizeX * 0.5f) * scaleM;
                                    Vector2 complPathPoint2 = (Vector2)strmPartEnd.position + (Vector2)strmPart.right * 0.05f;
                                    Vector2 complPathPoint3 = (Vector2)strmPartEnd.position - (Vector2)strmPart.right * 0.05f;
                                    complPathPoint0 = (Vector2)strmPartInner.InverseTransformPoint(complPathPoint0);
                                    complPathPoint1 = (Vector2)strmPartInner.InverseTransformPoint(complPathPoint1);
                                    complPathPoint2 = (Vector2)strmPartInner.InverseTransformPoint(complPathPoint2);
                                    complPathPoint3 = (Vector2)strmPartInner.InverseTransformPoint(complPathPoint3);
                                    newStreamColl.SetPath(0, new Vector2[] { complPathPoint0, complPathPoint1, complPathPoint2, complPathPoint3 });

                                    curStreamColl = newStreamColl;
                                }
                                else
                                {
                                    curStreamColl = null;
                                }
                                // If the bridge covers the segment end, the next segment continues
                                // from this bridge.
                                continueFromPrevBridge = !endOutsideBridge;
                            }
                        }
                    }
                    else if(continueFromPrevBridge)
                    {
                        // A bridgeless segment after one that ended under a bridge: its box is
                        // replaced by a piece from that bridge's L edge to this segment's end.
                        // Other bridgeless segments keep their boxes.
                        RemoveBoxCollider(strmPartInner);
                        PolygonCollider2D newStreamColl = strmPartInner.gameObject.AddComponent<PolygonCollider2D>();
                        curStreamColl = newStreamColl;
                        Transform prevBridge = streampartcoll[i][j - 1][streampartcoll[i][j - 1].Count - 1];

                        Transform prevtopLeft = prevBridge.Find("TopL");
                        Transform prevbottomLeft = prevBridge.Find("BottomL");
                        Vector2 complPathPoint0 = (Vector2)prevtopLeft.position + ((Vector2)prevbottomLeft.position - (Vector2)prevtopLeft.position) * 0.5f + (Vector2)prevBridge.up * (collSizeX * 0.25f) * scaleM;
                        Vector2 complPathPoint1 = complPathPoint0 - (Vector2)prevBridge.up * (collSizeX * 0.5f) * scaleM;
                        Vector2 complPathPoint2 = (Vector2)strmPartEnd.position + (Vector2)strmPart.right * 0.05f;
                        Vector2 complPathPoint3 = (Vector2)strmPartEnd.position - (Vector2)strmPart.right * 0.05f;
                        complPathPoint0 = (Vector2)strmPartInner.InverseTransformPoint(complPathPoint0);
                        complPathPoint1 = (Vector2)strmPartInner.InverseTransformPoint(complPathPoint1);
                        complPathPoint2 = (Vector2)strmPartInner.InverseTransformPoint(complPathPoint2);
                        complPathPoint3 = (Vector2)strmPartInner.InverseTransformPoint(complPathPoint3);
                        newStreamColl.SetPath(0, new Vector2[] { complPathPoint0, complPathPoint1, complPathPoint2, complPathPoint3 });

                        continueFromPrevBridge = false;
                    }
                }
            }
            // Each bridge is then moved onto its segment's centre line, tilted, and given pillars
            // depending on its angle.
            GameObject pillarsParent = new GameObject("Pillars");

            for(int i = 0; i < bridges.Count; i++)
            {
                Transform b   = bridges[i];
                Transform bp  = bridgePlaces[i];
                // Folds the z angle into 0 to 180 by whole half turns, so a bridge and its 180
                // degree twin take the same branch below; localEulerAngles reports z in 0 to 360,
                // so 270 becomes 90.
                while(b.localEulerAngles.z < 0f)
                {
                    b.localEulerAngles += Vector3.forward * 180f;
                }
                while(b.localEulerAngles.z > 180f)
                {
                    b.localEulerAngles -= Vector3.forward * 180f;
                }
                Vector3 angles    = b.localEulerAngles;
                Vector3 sAngles   = angles;
                bool placePillars = false;
                float upOffset    = 0f;
                float downOffset  = 0f;
                Vector2 upBeforeTilt = b.up;
                // Tilts the bridge 47.5 degrees about x, which turns its projected up direction,
                // then corrects z by the angle of that change, adding it above 90 degrees and
                // subtracting it otherwise.
                b.localEulerAngles = new Vector3(47.5f, 0f, angles.z);
                float relativeRot       = Vector2.Angle(upBeforeTilt, b.up);
                if(angles.z > 90f)
                {
                    b.localEulerAngles      = new Vector3(47.5f, 0f, b.localEulerAngles.z + relativeRot);
                }
                else
                {
                    b.localEulerAngles      = new Vector3(47.5f, 0f, b.localEulerAngles.z - relativeRot);
                }
                angles            = b.localEulerAngles;
                bool decrease     = false;
                // Pillar offsets along the bridge's up axis by tilted z angle: 25 to 45 gives 0.53
                // up and 0.18 down; 135 to 155 gives 0.1 and 0.49; above 45 and below 115 gives
                // 0.325 each with pillars shortened by 0.2; 115 to below 135 gives 0.18 and 0.42.
                // Outside these bands no pillars are placed.
                if(angles.z <= 45f && angles.z >= 25f)
                {
                    placePillars = true;
                    upOffset    = 0.53f;
                    downOffset  = 0.18f;
                }
                else if(angles.z >= 135f && angles.z <= 155f)
                {
                    placePillars = true;
                    upOffset    = 0.1f;
                    downOffset  = 0.49f;
                }
                else if(angles.z > 45f && angles.z < 135f)
                {
                    placePillars = true;
                    if(angles.z < 115f)
                    {
                        upOffset    = 0.325f;
                        downOffset  = 0.325f;
                        decrease = true;
                    }
                    else
                    {
                        upOffset    = 0.18f;
                        downOffset  = 0.42f;
                    }
                }
                // Moves the bridge to where its up line meets the segment's up line, each taken 5
                // units either side of its pivot, when LineIntersectionPoint reports that they
                // meet.
                Vector2 v = Vector2.zero;
                Vector2 aP = (Vector2)b.position;
                Vector2 aD = b.up * 5;
                Vector2 bP = bp.position;
                Vector2 bD = bp.up * 5;
                if(LineIntersectionPoint(aP + aD, aP - aD, bP + bD, bP - bD, out v))
                {
                    b.position = v;
                    // Uses the angle from before the tilt; bridges that were between 45 and 135
                    // degrees move a further 0.12 against the segment's up axis.
                    if(sAngles.z > 45f && sAngles.z < 135f)
                    {
                        b.position -= bp.up * 0.12f;
                    }
                }
                if(placePillars)
                {
                    GameObject pillarU = Instantiate(pillarPrefab, b.position + b.up.normalized * upOffset, Quaternion.identity);
                    GameObject pillarD = Instantiate(pillarPrefab, b.position - b.up.normalized * downOffset, Quaternion.identity);
                    pillarU.name = "Pillar";
                    pillarD.name = "Pillar";
                    if(decrease)
                    {
                        pillarU.transform.localScale -= Vector3.up * 0.2f;
                        pillarD.transform.localScale -= Vector3.up * 0.2f;
                    }
                    pillarU.transform.parent = pillarsParent.transform;
                    pillarD.transform.parent = pillarsParent.transform;
                }
            }

            // Reruns the area grouping after the stream colliders were rebuilt. A line between a
            // bridged pair that still hits a Stream collider means the rebuilt colliders block
            // that crossing, and the pass is regenerated.
            nr = 0;
            connectedCastles.Clear();
            for(int i = 0; i < castles.Count; i++)
            {
                connectedCastles.Add(new List<int>());
                for(int j = 0; j < castles.Count; j++)
                {
                    bool noObstacle = true;
                    if(i != j && !connectedCastles[nr].Contains(j))
                    {
                        Vector2 path     = castles[j].position - castles[i].position;
                        float dist       = path.magnitude;
                        RaycastHit2D[] hits = Physics2D.RaycastAll(castles[i].position, path.normalized, dist, 1 << LayerMask.NameToLayer("Obstacle"));
                        foreach(RaycastHit2D h in hits)
                        {
                            if(h.collider != null)
                            {
                                if(h.collider.name == "Stream" && curConnectedCastles.Find(q => (q[0] == i && q[1] == j) || (q[0] == j && q[1] == i)) != null)
                                {
                                    doRegenerate = true;
                                }
                                noObstacle = false;
                                break;
                            }
                        }
                        if(doRegenerate)
                        {
                            break;
                        }
                        if(noObstacle)
                        {
                            connectedCastles[nr].Add(j);    
                        }
                    }
                    else if(i == j)
                    {
                        connectedCastles[nr].Add(j);  
                    }
                }
                if(doRegenerate)
                {
                    break;
                }
                bool mergedIntoEarlier = false;
                for(int k = 0; k < connectedCastles[nr].Count; k++)
                {
                    for(int l = 0; l < connectedCastles.Count - 1; l++)
                    {
                        if(connectedCastles[l].Contains(connectedCastles[nr][k]))
                        {
                            foreach(int el in connectedCastles[nr])
                            {
                                if(!connectedCastles[l].Contains(el))
                                {
                                    connectedCastles[l].Add(el);
                                }
                            }
                            connectedCastles.RemoveAt(nr);
                            nr--;
                            mergedIntoEarlier = true;
                        }
                        if(mergedIntoEarlier)
                        {
                            break;
                        }
                    }
                    if(mergedIntoEarlier)
                    {
                        break;
                    }
                }
                nr++;
            }
            if(doRegenerate)
            {
                continue;
            }

            // Every area must be bridged to all other areas: its list needs at least as many
            // entries as there are other areas. Setting doRegenerate here does not stop the pass;
            // the objects built below are destroyed by Reset at the start of the next one.
            for(int i = 0; i < connectedAreas.Count; i++)
            {
                if(connectedAreas[i].Count < connectedAreas.Count - 1)
                {
                    if(debugMode)
                    {
                        Debug.Log("Area " + i + " is not connected to all the other " + (connectedAreas.Count - 1) + " areas");
                        Debug.Log("Must regenerate the whole level.");
                    }
                    doRegenerate = true;
                    break;
                }
            }

            // spawn AIs
            bool enoughAIoptions    = (freeSites.Count >= (numOfAIs + 1) * 2);
            // enoughAIoptions, computed just before, holds when the free sites could give every
            // faction two castles, for example at least 6 with 2 AIs. gmCastleAlreadyGen records
            // whether any AI received a second castle.
            bool gmCastleAlreadyGen = false;
            // Runs numOfAIs + 1 times: each AI takes one random free site and the last iteration
            // gives one to the player. Each draw removes the site, so no two factions share a
            // castle; the counts from GenerateRandomLevel keep numOfAIs + 1 within the free sites.
            for (int i = 0; i <= numOfAIs; i++)
            {
                int aiInitialCastle = freeSites[Random.Range(0, freeSites.Count)];
                freeSites.Remove(aiInitialCastle);
                bool gmPatchCastle     = false;
                int aiPatchCastle      = 0;
                // A second castle goes to an AI with 5% chance when enoughAIoptions holds, and to
                // the player with 5% chance only if some AI already received one.
                if((i < numOfAIs && enoughAIoptions && Random.value < 0.05f) || (i == numOfAIs && gmCastleAlreadyGen && Random.value < 0.05f))
                {
                    gmPatchCastle = true;
                    aiPatchCastle = freeSites[Random.Range(0, freeSites.Count)];
                    freeSites.Remove(aiPatchCastle);
                }
                if(i < numOfAIs) // spawn AI
                {
                    // AIs take consecutive Factions values starting at 2; the player's castle gets
                    // Factions.Green.
                    Factions faction = (Factions)(i + 2);
                    GameObject aiInstance                = Instantiate(aiPrefab);
                    aiInstance.GetComponent<AI>().faction = faction;
                    aiInstance.name = "AI";
                    castles[aiInitialCastle].Find("castle").GetComponent<Castle>().faction = faction;
                    if(gmPatchCastle)
                    {
                        castles[aiPatchCastle].Find("castle").GetComponent<Castle>().faction = faction;
                        gmCastleAlreadyGen = true;
                    }
                }
                else if(i == numOfAIs) // spawn player
                {
                    castles[aiInitialCastle].Find("castle").GetComponent<Castle>().faction = Factions.Green;
                    if(gmPatchCastle)
                    {
                        castles[aiPatchCastle].Find("castle").GetComponent<Castle>().faction = Factions.Green;
                    }
                }
            }

            // spawn castles with castletype
            for(int i = 0; i < freeSites.Count; i++)
            {
                // Each site not handed to a faction gets an upgraded start type with 10% chance,
                // split 50/20/15/10/5 over Medium, Large, LargeMake, MediumFortLargeMake and
                // LargeFortLargeMake, so overall Medium is 5% and LargeFortLargeMake 0.5%. Gold
                // mines are among these sites too.
                Castle castle = castles[freeSites[i]].Find("castle").GetComponent<Castle>();
                if(Random.value < 0.1f)
                {
                    float val = Random.value;
                    if(val < 0.5f)
                    {
                        castle.startCastleType = (int)CastleTypes.Medium;
                    }
                    else if(val < 0.7f)
                    {
                        castle.startCastleType = (int)CastleTypes.Large;
                    }
                    else if(val < 0.85f)
                    {
                        castle.startCastleType = (int)CastleTypes.LargeMake;
                    }
                    else if(val < 0.95f)
                    {
                        castle.startCastleType = (int)CastleTypes.MediumFortLargeMake;
                    }
                    else
                    {
                        castle.startCastleType = (int)CastleTypes.LargeFortLargeMake;
                    }
                }
                // Three independent 5% rolls give 0 to 3 starting archers; all three succeed with
                // chance 0.000125.
                castle.startArcherCnt = 0;
                for(int j = 0; j < 3; j++)
                {
                    if(Random.value < 0.05f)
                    {
                        castle.startArcherCnt++;
                    }
                }
            }
            
            
            
            // Created last in the pass, after all sites and factions are set.
            GameMaster gameMaster = Instantiate(gameMasterPrefab).GetComponent<GameMaster>();
            gameMaster.name       = "GameMaster";
            gameMaster.scaleType  = scaleType;


            if(debugMode)
            {
                Debug.Log("PostSetup " + (Time.realtimeSinceStartup - tempTime));
            }
            
            // Only a pass that cleared every check ends the loop.
            if(!doRegenerate)
            {
                break;
            }
        }
      
        if(debugMode)
        {
            Debug.Log("Level generation finished in " + (Time.realtimeSinceStartup - timeStart) + " seconds.");
            Debug.Log("Level had to be regenerated " + regenCounter + " times.");
        }
      
        // The generator removes its own object once the level stands, so it neither stays in the
        // scene nor generates again.
        DestroyImmediate(gameObject);
    }
    
    /// <summary>
    /// Destroys the BoxCollider2D on tr at once, so raycasts later in the same frame no longer see
    /// it, and returns whether there was one.
    /// </summary>
    private bool RemoveBoxCollider(Transform tr)
    {
        if(tr.GetComponent<BoxCollider2D>() != null)
        {
            DestroyImmediate(tr.GetComponent<BoxCollider2D>());
            return true;
        }
        return false;
    }
    
    /// <summary>
    /// Builds a triangle for the water between two bridges when the R edge of lowerBridge (TopR to
    /// BottomR) and the L edge of upperBridge (TopL to BottomL), as lines, meet according to
    /// LineIntersectionPoint. The triangle is the meeting point plus one point on each edge, 0.2875
    /// (collSizeX / 4) from the edge midpoint along that bridge's up axis; the sign depends on
    /// whether the top or the bottom corners of the two edges lie closer together. Points are
    /// returned in collTr's local space. On false, collPath is a one-element array the shown caller
    /// does not use.
    /// </summary>
    private bool TwoBridgesIntersection(Transform lowerBridge, Transform upperBridge, float multiplier, Transform collTr, out Vector2[] collPath)
    {
        Vector2 lowerTopRight = (Vector2)lowerBridge.Find("TopR").position;
        Vector2 lowerBottomRight = (Vector2)lowerBridge.Find("BottomR").position;
        Vector2 upperTopLeft = (Vector2)upperBridge.Find("TopL").position;
        Vector2 upperBottomLeft = (Vector2)upperBridge.Find("BottomL").position;

        Vector2 intersectPoint = Vector2.zero;
        Vector2 complPathPoint1 = Vector2.zero;
        Vector2 complPathPoint2 = Vector2.zero;

        if (LineIntersectionPoint(upperTopLeft, upperBottomLeft, lowerTopRight, lowerBottomRight, out intersectPoint))
        {

            if (Vector2.Distance(upperTopLeft, lowerTopRight) < Vector2.Distance(upperBottomLeft, lowerBottomRight))
            {
                complPathPoint1 = lowerTopRight + (lowerBottomRight - lowerTopRight) * 0.5f - (Vector2)lowerBridge.up * (collSizeX * 0.25f);
                complPathPoint2 = upperTopLeft + (upperBottomLeft - upperTopLeft) * 0.5f - (Vector2)upperBridge.up * (collSizeX * 0.25f);
            }
            else
            {
                complPathPoint1 = lowerTopRight + (lowerBottomRight - lowerTopRight) * 0.5f + (Vector2)lowerBridge.up * (collSizeX * 0.25f);
                complPathPoint2 = upperTopLeft + (upperBottomLeft - upperTopLeft) * 0.5f + (Vector2)upperBridge.up * (collSizeX * 0.25f);
            }
            intersectPoint = (Vector2)collTr.InverseTransformPoint(intersectPoint);
            complPathPoint1 = (Vector2)collTr.InverseTransformPoint(complPathPoint1);
            complPathPoint2 = (Vector2)collTr.InverseTransformPoint(complPathPoint2);
            collPath = new Vector2[] { intersectPoint, complPathPoint1, complPathPoint2 };
            
            return true;
        }
        collPath = new Vector2[1];
        return false;
    }
}

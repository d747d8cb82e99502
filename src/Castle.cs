using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Advertisements;


public class Castle : MonoBehaviour {

	public int archerDamage;                                          // Damage inflicted by the archers in this castle
	public float archerRange;                                         // Detection range for this castle's archers
	public float archerFireRate;                                      // Fire rate of its archers
	public int knightDamage;                                          // Damage inflicted by the knights in this castle
	public int maxKnightCount;                                        // Maximum capacity of knights
	public int knightMaxHealth;                                       // Maximum health of knights
	public int knightCount = 0;                                       // Number of knights
	public Factions faction;                    													// Castle's faction: neutral as default
	public List<Archer> archers = new List<Archer>();                 // List of archers the castle has
	public float collRadius = 0f;														          // Radius of its collider
	public List<OtherCastle> otherCastles = new List<OtherCastle>();  // List of opponent or neutral castles around the castle
	public List<KnightStream> incomingStreams = new List<KnightStream>(); // List of knight streams coming to the castle
	public List<KnightStream> knightStreams = new List<KnightStream>();	// List of knight streams going from the castle
	/// <summary>
	/// Indexed by (int)Factions; each faction value needs a colour at the same position.
	/// </summary>
	public Color[] facColors = 																	// Array consisting of the castle colors for each faction
		{new Color(0.463f, 0.463f, 0.463f) , 
			new Color(0.169f, 0.71f, 0f),
			new Color(0.749f, 0, 0),
			new Color(0.2f, 0.431f, 0.592f),
			new Color(0.592f, 0.231f, 0.631f),
			new Color(0.925f, 0.941f, 0)
		};
	public List<Castle> targetCastles = new List<Castle>();								// List of castles that are targeted by a knight stream from the castle
	public bool isUnderAttack;                                        // Is the castle under attack?
	public bool attackerReachedUs;
	public bool isAttacking;                                          // Is the castle attacking?
	public bool isSupporting;                                         // Is there a support stream coming from the castle?
	public int[] upgsPurchased = new int[(int)UpgTypes.Count];                          // Array holding the number of purchases for all 7 types of upgrades
	public GameObject castleCaptureSound;                             // Sound played when a castle changes faction
	public GameObject archerPrefab;                                   // Prefab for the archers
	public Transform[] archerSpawnpoints;           									// Spawn transforms for the green faction's 4 archers
	public GameObject[] castleTypes;															// Different sprites used for the castle based on its type
	public GameObject[] flags;																		// Different flags used for each castle type
	private GameObject					flag;
	private float 							minSpawnRate = 0.5f;																					// Starting spawn rate of the a castle (1/min)
	private float 							rateMultiplier = 0.025f;																			// Amount to multiply the spawn rate when the knight count increases (to make it faster)
	private float 							spawnRate = 1f;																								// Actual spawn rate of the castle
	public  int 								upgCnt = 0;                                 									// Number of upgrades purchased for the castle
	private float 							origKnightSpeed;                               								// Base speed of the knights
	private float 							knightSpeed = 1f;                            								  // Actual speed of the knights
	private float 							cuttedStreamSpeed = 2f;																				// Speed of the cutted streams
	private float 							timer;																												// Timer used for spawning
	private List<KnightStream> 	startHalfKnights = new List<KnightStream>();                  // List of cutted half streams starting from the castle
	private List<KnightStream> 	endHalfKnights = new List<KnightStream>();                    // List of cutted half streams ending up at the castle
	private DisplayNumber				displayNumber;																								// Reference for the knight count display
	private int									currStreamIndex;																							// Index variable used for sending knights in order if multiple streams have finished their journey
	private List<int>						targetReachedIds = new List<int>();																		// List of knight stream indexes for the streams that have finished their journey already
	private bool								timeToSendKnight = false;																			// Is it time to send a knight from a stream finished its journey?
	private bool								spawnInBase = false;																					// Trigger for whether a knight should be spawned in castle or in its finished stream
	private bool								notFirstFacChange = false;																		// For deciding whether when faction is changed it should play a sound (shouldn't for the first selection)
	private float 							origArcherRange;																							// Original archer range to compare to its latest version to modify flag and upgrade menu accordingly
	private float							origTriggerRadius;																						// Original trigger radius (only used to give an artificial platform look at the beginning of the game)
	private float 							arrowHitRadius = 0.45f;																				// Max distance between the knight and the arrow's hit point where the arrow would count the hit
	private GameObject 					poolersObj;																										// Holds every pooler
	private ObjectPooler 				archerPooler;																									// Pooler for the archer instantiation
	private ObjectPooler 				knightPooler; 																								// Pooler for the knight instantiation
	private ObjectPooler 				arrowPooler;																									// Pooler for the arrow instantiation
	private float 							origCircleScale;																							// Original size of the range circle
	public	GameObject 					rangeCircle;																									// Range circle used to show the player the archer range when the upgrade menu is opened
	public	GameObject 					nextRangeCircle;																							// Range circle used to show the player how the new range will look like
	public  List<GameObject> 		upgIcons = new List<GameObject>();                    // List of Upgrade icons
	private int 								healthLeft;                                   						// Number used when a knight stream finished its journey to discount the health taken from it
	private bool								upgradesOpen = false;																					// To handle whether the upgrades are being on on this castle
	public GameObject[] 				insignias;                                        						// Different insignias for types of upgrades
	private float 							archerNormalScale = 0.75f;																		// Original size of the archers
	private int 								archerToUpdate = 0;																						// Holds which archer in the list should be updated for shooting next
	private Transform 					myTransform;                                  									// Reference for the castle's transform to access it with ease
	private SortingOrderHandler sortOrderHandler;                                 								// Reference for the handler to set up the sorting orders of the sprite renderers inside the castle
	public GameObject 					attackSounds;																										// Sounds to be played when the castles start attacking
	public GameObject 					chargeSounds;																										// Sounds to be played when the castles charge other attackers
	public int 									mineGenRate = 1;																									// Gold generation rate for gold mines
	private	int 								mineMaxKnightCount = 500;																					// Max knight count for gold mines
	public int 									startArcherCnt;																										// Number of archers the castle starts with in the first level for gold mines
	public int 									startCastleType;																									// Castle type to start the game with if one of the level presets is selected
	public int 									castleTypeIndex = 0;                                  						// Current castle type's index in the related arrays
	public bool									isGoldMine;                                   										// Holds whether this castle is a gold mine or not
	private float               mineTimer = 0f;                                   								// Timer used for spawning gold coins for gold mines
	private ObjectPooler				goldPooler;																												// Pooler for the gold coin instantiation

	void Start () {
		archerDamage = 1;																																		// Starting stats of the castle
		archerRange = 1.4f;
		archerFireRate = 1f;
		knightDamage = 1;
		maxKnightCount = 50;
		knightMaxHealth = 2;
		myTransform = transform;
		sortOrderHandler = myTransform.GetComponent<SortingOrderHandler> ();
		origKnightSpeed = knightSpeed;																											// Knight speed at the beginning of the game
		rangeCircle.transform.localScale *= archerRange;																		// To be able to change the archer range later
		origCircleScale = rangeCircle.transform.localScale.x;								 												// Original range of the castles
		origArcherRange = archerRange;																											// The archer range at the beginning
		poolersObj = GameObject.Find ("GameMaster/Poolers");																// Poolers
		arrowPooler = poolersObj.transform.Find ("ArrowPooler").GetComponent<ObjectPooler> ();
		goldPooler = poolersObj.transform.Find ("GoldPooler").GetComponent<ObjectPooler> ();
		knightPooler = poolersObj.transform.Find ("KnightPooler").GetComponent<ObjectPooler> ();
		cuttedStreamSpeed *= knightSpeed;                                   										// Speed of a cutted stream which is cut on the starting castle, so that it reaches the target castle with one knight
		displayNumber = myTransform.parent.Find ("KnightCount").GetComponent<DisplayNumber> ();	// Display that shows knight count on top of the castle
		ChangeFaction (faction);																														// Setup faction and sprites based on that
		collRadius = GetComponent<CircleCollider2D> ().radius * myTransform.localScale.x * Settings.scaleFactor;	// Set the radius variable for visible distance calculations
		healthLeft = knightMaxHealth;																												// The amount health left in a knight
		ScaleCastle ();																																			// Scale the castle so that it will fit the map
		if (isGoldMine) {																																		// Define knight count as 500 for gold mines and archer pooler if it's not
			maxKnightCount = mineMaxKnightCount;
		} else {
			// Non-mine castles use mineGenRate 5. Mines keep the inspector value and their larger
			// knight cap.
			mineGenRate = 5;
			archerPooler = poolersObj.transform.Find ("ArcherPooler").GetComponent<ObjectPooler> ();
		}
		foreach (var castleType in castleTypes) {																						// Deactivate all castle sprites for future selection
			if (castleType.activeSelf) {
				castleType.SetActive (false);
			}
		}
		StartCoroutine(SetupStartUpgrades());																								// Gradually apply upgrades based on the level selected (LevelStart scene)
		for (int i = 0; i < (int)UpgTypes.Count; i++) {																												// Setup upgrade insignias
			SetupUpgradeInsignia ((UpgTypes)i);
		}
	}

	IEnumerator SetupStartUpgrades() {
		// Deferred by one frame so that the initial ChangeFaction and pooler lookups finish first.
		yield return null;																																	// No instant changes for events
		// Preset castle types add cumulative capacity. For example, Large gives 50 + 25 + 25 =
		// 100, and every tier up to LargeFortLargeMake adds up to 300.
		if(startCastleType != (int)CastleTypes.Small && startCastleType != (int)CastleTypes.Gold) {
			if (startCastleType >= (int)CastleTypes.Medium) {
				maxKnightCount += 25;
			}
			if (startCastleType >= (int)CastleTypes.Large) {
				maxKnightCount += 25;
			}
			if (startCastleType >= (int)CastleTypes.LargeMake) {
				maxKnightCount += 50;
			}
			if (startCastleType >= (int)CastleTypes.MediumFortLargeMake) {
				maxKnightCount += 50;
			}
			if (startCastleType == (int)CastleTypes.LargeFortLargeMake) {
				maxKnightCount += 100;
			}
			// Preset castles start full, with one knight-count upgrade recorded per type step.
			knightCount = maxKnightCount;
			upgsPurchased [(int)UpgTypes.KnightCnt] = startCastleType;
			upgCnt = startCastleType;
			SetupUpgradeInsignia (UpgTypes.KnightCnt);
			if (castleTypeIndex == 0) {																														// Filling the empty space on top of the Small Castle sprite with the Archer Sprites (due to the unique sprite shape)
				foreach (var item in archers) {
					item.transform.position += new Vector3 (0, 0.175f, 0);
				}
			}
			castleTypeIndex = startCastleType;
		}
			castleTypes[castleTypeIndex].SetActive (true);																			// Enable the castle sprite it should start from
		sortOrderHandler.SetupSortingOrder (GetComponentsInChildren<SpriteRenderer> (true));	// Order its sprites
		ChangeFlagType ();																																	// Set up the flag sprite
		for (int i = 0; i < startArcherCnt; i++) {                                              // Add archers if it's supposed to start with any
			AddArcher ();
		}
	}

	void ScaleCastle() {
		displayNumber.numberScale = Settings.scaleFactor;
		transform.localScale *= Settings.scaleFactor;
	}

	public int GetKnightMaxHealth() {
		return knightMaxHealth;
	}

	void ChangeFaction(Factions fac) {
		// Outgoing streams are recalled before the faction changes, so returning knights still
		// count for the old owner's garrison.
		GetKnightsFromStreams ();																																// If a knight is arrived, get him back
		if (notFirstFacChange && Settings.soundOn) {																						// Applying faction change sound
			Instantiate (castleCaptureSound, Vector3.zero, Quaternion.identity);
		}
		if (upgradesOpen) {																																			// Opponents' and neutral castles might change faction while upgrade menu is open														
			GameMaster.instance.upgrades.HideUpgrades (); 																						// So hide the upgrades
		}
		// GameMaster is given the new faction while this.faction still holds the old one, so it
		// can move the castle between its lists.
		GameMaster.instance.CastleFactionChanged (this, fac);																		// Update the castles list in the GameMaster, which holds the castles for each faction
		faction = fac;
		// Stored indexes refer to knightStreams, which is cleared next, so they would point at
		// nothing.
		targetReachedIds.Clear ();																															// Clear the list of streams that have reached their targets - if no stream is left (so all knights left the castle when they reached), the castle becomes neutral
		knightStreams.Clear();																																	// Clear the knight streams
		CheckState ();																																					// Check whether castle is under/doing attack or supporting
		// Castles sending streams here re-evaluate attack and support, because hostility depends
		// on this castle's faction.
		for (int i = 0; i < incomingStreams.Count; i++) {																				// For each incoming stream update their attack and support status
			incomingStreams [i].castle.CheckState ();
		}
		if (!isGoldMine) {
			UpdateArcherColors ();																																	// Change castle and arrow colors
		}
		// On the first call the flag is not yet set up here; SetupStartUpgrades creates it a frame
		// later.
		if (notFirstFacChange) {																																// The flag didn't change for the first selection, so don't do it again here
			ChangeFlagType ();
		} 
		notFirstFacChange = true;
	}

	//Check the status of the castle (to use for sprite selection mostly)
	void CheckState () {
		attackerReachedUs = false;
		KnightStream enemyStream = incomingStreams.Find (x => x.castle.faction != faction);							// Find an hostile knight stream
		if (enemyStream != null) {
			isUnderAttack = true;																																	// Under attack
			if (enemyStream.targetReached) {																											// Attackers reached to this castle
				attackerReachedUs = true;
			}
		} else {
			isUnderAttack = false;
		}
		// Find returns a Unity Object, so the if uses Unity's implicit null-to-bool check.
		if (knightStreams.Find (x => x.target.GetComponent<Castle>().faction != faction)) {			// Find an hostile target
			isAttacking = true;
		} else {
			isAttacking = false;
		}
		if (knightStreams.Find (x => x.target.GetComponent<Castle>().faction == faction)) {			// Find a friendly target
			isSupporting = true;
		} else {
			isSupporting = false;
		}
	}
		
		
	void SetupUpgradeInsignia(UpgTypes upgType) {                   									// Setting up upgrade icons
		int upgTypeInt = (int)upgType;
		if (upgsPurchased [upgTypeInt] == 0) {                       										// Don't create it if nothing's purchased with that upgrade type
			return;
		}
		foreach (Transform child in upgIcons[upgTypeInt].transform)                 		// Clear the old insignia
		{
			Destroy (child.gameObject);
		}
		upgIcons [upgTypeInt].SetActive (true);                                     		// Turn it on
		// Insignia n - 1 is shown for n purchases; purchase counts above insignias.Length are not
		// handled.
		GameObject insignia = Instantiate (insignias [upgsPurchased[upgTypeInt] - 1], upgIcons [upgTypeInt].transform.position, Quaternion.identity);							// (upgradesDone - 1) because for upgrade cnt of 1, we need the insignia in 0 index
		insignia.transform.parent = upgIcons [upgTypeInt].transform;										// Assign its parent to the icon
		insignia.transform.localScale = Vector3.one;
		// Insignias to the left are turned 180 degrees on Y so they face away from the castle.
		if (insignia.transform.position.x < myTransform.position.x) {									// Mirror the insignia if it's placed to left of the castle
			insignia.transform.eulerAngles += Vector3.up * 180;
		} else if (insignia.transform.position.x == myTransform.position.x) {					// Move the insignia a bit to top if it's on the middle line of the castle (directly above it)
			insignia.transform.localPosition += Vector3.up * 0.25f;						
			foreach (Transform child in insignia.transform) {														// Also every children of that was moved to the left, so move it to the right to remedy that
				child.localPosition -= Vector3.right * child.localPosition.x;				
			}
		}
	}

	public void GetKnightsFromStreams() {																					// Cut every outgoing stream at its start to bring the knights back
		while (knightStreams.Count > 0) {
			CutKnightStreamFromIndex (knightStreams [0].gameObject, 0);
		}
	}

	public void CreateKnightStream(GameObject target) {																// Start a new stream of knights towards the target castle
		// At most one outgoing stream per target; a second request is ignored.
		foreach (KnightStream existingStream in knightStreams) {													// Only one stream per target
			if (existingStream.target == target) {
				return;
			}
		}
		GameObject streamObject = new GameObject ("KnightStream");
		if (faction == Factions.Green && Settings.talkOn) {
			attackSounds.SetActive (true);
		}
		KnightStream knightStream = streamObject.AddComponent<KnightStream> ();
		knightStream.faction = faction;
		knightStream.castle = this;
		knightStream.target = target;
		BoxCollider2D streamCollider = streamObject.AddComponent<BoxCollider2D> ();
		streamCollider.size = new Vector2 (0.25f, 0.5f) * Settings.scaleFactor;
		streamObject.transform.position = myTransform.position;
		Vector2 streamDir = ((Vector2)target.transform.position - (Vector2)transform.position).normalized;
		float angle = Vector2.Angle (Vector2.up, streamDir);
		if (streamDir.x < 0) {																									// Streams going to the left get mirrored knights
			angle = -angle;
			knightStream.direction = Directions.Left;
		}
		streamObject.transform.eulerAngles = new Vector3 (0, 0, -angle);
		knightStream.mode = KnightStreamModes.Forward;
		knightStream.targetRadius = target.GetComponent<CircleCollider2D> ().radius * target.transform.localScale.x;
		streamObject.tag = "Stream";
		knightStream.targetReached = false;
		knightStream.targetPos = (Vector2)knightStream.transform.position + streamDir * (Settings.knightLength * Settings.scaleFactor);
		Castle targetCastle = target.GetComponent<Castle> ();
		targetCastles.Add (targetCastle);
		knightStream.targetCastle = targetCastle;
		// An opposite stream already on the same road determines whether the new stream
		// reinforces, recalls, or fights.
		KnightStream opposingStream = incomingStreams.Find (x => x.castle == targetCastle);			// A stream coming from the target on the same path
		if (opposingStream != null) {
			if (opposingStream.knights.Count > 0 && opposingStream.knights [0].health > 0) {
				opposingStream.knights [0].anim.SetBool ("Attack", false);
			}
			// Two friendly streams on one road are not allowed; the incoming one is cut back to
			// its origin at index 0.
			if (opposingStream.faction == faction) {															// Friendly streams don't meet, so the other one is called back
				opposingStream.castle.CutKnightStreamFromIndex (opposingStream.gameObject, 0);
			} else {																														// Hostile streams meet in the middle of their path
				knightStream.enemyStream = opposingStream;
				opposingStream.enemyStream = knightStream;
				opposingStream.startPos = opposingStream.transform.position;
				// The battle point is halfway between the two castles along the new stream's
				// heading.
				knightStream.halfwayPos = myTransform.position + knightStream.transform.up.normalized * (Vector2.Distance (myTransform.position, opposingStream.castle.transform.position) / 2f);
				opposingStream.halfwayPos = knightStream.halfwayPos;
				// An enemy already at, or within 1.5 knight lengths of, this castle is pushed back
				// rather than met halfway.
				if (opposingStream.targetReached || Vector2.Distance (opposingStream.transform.position, myTransform.position) < Settings.knightLength * Settings.scaleFactor * 1.5f) {
					// The enemy is already at the castle, so push it back
					opposingStream.mode = KnightStreamModes.Backward;
					opposingStream.pushStream = true;
					knightStream.pushStream = true;
					// With push, the new stream advances only half a knight length, and the
					// opposing stream is placed one knight length ahead of it.
					knightStream.targetPos = (Vector2)myTransform.position + streamDir * (Settings.knightLength * Settings.scaleFactor * 0.5f);
				} else {
					knightStream.targetPos = myTransform.position + knightStream.transform.up.normalized * (Vector2.Distance (knightStream.transform.position, opposingStream.transform.position) / 2f
											 - Settings.knightLength * Settings.scaleFactor / 2f);
				}
				opposingStream.targetPos = knightStream.targetPos + streamDir * (Settings.knightLength * Settings.scaleFactor);
				// The opponent stops counting as arrived, so its castle must drop the stored index
				// before targetReached is reset.
				targetCastle.targetReachedIds.Remove (targetCastle.knightStreams.IndexOf (opposingStream));
				opposingStream.targetReached = false;
				opposingStream.lerpStartTime = Time.time;
				opposingStream.lerpDist = 0;
				// A dead front knight on the opponent would block contact, so the opponent is
				// re-aimed first.
				if (opposingStream.knights.Count > 0 && opposingStream.knights [0].health <= 0) {
					opposingStream.castle.FirstKnightKilledActions (opposingStream);
				}
			}
		}
		knightStream.startPos = knightStream.transform.position;
		targetCastle.incomingStreams.Add (knightStream);
		knightStream.lerpStartTime = Time.time;
		knightStream.lerpDist = 0;
		knightStreams.Add (knightStream);
		targetCastle.CheckState ();
		CheckState ();
	}

	public void CutKnightStreamFromPoint(GameObject stream, Vector2 cutPoint) {							// Cut the stream at the knight closest to the given point
		KnightStream knightStream = stream.GetComponent<KnightStream> ();
		if (knightStream.knights.Count > 0) {
			List<Knight> knights = knightStream.knights;
			// Starting index is the cut distance divided by the knight spacing. With knightLength
			// 0.5, scale 1 and a cut point 1.6 away from the front knight, the index is round(3.2)
			// = 3, clamped to the knight range.
			int index = Mathf.Clamp (Mathf.RoundToInt (Vector2.Distance (cutPoint, knights [0].transform.position) / (Settings.knightLength * Settings.scaleFactor)), 0, knights.Count - 1);
			float closestDist = Vector2.Distance (cutPoint, knights [index].transform.position);
			bool lowStreamIndexUp = true;
			bool highStreamIndexUp = true;
			int cutIndex = index;
			int offset = 1;
			// Search both ways from the estimated index while the knights get closer to the point
			while (lowStreamIndexUp || highStreamIndexUp) {
				if (lowStreamIndexUp && index - offset >= 0) {
					float lowerDist = Vector2.Distance (cutPoint, knights [index - offset].transform.position);
					if (lowerDist < closestDist) {
						closestDist = lowerDist;
						cutIndex = index - offset;
					} else {
						lowStreamIndexUp = false;
					}
				} else {
					lowStreamIndexUp = false;
				}
				if (highStreamIndexUp && index + offset < knights.Count) {
					float upperDist = Vector2.Distance (cutPoint, knights [index + offset].transform.position);
					if (upperDist < closestDist) {
						closestDist = upperDist;
						cutIndex = index + offset;
					} else {
						highStreamIndexUp = false;
					}
				} else {
					highStreamIndexUp = false;
				}
				offset++;
			}
			if (faction == Factions.Green && Settings.talkOn) {
				chargeSounds.SetActive (true);
			}
			CutKnightStreamFromIndex (stream, cutIndex);
		}
	}

	public void CutKnightStreamFromKnight(GameObject stream, Knight knight) {								// Cut the stream at the given knight
		List<Knight> knights = stream.GetComponent<KnightStream> ().knights;
		int cutIndex = knights.FindIndex (x => x == knight);
		CutKnightStreamFromIndex (stream, cutIndex);
	}

	public void CutKnightStreamFromIndex(GameObject stream, int cutIndex) {									// Split the stream: knights from the index on go back to the castle, the rest go on to the target
		// A stream that is already cut cannot be cut again. Null streams are ignored too.
		if (stream != null && stream.GetComponent<KnightStream> ().mode != KnightStreamModes.Cutted) {
			// The collider is removed first, so the cut stream can no longer be clicked or hit by
			// stream queries.
			Destroy (stream.GetComponent<Collider2D> ());
			KnightStream knightStream = stream.GetComponent<KnightStream> ();
			Castle targetCastle = knightStream.targetCastle;
			// A freed enemy stream is redirected straight at this castle in Forward mode.
			if (knightStream.enemyStream != null) {																// Let the enemy stream go on towards this castle
				if (knightStream.enemyStream.knights.Count > 0) {
					knightStream.enemyStream.knights [0].anim.SetBool ("Attack", false);
				}
				knightStream.enemyStream.startPos = knightStream.enemyStream.transform.position;
				knightStream.enemyStream.targetPos = myTransform.position;
				knightStream.enemyStream.mode = KnightStreamModes.Forward;
				knightStream.enemyStream.lerpDist = 0;
				knightStream.enemyStream.lerpStartTime = Time.time;
			}
			if (knightStream.knights.Count > 0) {
				knightStream.knights [0].anim.SetBool ("Attack", false);
			}
			// Unregistering happens before the mode changes. RemoveKnightStream reads
			// targetReached to fix the stored indexes.
			RemoveKnightStream (knightStream);
			knightStream.enemyStream = null;
			knightStream.mode = KnightStreamModes.Cutted;
			// Only an index past Count is clamped here; an index equal to Count skips the
			// returning half altogether.
			if (cutIndex > knightStream.knights.Count) {
				cutIndex = knightStream.knights.Count - 1;
			} else if (cutIndex < 0) {
				cutIndex = 0;
			}
			int i = 0;
			if (cutIndex < knightStream.knights.Count) {
				GameObject startHalfObject = new GameObject ("KnightStreamStart");					// New half stream going back to the castle
				KnightStream startHalf = startHalfObject.AddComponent<KnightStream> ();
				startHalf.direction = knightStream.direction == Directions.Right ? Directions.Left : Directions.Right;
				startHalfObject.transform.rotation = stream.transform.rotation;
				startHalfObject.transform.position = knightStream.transform.position;
				while (i < knightStream.knights.Count) {
					Knight knight = knightStream.knights [i];
					Transform knightTransform = knight.transform;
					// Knights at or behind the cut index split off; the ones ahead of it keep
					// going to the target.
					if (cutIndex < i + 1) {
						// A knight no farther along than the castle itself has not left yet, so it
						// just disappears without being added back to the garrison.
						if (Vector2.Distance (knightStream.target.transform.position, knightStream.castle.transform.position) <= 
							Vector2.Distance (knightStream.target.transform.position, knightTransform.position)) {
							// Knights that haven't left the castle yet are taken off
							if (knight.health > 0) {
								knightTransform.parent = null;
								knightTransform.gameObject.SetActive (false);
							}
							knight.active = false;
						} else {																										// Others turn around and join the returning half
							if (knight.health > 0) {
								knightTransform.parent = startHalfObject.transform;
								if (startHalf.direction == Directions.Left) {
									knightTransform.eulerAngles = new Vector3 (0, 180, 0);
								} else {
									knightTransform.eulerAngles = Vector3.zero;
								}
							}
							startHalf.AddKnight (knight);
						}
						// The removal shifts later knights down. Stepping i back keeps the next
						// knight from being skipped, except at i 0, where the list simply shrinks.
						knightStream.knights.Remove (knight);
						if (i > 0) {
							i--;
						}
					} else {
						i++;
					}
				}
				if (startHalf.knights.Count > 0) {
					startHalf.castle = this;
					startHalf.faction = knightStream.faction;
					startHalf.lerpDist = 0;
					startHalf.lerpStartTime = Time.time;
					startHalf.startPos = startHalfObject.transform.position;
					// The returning half aims for a point behind its position, as far back as its
					// last knight is from the castle.
					startHalf.targetPos = startHalfObject.transform.position - startHalfObject.transform.up.normalized * 
										  Vector3.Distance (startHalf.knights [startHalf.knights.Count - 1].transform.position, myTransform.position);
					startHalfKnights.Add (startHalf);
				} else {
					Destroy (startHalfObject);
				}
			} else {
				// With no returning half, a non-empty child count means knights remain that should
				// continue forward.
				i = stream.transform.childCount;
			}
			// i greater than 0 means knights ahead of the cut remain, and they continue as a cut
			// end half.
			if (i > 0) {																														// The remaining knights go on to the target
				knightStream.startPos = knightStream.transform.position;
				knightStream.targetPos = knightStream.transform.position + knightStream.transform.up.normalized * Vector3.Distance (knightStream.transform.position, knightStream.target.transform.position);
				knightStream.lerpDist = 0;
				knightStream.lerpStartTime = Time.time;
				endHalfKnights.Add (knightStream);
			} else {
				Destroy (stream);
			}
			targetCastle.CheckState ();
			CheckState ();
		}
	}

	void Update () {
		if (!Settings.gamePaused) {
			//Control knight spawning and spawn rate
			if (knightCount < maxKnightCount || knightStreams.Count > 0) {
				timer += Time.deltaTime;
				spawnRate = 1f / (minSpawnRate + knightCount * rateMultiplier);					// Spawn rate is dependDant on the knight count (more knights -> quicker spawn)
				if (attackerReachedUs) {																									// Double the spawn rate if attackers have reached the castle
					// Doubling the period halves the spawn speed while an attacker stands at the
					// gate, so a besieged castle refills slower.
					spawnRate *= 2f;
				}
				if (timer >= spawnRate) {
					if ( !isGoldMine) {																											// Don't increase the known knight count for gold mines, cause it's always at max
						knightCount++;
					}
					timer = 0;
					if (spawnInBase) {																											// See whether a knight is supposed to be spawned in castle or moved to end of the next stream
						spawnInBase = false;
					} else {
						timeToSendKnight = true;
					}
				}
			}
			// Speed scales linearly with the garrison: 50 knights move at half of origKnightSpeed
			// per second, and 0 knights stop forward streams.
			knightSpeed = (origKnightSpeed * knightCount) / 100f;											// Speed is increased by number of knights

			// Below 5 knights, a besieged castle pulls all its streams home. Gold mines keep
			// theirs.
			if (knightCount < 5 && isUnderAttack && !isGoldMine) {										// Cut streams when the castle has less than 5 knights and is under attack (not for gold mines)
				GetKnightsFromStreams ();
			}

			UpdateKnightStreams (); 																									// Update friendly knight streams
			UpdateCuttedKnightStreams (); 																						// Move cutted half streams

			if (!isGoldMine) {
				// Gold mines don't work through knights, so give gold to each castle except gold mines every 5 seconds based on the castle type later on
				mineTimer += Time.deltaTime;
				if (mineTimer >= 5f) {
					mineTimer = 0;
					// Income per 5 s tick is 1 plus the number of knight-count upgrades. A castle
					// with 2 such upgrades earns 3 gold per tick.
					int goldAmount = 1 + upgsPurchased [(int)UpgTypes.KnightCnt];
					GameMaster.instance.AddMoney (faction, goldAmount);
					if (faction == Factions.Green) {																				// Only apply sprites for the player faction for performance
						GameObject goldGenerated = goldPooler.GetPooledObject ();
						goldGenerated.GetComponent<GoldGenerated> ().ChooseNumber (goldAmount);
						goldGenerated.transform.position = myTransform.position;
						goldGenerated.SetActive (true);
					}
				}
			} else if (faction != Factions.Gray) {
				// Gold mines should give coin every 1 sec - lower rate means better generation
				mineTimer += Time.deltaTime;
				// The coin interval is 1 / (mineGenRate * knightCount / 100). At the mine maximum
				// of 500 knights and mineGenRate 1 this is 0.2 s. At 0 knights the division gives
				// infinity, so no coin is produced.
				if (mineTimer >= (1f / ((float)mineGenRate * ((float)knightCount / 100f)))) {
					mineTimer = 0;
					GameMaster.instance.AddMoney (faction, mineGenRate);
					if (faction == Factions.Green) {																					// Only apply sprites for the player faction for performance
						GameObject goldGenerated = goldPooler.GetPooledObject ();
						goldGenerated.GetComponent<GoldGenerated> ().ChooseNumber (mineGenRate);
						goldGenerated.transform.position = myTransform.position;
						goldGenerated.SetActive (true);
					}
				}
			}
				
			// Clamped after gains, so reinforcements and returning knights cannot exceed the cap.
			if (knightCount > maxKnightCount) {
				knightCount = maxKnightCount;
			}
			if (knightCount >= 0) {
				displayNumber.SetNumber (knightCount);
			}
		}
	}

	void UpdateKnightStreams() {																									// Control every stream in the castle, used in update function
		for (int i = 0; i < knightStreams.Count; i++) {													
			if (knightStreams [i].mode != KnightStreamModes.Cutted) {									// Only process uncutted streams
				if (knightStreams [i].targetReached) {											
					// currStreamIndex rotates through the arrived streams, so each one gets a turn
					// to take the newest knight.
					if (currStreamIndex >= targetReachedIds.Count) {										// Go around list with the streams that completed their journey and are waiting for knights to be sent
						currStreamIndex = 0;
						// An arrived stream that is not yet listed on an empty list registers
						// itself here.
						if (targetReachedIds.Count == 0) {																// If the list is empty but this function is running, than we have a new stream that completed its journey
							targetReachedIds.Add (i);
						}
					}
					if (timeToSendKnight && targetReachedIds [currStreamIndex] == i) {    // See whether it's time to send a knight, and it should be the current index's stream's turn
						if (knightStreams [i].knights [knightStreams [i].knights.Count - 1].health <= 0) {			// If the last knight in the stream is dead, deactivate it
							DeactivateKnight (knightStreams [i], knightStreams [i].knights.Count - 1);
							AddKnightToStream(knightStreams[i], knightStreams[i].knights.Count, true);			// And add a new knight to the end of the stream
						}
						if (currStreamIndex < targetReachedIds.Count - 1) {												// Increase the current index by one in the end to control streams in a fair order
							currStreamIndex++;
						} else {
							// After the last arrived stream has been served, the next spawn stays
							// in the castle instead.
							currStreamIndex = 0;
							spawnInBase = true;
						}
					}
				}
				// At 0 knights every stream is recalled from index 0, because new knights would
				// drive the count negative.
				if (knightCount <= 0) {																// Cut the stream at the beginning to save our knight count
					CutKnightStreamFromIndex (knightStreams [i].gameObject, 0);
				}
				else if (knightStreams [i].mode == KnightStreamModes.SendKnight) {  		// The stream has reached its target, so defined conditions will be processed
					// Control the time needed based on the number of streams active
					// Streams that are sending a knight or reaching its target
					int streamCountLeft = (knightStreams.FindAll (
						x => x.targetReached || 
						x.mode == KnightStreamModes.Forward || 
						x.mode == KnightStreamModes.BattleStream)).Count + 1;		// + 1 because, current stream doesn't count
					float prevLerpDist = knightStreams [i].lerpDist;
					float prevMagnitude = Vector2.Distance (knightStreams [i].startPos, knightStreams [i].targetPos);
					knightStreams [i].lerpDist = Mathf.Clamp01 ((Time.time - knightStreams [i].lerpStartTime) / (spawnRate * streamCountLeft));
					knightStreams [i].transform.position = Vector2.Lerp (knightStreams [i].startPos, knightStreams [i].targetPos, knightStreams [i].lerpDist);
					// Speed is recovered from the change in lerp per frame, for the archers' lead
					// calculation.
					knightStreams [i].speed = 1f / Time.deltaTime * ((knightStreams [i].lerpDist - prevLerpDist) * prevMagnitude);
					if (knightStreams [i].lerpDist == 1) {
						TargetReached (knightStreams[i]);
					}
				} else if (knightStreams[i].mode == KnightStreamModes.Forward) {			// Stream going forward
					if (knightCount > 0) {
						float prevLerpDist = knightStreams [i].lerpDist;
						float prevMagnitude = Vector2.Distance (knightStreams [i].startPos, knightStreams [i].targetPos);
						knightStreams [i].lerpDist = Mathf.Clamp01 (knightStreams [i].lerpDist + knightSpeed * Time.deltaTime / Vector2.Distance (knightStreams [i].startPos, knightStreams [i].targetPos));													
						knightStreams [i].speed = 1f / Time.deltaTime * ((knightStreams [i].lerpDist - prevLerpDist) * prevMagnitude);
						knightStreams [i].transform.position = Vector2.Lerp (knightStreams [i].startPos, knightStreams [i].targetPos, knightStreams [i].lerpDist);
						if (knightStreams [i].knights.Count > 0) {
							if (knightStreams [i].enemyStream != null) {											// If the stream has an enemy stream
								KnightStream enemyStream = knightStreams [i].enemyStream;
								// Both push streams towards their enemies
								if ((knightStreams [i].pushStream && knightStreams [i].lerpDist == 1) || !knightStreams [i].pushStream) {
									knightStreams [i].pushStream = false;
									knightStreams [i].enemyStream.pushStream = false;
									// If the stream is in the enemy's field or if
									// their distance is less then the length of a knight (that means they've contact)
									if (Vector2.Distance (myTransform.position, knightStreams [i].transform.position) >=
								  	Vector2.Distance (myTransform.position, enemyStream.transform.position) - Settings.knightLength * Settings.scaleFactor) {
										knightStreams [i].lerpDist = 1;										// Start battle
										if (enemyStream.knights.Count > 0) {									// If the enemy stream is not empty - keep fighting
											enemyStream.knights [0].anim.SetBool ("Attack", true);
											knightStreams [i].knights [0].anim.SetBool ("Attack", true);
											knightStreams [i].mode = KnightStreamModes.BattleStream;
										} else {
											// An empty enemy stream is removed, and this stream
											// walks on toward the target.
											knightStreams [i].targetCastle.RemoveKnightStream (enemyStream);
											Destroy (enemyStream.gameObject);
											CheckState ();
											knightStreams [i].mode = KnightStreamModes.Forward;
											knightStreams [i].knights [0].anim.SetBool ("Attack", false);
										}
									}
								}
							} else {
								// If the stream is in the target's field, then it should attack
								if (Vector2.Distance (myTransform.position, knightStreams [i].knights [0].transform.position) >= 
									Vector2.Distance (myTransform.position, knightStreams [i].target.transform.position)) {
									knightStreams [i].mode = KnightStreamModes.BattleCastle;
									knightStreams [i].targetReached = true;
									knightStreams [i].lerpDist = 1;
									targetReachedIds.Add (i);
									knightStreams [i].target.GetComponent<Castle> ().CheckState ();
								}
							}
						}
						// If the knight has traveled the distance of a knight, then the stream starting position is updated with the new knight
						// And the start and end positions gets ready for a new knight and start time gets also reset to distribute actions properly
						if (knightStreams [i].lerpDist == 1) {
							knightStreams [i].lerpStartTime = Time.time;
							knightStreams [i].lerpDist = 0;
							if (knightStreams[i].targetReached) {
								knightStreams[i].startPos = knightStreams[i].transform.position - knightStreams[i].transform.up.normalized * Settings.knightLength * Settings.scaleFactor;
								knightStreams[i].targetPos = knightStreams[i].transform.position;
								TargetReached (knightStreams[i]);
							} else {
								knightStreams [i].startPos = knightStreams [i].transform.position;
								knightStreams [i].targetPos = knightStreams [i].transform.position + knightStreams [i].transform.up.normalized * Settings.knightLength * Settings.scaleFactor; 
							}
							if (knightStreams [i].mode == KnightStreamModes.BattleStream || knightStreams [i].mode == KnightStreamModes.BattleCastle) {		// If a stream's in battle, then knights that it will count as casaulties should be deactivated
								// During battle a knight still near the castle gate is returned to
								// the garrison while alive, rather than shown.
								if (Vector2.Distance (knightStreams [i].knights [knightStreams [i].knights.Count - 1].transform.position, myTransform.position) <= Settings.knightLength * Settings.scaleFactor * 0.3f) {
									if (knightStreams [i].knights [knightStreams [i].knights.Count - 1].health > 0) {
										knightCount++;
									}
									DeactivateKnight (knightStreams [i], knightStreams [i].knights.Count - 1);
								}
								if (knightStreams [i].mode == KnightStreamModes.BattleCastle) {						// Revert back to sendknight if its forward battle
									knightStreams [i].mode = KnightStreamModes.SendKnight;
								}
							}
						} else if (knightStreams[i].knights.Count == 0 || Vector2.Distance (knightStreams[i].transform.position, myTransform.position) >=
									(knightStreams[i].knights.Count + 0.75f) * Settings.knightLength * Settings.scaleFactor) {
							// If the stream is empty or if the stream's distance from castle is bigger than the length of its knights, than another knight should be added
							AddKnightToStream (knightStreams [i], knightStreams [i].knights.Count, true);
						}
					} else {																														
						// Cut stream at 0 index if the knights reaches 0
						CutKnightStreamFromIndex (knightStreams [i].gameObject, 0);
					}

				} else if (knightStreams [i].mode == KnightStreamModes.Backward) {					//Control backward knight streams
					float prevLerpDist = knightStreams [i].lerpDist;
					float prevMagnitude = Vector2.Distance (knightStreams [i].startPos, knightStreams [i].targetPos);
					// Both pushed streams share a single lerp value, so the contact point moves as
					// one.
					if (knightStreams [i].pushStream) {														// For relieving striking point, both streams have the same lerpDist 
						knightStreams [i].lerpDist = knightStreams [i].enemyStream.lerpDist;
					} else {		
						knightStreams [i].lerpDist += (knightSpeed / prevMagnitude) * Time.deltaTime; 
					}
					if (knightStreams [i].lerpDist > 1) {
						knightStreams [i].lerpDist = 1;
					}
					knightStreams [i].speed = 1f / Time.deltaTime * ((knightStreams [i].lerpDist - prevLerpDist) * prevMagnitude);
					knightStreams [i].transform.position = Vector2.Lerp (knightStreams [i].startPos, knightStreams [i].targetPos, knightStreams [i].lerpDist);
					if (knightStreams [i].knights.Count > 0) {
						// The tail knight is taken back once the castle is closer to the stream's
						// head than that knight is.
						if (Vector2.Distance (knightStreams [i].transform.position, myTransform.position) <= 
							Vector2.Distance (knightStreams [i].transform.position, knightStreams [i].knights [knightStreams [i].knights.Count - 1].transform.position)) {
							if (knightStreams [i].knights [knightStreams [i].knights.Count - 1].health > 0) {// Gain the knight back if it's alive
								knightCount++;
							}
							DeactivateKnight (knightStreams [i], knightStreams [i].knights.Count - 1);
						} 
					} else {																													// Otherwise remove the empty stream
						Destroy (knightStreams [i].gameObject);
						RemoveKnightStream (knightStreams [i]);
						CheckState ();
						// Returning here stops the loop for this frame, because the list has just
						// been modified.
						return;
					}
					if (knightStreams [i].lerpDist == 1) {								// If the condition below is not met, then the stream needs to switch back to battle mode
						// A retreat that ends short of the castle was a push, so the stream goes
						// back to battle.
						if (knightStreams [i].targetPos != (Vector2)myTransform.position) {
							if (knightStreams [i].enemyStream != null) {
								knightStreams [i].mode = KnightStreamModes.BattleStream;
							} else {
								knightStreams [i].mode = KnightStreamModes.BattleCastle;
								knightStreams [i].targetReached = true;
							}
							// Defining start position based on the knight's position
							knightStreams [i].startPos = knightStreams [i].transform.position - 
														 knightStreams [i].transform.up.normalized * Settings.knightLength * Settings.scaleFactor;
						} else {													// If the stream has reached its last position, than it should be removed from the list
							Destroy (knightStreams [i].gameObject);
							RemoveKnightStream (knightStreams [i]);
						}
					}
				} else if (knightStreams[i].mode == KnightStreamModes.BattleStream) {			// When two streams are in battle mode, they're connected with their pointers. Thus, while one is not defined, the other should do it
					if (knightStreams [i].enemyStream != null) {
						KnightStream enemyStream = knightStreams [i].enemyStream;
						// If the stream is in the enemy's field or if their distance is less then the length of a knight (that means they've contact)
						if (Vector2.Distance (myTransform.position, knightStreams [i].transform.position) >= 
							Vector2.Distance (myTransform.position, enemyStream.transform.position) - Settings.knightLength * Settings.scaleFactor) {
							if (knightStreams [i].enemyStream.knights.Count == 0) {						// If the enemy stream is empty, then cut it and reduce the related knight's count
								// Cutting with index Count - 1 on an empty stream gives -1, which
								// is then clamped to 0 inside the cut.
								knightStreams[i].targetCastle.CutKnightStreamFromIndex (enemyStream.gameObject, enemyStream.knights.Count - 1);
							}
							if (knightStreams [i].knights.Count == 0) {
								CutKnightStreamFromIndex (knightStreams[i].gameObject, knightStreams[i].knights.Count - 1);
							}
						}
					}
				}
			}
		}
	}
	// Set up the stream to return back from target if the target is reached
	void TargetReached (KnightStream knightStream) {
		// Every arrival at the target costs the sending castle one knight, whether it reinforced
		// the target or damaged it.
		knightCount--;
		knightStream.mode = KnightStreamModes.SendKnight;
		knightStream.lerpDist = 0;
		knightStream.lerpStartTime = Time.time;
		knightStream.transform.position = knightStream.startPos;	
		// If the stream doesn't have an enemy in it's path and the first knight of it is alive - do the target reached logic
		// That stream won't get anything if it lost its knight in an enemy stream
		if (knightStream.enemyStream == null && knightStream.knights.Count > 0 && knightStream.knights[0].health > 0) {
			CastleReached (knightStream);
		}
		MoveKnightStats (knightStream);									// Move every knight in the stream backwards (placing the dead ones back at the end of the stream without counting them)
	}

	void CastleReached (KnightStream knightStream) {
		Castle targetCastle = knightStream.target.GetComponent<Castle>();
		if (targetCastle.faction == faction) {			// Add knight count for friendly castles
			targetCastle.knightCount++;
		} else {																		// Damage the castle if it's hostile
			// Reaching a hostile castle deals the knight's damage plus 1, as a cut stream arriving
			// does.
			targetCastle.ApplyDamage (faction, knightStream.knights[0].damage + 1);
		}
		// The check follows the damage, so a castle brought to 0 or below is captured immediately.
		if (targetCastle.knightCount < 1 && targetCastle.faction != faction) {    // If it's taken change its faction
			knightStream.knights [0].anim.SetBool ("Attack", false);				// Also don't forget to stop its damaging on that last target's last knight
			targetCastle.ChangeFaction (faction);
			// A captured castle restarts with 10 knights, overriding any negative count left by
			// overflow damage.
			targetCastle.knightCount = 10; 																				// Set knight count to 10 after a taken over
		}
	}

	void UpdateCuttedKnightStreams() {																		// Control the cutted knight streams
		// Create for bounds according to two lists could have different number of knights
		int bound = startHalfKnights.Count;
		if (startHalfKnights.Count < endHalfKnights.Count) {
			bound = endHalfKnights.Count;
		}
		bool startHalfListFinish = false;
		bool endHalfListFinish = false;

		for (int j = 0; j < bound; j++) {
			if (j < startHalfKnights.Count && startHalfKnights [j].knights.Count > 0) {
				Transform mTransform = startHalfKnights [j].transform;
				KnightStream kStream = startHalfKnights [j];
				Factions kFaction = kStream.faction;

				// A returning half reaches the castle one knight at a time, and the tail knight
				// arrives on each full lerp.
				if (kStream.lerpDist == 1) {
					int lastIndex = kStream.knights.Count - 1;
					bool knightAlive = kStream.knights [lastIndex].health > 0;
					int kDamage = kStream.knights [lastIndex].damage;
					if (knightAlive) {
						DeactivateKnight (kStream, lastIndex);
					} else {
						kStream.knights [lastIndex].active = false;
						kStream.knights.RemoveAt (lastIndex);
					}
					if (lastIndex > 0) {
						kStream.startPos = mTransform.position;
						kStream.targetPos = mTransform.position - mTransform.up.normalized * (Settings.knightLength * Settings.scaleFactor);
						kStream.lerpDist = 0;
						kStream.lerpStartTime = Time.time;
					} else {
						if (mTransform.childCount > 0) {
							// The child count is captured first, because reparenting index 0
							// shrinks the list on each step.
							for (int childCount = mTransform.childCount, k = 0; k < childCount; k++) {
								mTransform.GetChild (0).parent = null;
							}
						}
						Destroy (mTransform.gameObject);
						// Removing at j shifts the next half into j, so that half is not processed
						// this frame.
						startHalfKnights.RemoveAt (j);
					}
					if (knightAlive) {
						if (faction == kFaction) {
							knightCount++;
						} else {
							// A returning knight whose own castle has changed sides attacks it
							// with damage plus 1.
							ApplyDamage (kFaction, kDamage + 1);
							if (knightCount < 1) {
								ChangeFaction (kFaction);
								knightCount = 10;
							}	
						}
					}
				}

				// Control transform if the cutted stream is not cleared
				if (mTransform != null) {
					kStream.lerpDist += (cuttedStreamSpeed /
						Vector2.Distance (kStream.startPos, kStream.targetPos)) * Time.deltaTime;
					if (kStream.lerpDist > 1) {
						kStream.lerpDist = 1;
					}
					kStream.speed = cuttedStreamSpeed;									// To change the arrow target based on the speed of the cutted stream
					mTransform.position = Vector3.Lerp (kStream.startPos, kStream.targetPos,
						kStream.lerpDist);
				}
			} else {
				startHalfListFinish = true;
			}

			if (j < endHalfKnights.Count) {
				Transform mTransform = endHalfKnights [j].transform;
				KnightStream kStream = endHalfKnights [j];
				Factions kFaction = kStream.faction;
				// A cut end half looks for any stream, complete or cut, coming the other way from
				// its target.
				KnightStream enemyStream = kStream.targetCastle.knightStreams.Find (
					x => x.targetCastle == this);									// Search for the new enemy
				if (enemyStream == null) {											
					enemyStream = kStream.targetCastle.endHalfKnights.Find (
						x => x.targetCastle == this);
				}
				// Change the enemy if there are still knights or just make it null a new enemy will be assigned afterwards
				bool changeEnemy = false;
				if (enemyStream != null) {													
					if (enemyStream.knights.Count == 0) {
						enemyStream = null;
					} else if (Vector2.Distance (myTransform.position, 
								  kStream.knights [0].transform.position) >=						// If the cutted stream is in the enemy's field
					  			  Vector2.Distance (myTransform.position, 
								      enemyStream.knights [0].transform.position) - Settings.knightLength * Settings.scaleFactor) {
						changeEnemy = true;
					}
				}

				// Squared distances are enough to decide whether the head has passed the target's
				// position.
				bool streamFinished = (myTransform.position - kStream.knights [0].transform.position).sqrMagnitude >= 
					(myTransform.position - kStream.target.transform.position).sqrMagnitude; 
				// Do the related job if a new enemy is found, or the stream is finished, or there's no enemy left
				if (changeEnemy || ((enemyStream == null && kStream.lerpDist == 1) || streamFinished)) {
					bool knightAlive = false;
					int kDamage = knightDamage;
					bool streamCasualty = false; // In case the stream will be empty and an enemy should be found => set it last struck knight to null to find new one
					if (kStream.knights.Count > 0) {
						Knight firstKnight = kStream.knights [0];
						knightAlive = firstKnight.health > 0;
						kDamage = firstKnight.damage;
						if (knightAlive) {													// If first knight is alive
							// Front knights exchange damage at the same time; each hit uses the
							// other's damage taken before the hit is applied.
							if (changeEnemy && enemyStream.knights.Count > 0 && enemyStream.knights [0].health > 0) {	// And it strikes a living enemy

								firstKnight.anim.SetBool ("Attack", true);
								// Damage both first knights, and kill them if it's needed
								firstKnight.health -= enemyStream.knights [0].damage;
								if (firstKnight.health <= 0) {
									KillKnight (kStream, 0, enemyStream.faction);
									streamCasualty = true;
								} else {															// If knight didn't die then show its health
									firstKnight.SetupHealthBar ();
									firstKnight.ShowHealthBar (firstKnight.invokeTime);
								}
								Knight enemyKnight = enemyStream.knights [0];
								enemyKnight.health -= firstKnight.damage;
								if (enemyKnight.health <= 0) {
									enemyStream.castle.KillKnight (enemyStream, 0, faction);
								} else {																// If knight didn't die then show its health
									enemyKnight.SetupHealthBar ();
									enemyKnight.ShowHealthBar (firstKnight.invokeTime);
									enemyKnight.damageOn = false;
									enemyKnight.anim.SetBool("Attack", true);
								}
							} else {
								DeactivateKnight (kStream, 0);
								// A copy is used so that dead knights can be dropped from the
								// front of the real list while the scan goes on.
								List<Knight> kStreamKnights = new List<Knight> (kStream.knights);
								if (kStreamKnights.Count > 0) {
									int i = 0;				
									while (kStreamKnights [i].health <= 0) {
										kStream.knights.RemoveAt (0);
										i++;
										if (i == kStreamKnights.Count) {
											break;
										}
									}
								}
							}
						} else {
							firstKnight.active = false;
							kStream.knights.RemoveAt (0);
						}
					}
					if (kStream.knights.Count > 0) {		// Do the calculations for the next knight in the stream
						kStream.lerpDist = 0;
						kStream.lerpStartTime = Time.time;
						kStream.startPos = mTransform.position;
						// The target is placed 20 units away, so the fixed per-second advance of
						// cuttedStreamSpeed keeps a steady pace.
						kStream.targetPos = mTransform.position + mTransform.up.normalized * 20f;	// In order to not change the speed of the stream, stream target is placed high
																									// Thus, the distance between start and end will be high too
																									// And it'll be traversed in the same time as before
					} else {														// If stream finished its journey, and no last knight was struck by the enemy stream 
																					// => reset the enemy stream to be able for the new one to find it
						if (changeEnemy && enemyStream.knights.Count > 0) {
							enemyStream.knights [0].anim.SetBool ("Attack", false);
						}
						// A stream that lost its last knight in a strike was already cleared by
						// KillKnight's follow-up.
						if (!streamCasualty) {										// If at least one knight didn't die, then just destroy the stream
							endHalfKnights.RemoveAt (j);
							if (mTransform.childCount > 0) {
								for (int childCount = mTransform.childCount, k = 0; k < childCount; k++) {
									mTransform.GetChild (0).parent = null;
								}
							}
							Destroy (mTransform.gameObject);
						}
					}
					// Only a living knight that did not fight a stream affects the castle.
					if (knightAlive && !changeEnemy) {			// Only affect the target castle if the knight didn't strike an enemy stream
						Castle targetCastle = kStream.targetCastle;
						if (targetCastle.faction == kFaction) {
							targetCastle.knightCount++;
						} else {
							targetCastle.ApplyDamage (kFaction, kDamage + 1);
							if (targetCastle.knightCount < 1) {
								targetCastle.ChangeFaction (kFaction);
								targetCastle.knightCount = 10;
							}
						}
					}
				}

				// To Control transform if the cutted stream is not cleared
				if (mTransform != null) {
					kStream.lerpDist += (cuttedStreamSpeed /					
							Vector2.Distance (kStream.startPos,
								kStream.targetPos)) * Time.deltaTime;
				}
				// If the stream was destroyed above, mTransform refers to a destroyed object;
				// these lines only run on that frame.
				if (kStream.lerpDist > 1) {
					kStream.lerpDist = 1;
				}
				kStream.speed = cuttedStreamSpeed;
				mTransform.position = Vector3.Lerp (kStream.startPos, kStream.targetPos,
					kStream.lerpDist);
			} else {
				endHalfListFinish = true;
			}

			if (startHalfListFinish && endHalfListFinish) {
				break;
			}
		}
	}

	void AddKnightToStream(KnightStream knightStream, int index, bool reduceKnightCnt) {			// reduce knightCount will be false while moving the knights back towards the castle when a knight completes its journey, because in that case the amount won't be changed in total and no need to reduce from the castle's total knight count
		
		// Knights are laid out behind the stream head, one knight length apart per index.
		Vector2 knightSpawnPos = knightStream.transform.position - 
								 knightStream.transform.up.normalized * Settings.knightLength * Settings.scaleFactor *
								 index;															// Calculate the spawn position based on the index of the knight
		
		GameObject knightObject = knightPooler.GetPooledObject ();
		knightObject.transform.position = knightSpawnPos;
		knightObject.transform.rotation = Quaternion.identity;
		Knight knight = knightObject.GetComponent<Knight> ();
		knight.HideHealthBar ();
		knight.spriteRenderer.color = facColors [(int)faction];
		knightObject.SetActive (true);

		knight.health = knightMaxHealth;
		knight.damage = knightDamage;
		knight.knightStream = knightStream;
		knight.active = true;																		// Needed to disable charge fight damages when they're deactivated
	
		if (knightStream.knights.Count > 0) {
			int refKnightIndex = 0;
			if (index == 0) {																		// If the knight is inserted to the start of the stream, then get the values from index + 1 knight
				refKnightIndex = index + 1;
			} else if(knightStream.knights [index - 1].health > 0) {								// If an alive knight inserted to the end, then get its attack status from the previous knight for consistency 
				refKnightIndex = index - 1;
			}
			AnimatorStateInfo refKnightAnimInfo = knightStream.knights [refKnightIndex].anim.GetCurrentAnimatorStateInfo (0);
			if (refKnightAnimInfo.fullPathHash == Animator.StringToHash ("Base.KnightWalkRight")) {
				knight.anim.Play (refKnightAnimInfo.fullPathHash, 0, refKnightAnimInfo.normalizedTime);
				// refKnightAnimInfo.normalizedTime is used to get the value for playback cycle, where 0,0 is start of the animation, 1.0 is end of the animation
				// Basically this code checks where is the playback cycle of the previous knight to play its animation in sync and to not have the same animation repeat directly
			} else {
				knight.anim.SetBool ("Attack", false);												// Attack and Deactivation animations take 0.25 seconds, so they shouldn't appear in the same phase to prevent animator getting stuck
			}
		}
		if (knightStream.direction == Directions.Left) {
			knightObject.transform.localEulerAngles = new Vector3 (0, 180, 0);
		}
		knightObject.transform.localScale *= Settings.scaleFactor;
		knightObject.name = "Knight";
		knightObject.transform.parent = knightStream.transform;
		// An existing slot is overwritten without resizing; a new tail is appended and the
		// collider grows.
		if (index < knightStream.knights.Count) {
			knightStream.knights [index] = knight;
		} else {
			knightStream.AddKnight (knight);
			ResizeStreamCollider (knightStream);
		}

		if (reduceKnightCnt) {
			knightCount--;
		}
	}

	public void DeactivateKnight(KnightStream knightStream, int index) {							// Deactivate the knight without removing it completely in case its place is needed later on
		knightStream.knights [index].transform.parent = null;
		knightStream.knights [index].gameObject.SetActive (false);
		knightStream.knights [index].active = false;
		knightStream.knights.RemoveAt (index);
		ResizeStreamCollider (knightStream);
	}

	void FirstKnightKilledActions(KnightStream knightStream) {										// Actions to do if the first knight of the stream got killed
		// One knight length along the stream; each dead front knight leaves a gap of this size.
		Vector3 knightVector = knightStream.transform.up.normalized * (Settings.knightLength * Settings.scaleFactor);
		
		Vector3 distanceContr = Vector3.zero;
		List<Knight> knights = new List<Knight> (knightStream.knights);								// Make a temporary list of the original knights
		if (knights.Count > 0) {
			int i = 0;																				// i is used as index only in this block
			while (knights [i].health <= 0) {														// Remove all the dead knights at the start of the stream and add their distances together
																									// Helps keeping the shape when two streams should touch
																									// Cause dead knights don't get removed otherwise, facing its start with the new first knight
				knightStream.knights.RemoveAt (0);													// Remove the knights from the original list
				distanceContr += knightVector;														// Add the distance
				i++;
				if (i == knights.Count) {															// Break if the end of the list reached
					break;
				}
			}
			// If there are still knights left, then calculate the distance needed between first knight and last knight to make their opposite tips strike
			if (i < knights.Count && knightStream.target != null) {
				// Only a stream that has gone past its target's position pulls its head back to
				// the first living knight.
				if ((knightStream.transform.position - myTransform.position).sqrMagnitude >
				   (knightStream.target.transform.position - myTransform.position).sqrMagnitude) {
					distanceContr += knightStream.transform.position - knights [i].transform.position;
				}
			}
		}
		if (knightStream.mode != KnightStreamModes.Cutted) {
			// The correction is clamped to the stream's distance from this castle, so the head
			// never moves behind the gate.
			knightStream.transform.position -= Vector3.ClampMagnitude (distanceContr, (knightStream.transform.position - myTransform.position).magnitude);
			// Move the stream back by the gap of the removed dead knights, without passing the castle
			foreach (Knight knight in knightStream.knights) {
				if (knight.health > 0) {
					knight.transform.position += distanceContr;								// Move rest of the knights to their correct places
				}
			}
			knightStream.mode = KnightStreamModes.Forward;
			knightStream.lerpDist = 0;
			knightStream.lerpStartTime = Time.time;
			knightStream.startPos = knightStream.transform.position;								// Redefine start and end positions
			if (knightStream.targetReached) {
				knightStream.targetReached = false;
				// The arrived index is dropped, since the stream resumes walking.
				targetReachedIds.Remove (knightStreams.IndexOf(knightStream));
			}
			if (knightStream.enemyStream != null) {													// Reset the knight stream struct if there's an enemy
				KnightStream enemyStream = knightStream.enemyStream;
				enemyStream.mode = KnightStreamModes.Forward;
				enemyStream.lerpDist = 0;
				enemyStream.lerpStartTime = Time.time;
				enemyStream.startPos = enemyStream.transform.position;
				if (enemyStream.targetReached) {
					enemyStream.targetReached = false;
					enemyStream.castle.targetReachedIds.Remove (enemyStream.castle.knightStreams.IndexOf(enemyStream));
				}
				// No damage for one frame for a better charge look
				knightStream.targetPos = knightStream.transform.position + knightStream.transform.up.normalized * (Vector2.Distance (knightStream.transform.position, enemyStream.transform.position) / 2f
										 - Settings.knightLength * Settings.scaleFactor / 2f);								// Reduced a bit to give start the striking animation
				enemyStream.targetPos = knightStream.targetPos + (Vector2)knightStream.transform.up.normalized * (Settings.knightLength * Settings.scaleFactor / 2f);	// Reduced a bit to give start the striking animation
				if (enemyStream.knights.Count > 0) {
					enemyStream.knights [0].anim.SetBool ("Attack", false);
				}
			}
		} else {
			// For cut halves, only the death of the last living knight triggers cleanup.
			List<Knight> aliveKnights = knightStream.knights.FindAll (x => x.health > 0);			// Find how many alive knights left in a cutted stream (in this case it would be a half of an stream)
			if (aliveKnights.Count == 0) {															// If no knight is alive, then remove the cutted stream
				KnightStream parentStream = knightStream.targetCastle.knightStreams.Find (x => x.targetCastle == this);
				if (parentStream == null) {															// Case for when this cutted stream is on the way back to the castle to be destroyed and the attack continues to cut other enemies existing in the stream as well
					parentStream = knightStream.targetCastle.endHalfKnights.Find (x => x.targetCastle == this);
				}
				if (parentStream != null) {
					parentStream.lerpDist = 0;
					parentStream.lerpStartTime = Time.time;
					parentStream.startPos = parentStream.transform.position;
					if (parentStream.targetReached) {
						parentStream.targetReached = false;
						parentStream.castle.targetReachedIds.Remove (parentStream.castle.knightStreams.IndexOf(parentStream));
					}
					if (parentStream.knights.Count > 0) {
						parentStream.knights [0].anim.SetBool ("Attack", false);						// If the parent stream is chasing another stream, then remove the attack animation since it'll be gone
					}
				}
				endHalfKnights.Remove (knightStream);

				Transform mTransform = knightStream.transform;
				if (mTransform.childCount > 0) {
					// Children are detached one at a time from index 0, because the count shrinks
					// while looping.
					for (int childCount = mTransform.childCount, k = 0; k < childCount; k++) {
						mTransform.GetChild (0).parent = null;
					}
				}
				Destroy (mTransform.gameObject);
			}
		}
	}

	public void KillKnight(KnightStream knightStream, int index, Factions attackerFac) {			// Kill the knight of the stream
		Knight knight = knightStream.knights [index];
		knight.transform.parent = null;
		knight.anim.SetTrigger ("Dead");
		knight.HideHealthBar ();
		GameMaster.instance.AddMoney (attackerFac, 1);												// Attacker knight gets a gold for each kill one of its knights
		// Cut streams have no target, so only complete streams are re-aimed.
		if (index == 0 && knightStream.target != null) {											// If first knight with a non-cutted stream is killed do some things
			FirstKnightKilledActions (knightStream);
		}
		if (index == 0 && knightStream.target != null) {											// Also resize the stream collider
			ResizeStreamCollider (knightStream);
		}
	}

	void ResizeStreamCollider(KnightStream knightStream) {											// Resize the stream collider to fit its knights
		BoxCollider2D streamCollider = knightStream.gameObject.GetComponent<BoxCollider2D> ();
		if (streamCollider != null) {
			// The collider spans all knights plus half a knight, offset so that it starts half a
			// knight ahead of the head.
			float streamLength = knightStream.knights.Count * Settings.knightLength * Settings.scaleFactor + Settings.knightLength/ 2f * Settings.scaleFactor;
			streamCollider.size = new Vector2 (0.25f, streamLength);
			streamCollider.offset = new Vector2 (0, -streamLength / 2f + Settings.knightLength / 2f * Settings.scaleFactor);
		}
	}

	void RemoveKnightStream (KnightStream stream) {												// Remove a stream from every list and pointer (when it's empty)
		targetCastles.Remove (stream.targetCastle);
		int remKnIndex = knightStreams.IndexOf (stream);
		// Stored indexes above the removed slot shift down one, matching knightStreams after the
		// removal.
		if (stream.targetReached) {																// Adjust already waiting targetReachedIds if there are any further indexes from the removed one
			if (remKnIndex < knightStreams.Count - 1) {
				for (int i = 0; i < targetReachedIds.Count; i++) {
					if (remKnIndex < targetReachedIds [i]) {
						targetReachedIds [i]--;
					}
				}
			}
			targetReachedIds.Remove (remKnIndex);
		}
		stream.targetCastle.incomingStreams.Remove (stream);
		knightStreams.Remove (stream);
		if (stream.enemyStream != null) {
			stream.enemyStream.enemyStream = null;
		}
	}

	void MoveKnightStats(KnightStream kStream) {													// Used while sending back a stream that completed its journey, servers two purposes: 1) Move dead knights back to the end of the stream without counting them 2) Move the knights from above to fill the dead knight's spot to prevent hp advantage
		// The last knight is handled after the loop, so the loop stops one short. Each knight
		// takes over the stats of the one behind it, shifting the whole stream forward by one
		// slot.
		for (int i = 0; i < kStream.knights.Count - 1; i++) {										// One extra knight will be sent, so the last knight will always be sent, thus, we shouldn't transfer it's stats - that's why we should use -1
			// When the next knight is dead, this one is hidden. Its stats are still overwritten
			// below with the dead knight's, so the dead stats keep travelling down the stream.
			if (kStream.knights [i + 1].health <= 0) {												// Don't bother switching stats if the next knight is dead, we'll be switching the dead knight anyways and keep the next one's stats the same too
				kStream.knights [i].transform.parent = null;
				kStream.knights [i].gameObject.SetActive (false);
				kStream.knights [i].active = true;
			}else if (kStream.knights [i].health <= 0 && kStream.knights [i + 1].health > 0) {		// If the knight is dead, and the knight from above is alive, then make it transparent and deactivate it
				kStream.knights [i].active = false;													// Meaning it won't cause damage, so no need to stop damage
				// reduceKnightCnt is false because the knight is only being replaced in place; the
				// garrison is unchanged.
				AddKnightToStream (kStream, i, false);												// Put it back to the end of the stream after the action				
			}
			// Get the animation state of the knight from above to move it to the new knight, so that they have the same animation
			AnimatorStateInfo nextKnightAnimInfo = kStream.knights [i + 1].anim.GetCurrentAnimatorStateInfo (0);
			kStream.knights [i].anim.Play (nextKnightAnimInfo.fullPathHash, 0, nextKnightAnimInfo.normalizedTime);
			// Move the stats to the new knights
			kStream.knights [i].damage = kStream.knights [i + 1].damage;							
			kStream.knights [i].health = kStream.knights [i + 1].health;
			kStream.knights [i].HideHealthBar ();
			// A health bar still showing on the knight behind is moved to this slot for its
			// remaining time.
			if (Time.time - kStream.knights [i + 1].lastInvokeTime <= kStream.knights [i + 1].invokeTime) {
				kStream.knights [i + 1].CancelInvoke ();
				kStream.knights [i].SetupHealthBar ();
				kStream.knights [i].ShowHealthBar (kStream.knights [i].invokeTime - (Time.time - kStream.knights [i + 1].lastInvokeTime));
			}
		}
		// The sent knight slot is recycled as a fresh knight at the tail. That knight is not taken
		// from the garrison, since TargetReached already subtracted one.
		int lastKnight = kStream.knights.Count - 1;													// Remove the last knight
		kStream.knights [lastKnight].transform.parent = null;
		kStream.knights [lastKnight].gameObject.SetActive (false);
		kStream.knights [lastKnight].active = false;
		kStream.knights.RemoveAt (lastKnight);
		AddKnightToStream (kStream, lastKnight, false);												// Put the knight back to the end of the stream

		List<Archer> outOfRangeArchers = new List<Archer> ();
		foreach (Archer archer in kStream.enemyArchers) {											// Control each enemy archer from the stream and remedy their aiming
			// Ids are 1-based for this test. An archer whose knight moved off the front loses its
			// target and is unregistered from the stream.
			if (archer.targetKnightId > 0 && kStream.knights.Count > archer.targetKnightId - 1) {	// If the id is already within the size of the stream, then just decrease it by one and get the target knight from the new list
				archer.targetKnightId--;
				archer.targetKnight = kStream.knights [archer.targetKnightId];
			} else {																				// Otherwise, they should find themselves a new target and lost it completely
				archer.targetKnight = null;
				outOfRangeArchers.Add (archer);
			}
		}
		// Unregistering removes entries from kStream.enemyArchers, so it cannot happen while that
		// list is being iterated.
		foreach (Archer outofRangeArcher in outOfRangeArchers) {									// The list to hold targetless archers used can't be used in the foreach list, so do it separately
			UpdateStreamEnemyArchers (null, outofRangeArcher);
		}
		// If the shift left a dead knight in front, the stream is re-aimed as if that knight had
		// just been killed.
		if (kStream.knights.Count > 0 && kStream.knights [0].health <= 0) {							// If the first knight is dead, do the expected actions
 			FirstKnightKilledActions (kStream);
			CheckState ();
		}
	}

	void UpdateArcher() {																			// Control one archer at a time (for performance)
		if (!Settings.gamePaused) {
			int currArcherIndex = archerToUpdate;													// Gets the variable of the archer to update before incrementing it
			// One archer is serviced per call, round robin, so each archer fires once every
			// archers.Count calls.
			if (archerToUpdate < archers.Count - 1) {
				archerToUpdate++;
			} else {
				archerToUpdate = 0;																	// Start over
			}
			// Squared range with scaling: range 1.4 and scale 1 give 1.96.
			float sqrRange = Settings.scaleFactor * archerRange * Settings.scaleFactor * archerRange; // Squared range for more performative distance checking

			// First control the target knight of the archer if it has any
			Knight targetKnight = archers [currArcherIndex].targetKnight;
			KnightStream targetKnightstream = archers [currArcherIndex].targetKnightstream;
			if (targetKnight != null) {
				if (targetKnight.gameObject.activeSelf && targetKnight.health > 0) {				// If targetKnight exists and it's not already killed
					// If it's still within the range and the knight is not friendly, then shoot again at it without any control
					if ((myTransform.position - targetKnight.transform.position).sqrMagnitude <= sqrRange &&
						targetKnight.knightStream.faction != faction) {								
						StartCoroutine(ShootArrow (archers [currArcherIndex], 
							targetKnightstream.castle, targetKnightstream, 
							(Vector2)targetKnight.transform.position));
						return;
					}
				}
				targetKnight = null;																// Otherwise, arche's target knight should be null, so it wouldn't control it in the next update
				targetKnightstream = null;
			}

			Vector2 enemyFirstPos = Vector2.zero;													// Reset your positions
			Castle enemyFirstCastle = null;
			// Control incoming streams and look for the enemies on the target 
			if (isUnderAttack) {
				List<KnightStream> attackingStreams = incomingStreams.FindAll (x => x.faction != faction);
				foreach (KnightStream attackingStream in attackingStreams) {
					// If a knight is alive in range, then find the last one on the stream for the most damage
					Knight kn = attackingStream.knights.FindLast (x => x.health > 0 && 
						(myTransform.position - x.transform.position).sqrMagnitude <= sqrRange);
					if (kn != null) {
						targetKnightstream = attackingStream;
						enemyFirstCastle = attackingStream.castle;
						enemyFirstPos = (Vector2)kn.transform.position;
						// Selecting knights from the streams won't be affected much by positional differences and would shoot their final targets
						if (attackingStream.targetReached && attackingStream.knights [0].health > 0) {	// Select new targets if the enemy has conquered with any stream and this castle could target one of the knights from that stream
							break;
						}
					}
				}
				if (enemyFirstCastle != null && enemyFirstCastle.faction != faction) {
					StartCoroutine(ShootArrow (archers [currArcherIndex], 
						enemyFirstCastle, targetKnightstream, 
						enemyFirstPos));
					return;
				}
			}

			enemyFirstCastle = null;																// Reset your positions
			float enemyFirstDist = 0f;
			KnightStream enemyFirstStream = null;
			// If there are no conquered enemies, then look for knights crossing nearby to overcome positional advantages of enemies
			foreach (OtherCastle otherCastle in otherCastles) {
				if (otherCastle.castle.faction != faction) {
					// Every stream of each rival castle is checked, cut halves included, and the
					// nearest knight in range is picked.
					List<KnightStream> otherCastleStreams = new List<KnightStream> (otherCastle.castle.knightStreams); // Check every stream type since a stream can also be between castles while they're trying to overcome each other on the same castle
					otherCastleStreams.AddRange (otherCastle.castle.startHalfKnights);
					otherCastleStreams.AddRange (otherCastle.castle.endHalfKnights);
					// Check every stream until a knight in range can be found
					foreach (KnightStream kStream in otherCastleStreams) {
						Knight kn = kStream.knights.FindLast (x => x.health > 0 && 
							(myTransform.position - x.transform.position).sqrMagnitude <= sqrRange);
						if (kn != null) {
							if (enemyFirstCastle) {											// If it's not null, then find the closest knight with the order first stream->last stream
								if (Vector2.Distance (myTransform.position, kn.transform.position) < enemyFirstDist) {
									enemyFirstCastle = otherCastle.castle;
									enemyFirstPos = (Vector2)kn.transform.position;
									enemyFirstDist = Vector2.Distance (myTransform.position, enemyFirstPos);
									enemyFirstStream = kStream;
								}
							} else {																	// If it's the first knight in range, then store its values
								enemyFirstCastle = otherCastle.castle;
								enemyFirstPos = (Vector2)kn.transform.position;
								enemyFirstDist = Vector2.Distance (myTransform.position, enemyFirstPos);
								enemyFirstStream = kStream;
							}
						}
					}
				}
			}
			if (enemyFirstCastle && enemyFirstCastle.faction != faction) {			// Shoot the closest knight
				StartCoroutine (ShootArrow (archers [currArcherIndex], 
					enemyFirstCastle, enemyFirstStream, 
					enemyFirstPos));
				return;
			} 																				

			// With nothing in range the archer rests until its next turn.
			archers [currArcherIndex].Idle ();														// Turn back to idle if nothing was in range
		}
	}

	void UpdateStreamEnemyArchers(KnightStream knightstream, Archer archer) {						// Adjust enemy archer lists in each stream, useful when two streams battling from different castles
		if (archer.targetKnightstream != null) {
			// The archer is unregistered from the old stream only when it switches streams or has
			// no new one.
			if (archer.targetKnightstream != knightstream || knightstream == null) {
				archer.targetKnightstream.enemyArchers.Remove (archer);
			}
		}
		archer.targetKnightstream = knightstream;
	}

	IEnumerator ShootArrow(Archer archer, Castle targetCastle, KnightStream knightStream, Vector2 targetPos) {
		Transform archerTr = archer.transform;
		Vector2 archerArmPos = (Vector2)archerTr.position + new Vector2 (0.046f, 0.12f);

		GameObject arrow = arrowPooler.GetPooledObject ();											// Instantiate it back first in a certain point of the loop
		arrow.transform.position = archerArmPos;													// While the coroutine will pause for a certain amount of time
		Vector2 dir = targetPos - archerArmPos;
		float angle = Vector2.Angle (Vector2.up, dir);
		arrow.SetActive (true);
		archer.Shoot (angle, archerFireRate);
		if (dir.x < 0) {																			// Use the angle information to flip the sprites for the bow
			angle = -angle;
			archerTr.localEulerAngles = new Vector3 (0, 0, 0);
		} else if (angle >= 45 && angle <= 135) {
			archerTr.localEulerAngles = new Vector3 (0, 180, 0);
		}
		// The arrow is released about 0.58 s into the shot at fire rate 1. At fire rate 2 the
		// release comes after 0.29 s.
		yield return new WaitForSeconds (0.583333f * (1f / archerFireRate));							// Wait until the arrow leaves the archer's hand, the faster the fire rate the shorter the wait
		
		// The target knight is chosen again after the wait, because stream indexes may have
		// shifted while the coroutine was paused.
		if (knightStream != null) {
			int knightIndex = FindTargetKnightIndex (knightStream, targetPos);						// Get new knight index
			if (knightIndex > -1) {
				Vector2 aimPos;
				CalculateArrowPath (archerArmPos, knightStream, (Vector2)knightStream.knights [knightIndex].transform.position, out aimPos);
				// If the calculated position is outside of the archer range, then set it directly within the range
				if ((aimPos - (Vector2)myTransform.position).sqrMagnitude > Settings.scaleFactor * archerRange * Settings.scaleFactor * archerRange) {
					aimPos = targetPos;
				}

				arrow.GetComponent<Arrow> ().Fire (aimPos, knightStream, targetCastle, archerDamage, faction, archer);
			} else {
				archer.Idle ();
			}
		} else {
			arrow.GetComponent<Arrow> ().Fire (targetPos, null, targetCastle, archerDamage, faction, archer);
		}
	}

	// Calculate arrow path travelling with the knight stream
	int FindTargetKnightIndex(KnightStream kStream, Vector2 point) {								// The basic logic is to look at a point after the arrow travel time to see how knights will be alligned relative to it
		if (kStream.knights.Count == 0) {
			return -1;
		}
		Vector2 travelledPoint;																		// The point where knights's position will be calculated relative to
		if (kStream.mode != KnightStreamModes.Backward) {											// But for a backward moving stream, we should subtract the travelled distance
			if (kStream.enemyStream != null) {														// Only use transform.position if the travelled distance is a striking point since the arrow goes perpendicular to its direction
				travelledPoint = (Vector2)kStream.transform.position;								// And the stream distance won't matter then
			} else {
				travelledPoint = point + (Vector2)kStream.transform.up.normalized * kStream.speed * (Vector2.Distance (myTransform.position, point) / Settings.arrowSpeed);
			}
		} else {
			travelledPoint = point - (Vector2)kStream.transform.up.normalized * kStream.speed * (Vector2.Distance (myTransform.position, point) / Settings.arrowSpeed);
		}
		Vector2 diffVector = travelledPoint - point;												// diff to show the travelled position
		// The first guess divides the distance by knightLength and then multiplies by scaleFactor,
		// which differs from the cut-point estimate. It is only a starting index for the search
		// outward.
		int index = Mathf.Clamp (Mathf.RoundToInt (Vector2.Distance (travelledPoint, (Vector2)kStream.transform.position) / Settings.knightLength * Settings.scaleFactor), 0, kStream.knights.Count - 1);
		// Initial index to any knight to hold its distance for later use
		float firstKnightsCenterDist = 0;
		// A bool to handle whether the currently checked knight is the
		// first knight to set a starting point
		bool firstChecked = false; 
		// initFirstKnight in case the index already points to a valid knight
		if (kStream.knights [index] != null && kStream.knights [index].health > 0) {
			firstKnightsCenterDist = Vector2.Distance (travelledPoint, (Vector2)kStream.knights [index].transform.position);
			firstChecked = true;
		}
		// initialized the boolean variables
		bool lowStreamIndexUp = true;
		bool highStreamIndexUp = true;
		int closerStreamIndex = index;
		int offset = 1;
		// Begin checks from the index upwards and downwards as distance from index increases gradually
		// Continue until both bools are finished since no more values are valid
		while (lowStreamIndexUp || highStreamIndexUp) {
			// if previous knights checks has been valid
			if (lowStreamIndexUp && index - offset >= 0) {
				// calculate the center distance of this knight
				float lowerDist = Vector2.Distance (travelledPoint, (Vector2)kStream.knights [index - offset].transform.position);
				// check if the calculated knight is inside the range
				if (Vector2.Distance ((Vector2)kStream.knights [index - offset].transform.position+ diffVector , myTransform.position) <= archerRange * Settings.scaleFactor) {
					// If current center dist is less than the
					// previous first dist
					if (lowerDist < firstKnightsCenterDist || !firstChecked) {
						// check if the knight is alive
						if (kStream.knights [index - offset].health > 0) {
							// switch the distance value
							firstKnightsCenterDist = lowerDist;
							// set the inductive first index value
							closerStreamIndex = index - offset;
							firstChecked = true;
						}
					} else {// this lead to linear arrangement of the knights by their distance
						lowStreamIndexUp = false;
					}
				}
			} else {
				lowStreamIndexUp = false;
			}
			// same process as in the previous if else for the other direction
			if (highStreamIndexUp && index + offset < kStream.knights.Count) {
				float upperDist = 
					Vector2.Distance (travelledPoint, (Vector2)kStream.knights [index + offset].transform.position);
				if (Vector2.Distance ((Vector2)kStream.knights [index + offset].transform.position, myTransform.position) <= archerRange * Settings.scaleFactor) {
					if (upperDist < firstKnightsCenterDist
						|| !firstChecked) {
						if (kStream.knights [index + offset].health > 0) {
							firstKnightsCenterDist = upperDist;
							closerStreamIndex = index + offset;
							firstChecked = true;
						}
					} else {
						highStreamIndexUp = false;
					}
				}
			} else {
				highStreamIndexUp = false;
			}
			offset++;
		}
		// -1 means no living knight in range was found, and the caller then idles the archer.
		if (!firstChecked) {
			return -1;
		} else {
			return closerStreamIndex;
		}
	}

	void CalculateArrowPath(Vector2 archerPos, KnightStream kStream, Vector2 knightPos, out Vector2 aimSpot) {
		Vector2 subtVec = knightPos - archerPos;
		Vector2 streamVelocity = kStream.transform.up.normalized * kStream.speed;							// Velocity of the stream to include in damage calculations
		// Streams locked in battle do not move, so no lead is applied to them.
		if (kStream.mode == KnightStreamModes.BattleStream) {
			streamVelocity = Vector2.zero;
		}
		// Backward streams travel opposite their up vector, so the lead direction is flipped.
		if (kStream.mode == KnightStreamModes.Backward) {
			streamVelocity *= -1;																			// Multiply by -1 to revert back the travel direction
		}

		// Time to hit calculation below is from formula
		// https://answers.unity.com/questions/620728/how-can-i-shoot-a-projectile-to-hit-a-moving-targe.html?page=3&pageSize=5&sort=votes

		float a = Vector2.Dot (streamVelocity, streamVelocity) - (Settings.arrowSpeed * Settings.arrowSpeed);
		float b = 2f * Vector2.Dot (streamVelocity, subtVec);
		float c = Vector2.Dot (subtVec, subtVec);

		// The hit time is the root of a*t^2 + b*t + c = 0, where a is |v|^2 - arrowSpeed^2, so a
		// is negative whenever the stream is slower than the arrow. If the stream were faster, the
		// square root could be NaN.
		float p = -b / (2f * a);
		float q = Mathf.Sqrt ((b * b) - 4f * a * c) / (2f * a);
		float t1 = p - q;
		float t2 = p + q;
		float t;
		// The smaller positive root is taken when both are positive; otherwise t1 is used.
		if (t1 > t2 && t2 > 0) {
			t = t2;
		} else {
			t = t1;
		}
		// Leading the shot: the aim point is where the knight will be after t seconds at the
		// stream velocity.
		aimSpot = knightPos + streamVelocity * t;															// Aimpos is the stream travelled place for t
	}

	public void HitKnight(KnightStream knightStream, int index, int damage, Factions attackerFac) {			// Cutted knight streams that call this method might cause a nullpointer
		if (index < knightStream.knights.Count && knightStream.knights [index].health > 0  
			&& knightStream.mode != KnightStreamModes.Cutted) {										// So avoid the cutted streams check at the end of the battle
			Knight knight = knightStream.knights [index];
			knight.health -= damage;
			if (knight.health <= 0) {
				KillKnight (knightStream, index, attackerFac);
			} else {
				knight.SetupHealthBar ();
				knight.ShowHealthBar (knight.invokeTime);
			}
		}
	}

	public void ArrowHit(Archer archer, KnightStream knightStream, Vector2 hitPos, int damage, Factions attackerFac) {
		// Arrows landing on an empty or friendly stream only release the archer's target.
		if (knightStream.knights.Count == 0 || attackerFac == faction) {							// Skip the process if the stream is already emptied, or if it's a friendly stream
			archer.targetKnight = null;																// Set target knight to null in end to allow archer to control shooting process
			UpdateStreamEnemyArchers (null, archer);
			return;
		}
		// The hit index is estimated from the distance along the stream, then refined so that only
		// living knights within arrowHitRadius (0.45) count.
		int index = Mathf.Clamp (Mathf.RoundToInt (Vector2.Distance (hitPos, (Vector2)knightStream.transform.position) / Settings.knightLength * Settings.scaleFactor), 0, knightStream.knights.Count - 1);
		float firstKnightDist = 10;
		bool firstChecked = false; 
		if (knightStream.knights [index] != null && knightStream.knights [index].health > 0 
			&& Vector2.Distance (hitPos, (Vector2)knightStream.knights [index].transform.position) <= arrowHitRadius) {
			firstKnightDist = Vector2.Distance (hitPos, (Vector2)knightStream.knights [index].transform.position);
			firstChecked = true;
		}
		bool lowStreamIndexUp = true;
		bool highStreamIndexUp = true;
		int closerStreamIndex = index;
		int offset = 1;
		while (lowStreamIndexUp || highStreamIndexUp) {
			if (lowStreamIndexUp && index - offset >= 0) {
				float lowerDist = 
					Vector2.Distance (hitPos, (Vector2)knightStream.knights [index - offset].transform.position);
				if (lowerDist <= arrowHitRadius) {
					if (lowerDist < firstKnightDist || !firstChecked) {
						if (knightStream.knights [index - offset].health > 0) {
							firstKnightDist = lowerDist;
							closerStreamIndex = index - offset;
							firstChecked = true;
						}
					} else {
						lowStreamIndexUp = false;
					}
				} else {
					lowStreamIndexUp = false;
				}
			} else {
				lowStreamIndexUp = false;
			}
			if (highStreamIndexUp && index + offset < knightStream.knights.Count) {
				float upperDist = 
					Vector2.Distance (hitPos, (Vector2)knightStream.knights [index + offset].transform.position);
				if (upperDist <= arrowHitRadius) {
					if (upperDist < firstKnightDist
						|| !firstChecked) {
						if (knightStream.knights [index + offset].health > 0) {
							firstKnightDist = upperDist;
							closerStreamIndex = index + offset;
							firstChecked = true;
						}
					} else {
						highStreamIndexUp = false;
					}
				} else {
					highStreamIndexUp = false;
				}
			} else {
				highStreamIndexUp = false;
			}
			offset++;
		}
		// A miss leaves the archer's target unchanged.
		if (!firstChecked) {
			return;
		}
		Knight knight = knightStream.knights [closerStreamIndex];
		knight.health -= damage;
		if (knight.health <= 0) {
			archer.targetKnight = null;																// Set target knight to null in end to allow archer to control shooting process
			UpdateStreamEnemyArchers (null, archer);
			KillKnight (knightStream, closerStreamIndex, attackerFac);
		} else {
			archer.targetKnight = knight;															// Assign the target knight to archer to control its state in the next update
			UpdateStreamEnemyArchers (knightStream, archer);										// Add this archer to the enemy archers list to use in gradual updates
			if (!knightStream.enemyArchers.Contains (archer)) {
				knightStream.enemyArchers.Add (archer);
				// targetKnightId is set only on first registration. MoveKnightStats decrements it
				// as knights shift toward the front.
				archer.targetKnightId = closerStreamIndex;											// Assign the knight's index to the archer to use while updating the enemy list when a knight from the stream is dead
			}
			knight.SetupHealthBar ();																// Show its health
			knight.ShowHealthBar (knight.invokeTime);
		}
	}

	public void ApplyDamage(Factions attackerFac, int damage) {										// Used for battles, and when an enemy stream reaches toward the castle
		if (faction != attackerFac) {																// First check if it's not a friendly damage
			int knightsLost = 0;
			// healthLeft carries partial damage across hits, so two 1-damage hits on a 2-health
			// knight remove exactly one knight.
			healthLeft -= damage;
			if (healthLeft == 0) {																	// If lost health is 0, then lose a knight and reset it
				knightCount--;
				healthLeft = knightMaxHealth;
				knightsLost = 1;
			} else if (healthLeft < 0) {															// If lost health is less than 0, then lose a knight for each amount of min health that the damage amount infers to (can be knet per 5 health etc.)
																									// So healthleft -3 would mean 2 knights gone, and an a new knight with only 1 health
				damage = -healthLeft;
				// Overflow example with knightMaxHealth 2: healthLeft 1 takes 4 damage and becomes
				// -3. damage becomes 3, knightsLost is 1 + 3/2 = 2, and the next knight keeps
				// 2 - 3 % 2 = 1.
				knightsLost = 1 + Mathf.FloorToInt ((float)damage / (float)knightMaxHealth);
				healthLeft = knightMaxHealth - damage % knightMaxHealth;
				knightCount -= knightsLost;
			}
			// The attacker earns gold per whole knight removed. Damage that only lowers healthLeft
			// pays nothing.
			GameMaster.instance.AddMoney (attackerFac, knightsLost);								// Give the attackers a money for each knight they've killed, meaning knight lost in this castle, not +1 for hitting it
		}
	}

	public void AddArcher() {
		GameObject archerInstance = archerPooler.GetPooledObject ();
		// archers.Count is the next free spawn slot, so at most archerSpawnpoints.Length archers
		// can be placed.
		archerInstance.transform.position = archerSpawnpoints [archers.Count].position;				// 4 different spawnpoints to instantiate archers on
		if (castleTypeIndex == 0) {																		// Filling the empty space on top of the Small Castle sprite with the Archer Sprites (due to the unique sprite shape)
			archerInstance.transform.position -= new Vector3 (0, 0.175f, 0);
		}
		archerInstance.transform.localScale = archerNormalScale * Settings.scaleFactor * Vector3.one;	
		Archer archerScript = archerInstance.GetComponent<Archer> ();
		archerScript.targetKnight = null;
		UpdateStreamEnemyArchers (null, archerScript);
		archerScript.ResetSortOrders ();
		SpriteRenderer[] sprites = archerInstance.GetComponentsInChildren<SpriteRenderer> (true);		// Give the archers their castle's facColors
		foreach (var sprite in sprites) {
			if (sprite.name == "ArcherSide" || sprite.name == "ArcherB") {
				sprite.color = facColors [(int)faction];
			}
		}
		sortOrderHandler.SetupSortingOrder (sprites);													// Apply sorting orders to the archer instance
		archerInstance.SetActive (true);
		archerInstance.SendMessage ("Idle");
		archers.Add (archerScript);
		archerInstance.transform.parent = myTransform;
		upgsPurchased [(int)UpgTypes.ArcherCnt]++;												// Register it to its counter index
		upgCnt++;
		SetupUpgradeInsignia (UpgTypes.ArcherCnt);
		// Each call adds one more repeating UpdateArcher, so n archers give n calls per cycle, one
		// per archer.
		InvokeRepeating ("UpdateArcher", 1f / archerFireRate, 1f / archerFireRate);				// Adjust archer update cycle
	}

	public void UpdateArcherColors () {
		int archerCnt = archers.Count;
		foreach (var archer in archers) {
			archer.targetKnight = null;																
			UpdateStreamEnemyArchers (null, archer);
			archer.transform.parent = null;
			sortOrderHandler.RemoveObjectFromList (archer.gameObject);
			archer.gameObject.SetActive (false);
		}
		// The count is saved first; AddArcher increments the upgrade counters, so they are
		// decremented here to stay unchanged overall.
		archers.Clear();																				// Database of archer instances is cleared and they're deactivated to come back with the loop below but with the correct faction color once they're instantiated again
		CancelInvoke ("UpdateArcher");																	// Don't let any archer update while new bunch is renewing the archer database
		for (int i = 0; i < archerCnt; i++) {
			upgsPurchased [(int)UpgTypes.ArcherCnt]--;												// Doesn't really matter much since we don't want to see it change on the insignia, but for consistency
			upgCnt--;
			AddArcher ();																				// Instantiate new bunch of archers
		}
	}

	public void IncreaseArcherDamage(int amount) {
		archerDamage += amount;
		upgsPurchased [(int)UpgTypes.ArcherDmg]++;
		upgCnt++;
		SetupUpgradeInsignia (UpgTypes.ArcherDmg);
	}

	public void IncreaseArcherRange(float amount) {
		archerRange += amount;
		// The circle grows with range relative to the start. Range 1.4 raised to 2.1 scales the
		// circle to 1.5 times its original size.
		rangeCircle.transform.localScale = archerRange * origCircleScale / origArcherRange * Vector3.one;
		upgsPurchased [(int)UpgTypes.ArcherRng]++;
		upgCnt++;
		SetupUpgradeInsignia (UpgTypes.ArcherRng);
	}

	public void IncreaseArcherFireRate(float amount) {
		archerFireRate += amount;
		upgsPurchased [(int)UpgTypes.ArcherFireR]++;
		upgCnt++;
		SetupUpgradeInsignia (UpgTypes.ArcherFireR);
		CancelInvoke ("UpdateArcher");
		for (int i = 0; i < archers.Count; i++) {
			// Staggered start times of 0.5 s, 1 s, 1.5 s and so on spread the archers' shots
			// instead of firing them together.
			InvokeRepeating ("UpdateArcher", 0.5f + 0.5f * i, 1f / archerFireRate); 				// Start each archer at index * 1/2 sec gap to make it more progressive
		}
	}

	public void IncreaseKnightDamage(int amount) {
		knightDamage += amount;
		upgsPurchased [(int)UpgTypes.KnightDmg]++;
		upgCnt++;
		SetupUpgradeInsignia (UpgTypes.KnightDmg);
	}

	public void IncreaseKnightCount(int amount) {
		maxKnightCount += amount;
		upgsPurchased [(int)UpgTypes.KnightCnt]++;
		upgCnt++;
		// Knight capacity upgrades also move the castle sprite up a type.
		NextCastleType ();
		SetupUpgradeInsignia (UpgTypes.KnightCnt);
	}

	public void IncreaseKnightHealth(int amount) {
		knightMaxHealth += amount;
		upgsPurchased [(int)UpgTypes.KnightHealth]++;
		upgCnt++;
		SetupUpgradeInsignia (UpgTypes.KnightHealth);
	}

	void NextCastleType() {																					// When max knight of a castle is increased, castle type should be enhanced as well
		// At the last type, capacity still increases but the sprite stays the same.
		if (castleTypeIndex < castleTypes.Length - 1) {
			castleTypes [castleTypeIndex].SetActive (false);
			castleTypeIndex++;
			castleTypes [castleTypeIndex].SetActive (true);
			ChangeFlagType ();
			if (castleTypeIndex == 1) {																				// Add each archer a bit above to the castle type index = 1, because the castle shape is a bit shifted there 
				foreach (var item in archers) {
					item.transform.position += new Vector3 (0, 0.175f, 0);
				}
			}
		}
	}

	public void ChangeFlagType() {																				// Choose flag and update it on the castle
		flag = flags [castleTypeIndex];																			// Activate the flag based on the new castle type
		if (transform.Find ("Flag") != null) {																	// Destroy the existing flag before adding new one
			GameObject flagInstance = transform.Find ("Flag").gameObject;
			if (sortOrderHandler != null) {
				sortOrderHandler.RemoveObjectFromList (flagInstance);
			}
			// DestroyImmediate is used so that the new flag can be found by name in the same
			// frame.
			DestroyImmediate (flagInstance);
		}
		flag = Instantiate (flag, transform.position, Quaternion.identity);							// Instantiate the flag on top of the castle
		flag.transform.parent = transform;
		flag.name = "Flag";
		flag.transform.localScale = Vector3.one;
		SpriteRenderer[] sprites = flag.GetComponentsInChildren<SpriteRenderer> (true);							// Apply the correct sprite color based on its faction
		foreach (var sprite in sprites) {
			if (sprite.name != "FlagPole") {
				sprite.color = facColors [(int)faction];
			}
		}
		if (sortOrderHandler != null) {
			sortOrderHandler.SetupSortingOrder (sprites);														// Sort with the correct ordering
		}
		flag.SetActive (true);
	}

	public	void ShowRange() {																					// Show current castle's range
		upgradesOpen = true;
		rangeCircle.SetActive (true);
	}

	public void HideRange() {																					// Hide current castle's range
		upgradesOpen = false;
		rangeCircle.SetActive (false);
	}

	public void ShowNextRange(float upgAmount) {																// Show the range of the castle after a possible upgrade-
		nextRangeCircle.transform.localScale = (archerRange + upgAmount) * origCircleScale / origArcherRange * Vector2.one;
		nextRangeCircle.SetActive (true);
	}

	public void HideNextRange() {																				// Hide the upgraded castle range
		nextRangeCircle.SetActive(false);
	}
}

/*
 * Holds the data for a line of knights sent from castle toward a target, which other components
 * read and set; AddKnight just appends to knights and doesn't check for duplicates.
 */
using UnityEngine;
using System.Collections.Generic;

public class KnightStream : MonoBehaviour {
	
	public Castle castle;
	public Directions direction = Directions.Right;
	public GameObject target;
	public Castle targetCastle;
	public Vector2 targetPos;
	/// <summary>
	/// Knight.Deactivate checks this list to decide its active flag.
	/// </summary>
	public List<Knight> knights = new List<Knight>();
	public KnightStreamModes mode;
	public float targetRadius;
	public bool targetReached;
	public List<Archer> enemyArchers = new List<Archer>();
	public KnightStream enemyStream;
	public Vector2 halfwayPos;
	public Factions faction;
	public Vector2 vectorToHalfway;
	public float lerpStartTime;
	public Vector2 startPos;
	public float lerpDist;
	public float speed;
	public bool pushStream = false;
	
	public void AddKnight(Knight knight) {
		knights.Add(knight);
	}
}

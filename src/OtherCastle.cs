/*
 * Holds one other castle as seen from a castle: its object, its component, the distance to it, and
 * whether it can be walked to or shot at.
 */
using UnityEngine;

public struct OtherCastle {
    public GameObject obj;
    public Castle castle;
    public float distance;
    public bool canWalk, canShoot;
    public OtherCastle(GameObject obj, Castle castle, float distance, bool canWalk, bool canShoot)
    {
        this.obj = obj;
        this.castle = castle;
        this.distance = distance;
        this.canWalk = canWalk;
        this.canShoot = canShoot;
    }
}

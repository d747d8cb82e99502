/*
 * Shows one archer pose at a time by toggling child sprite objects, and plays its shot animation.
 * Shoot picks the pose from an angle in degrees and scales the matching Animator's speed by the
 * fire rate. A private pose method then activates the right children and fires the "Shoot"
 * trigger. Start must run first, since it caches the renderers and animators these methods use.
 */
using UnityEngine;

public class Archer : MonoBehaviour {

	public Knight targetKnight;
    public KnightStream targetKnightstream;
    public int targetKnightId;

    public GameObject shootLeftObj, shootDownObj, archerBack, idleObj, archerSide;

    Animator shootLeftAnimtr, shootDownAnimtr;
    SpriteRenderer shootDownSR, archerBackSR;

    void Start()
    {
        shootDownSR = shootDownObj.GetComponent<SpriteRenderer>();
        archerBackSR = archerBack.GetComponent<SpriteRenderer>();
        
        shootLeftAnimtr = shootLeftObj.GetComponent<Animator>();
        shootDownAnimtr = shootDownObj.GetComponent<Animator>();
    }

    public void ResetSortOrders()
    {
        // Does nothing until Start has cached the renderers, so a call on a not-yet-started archer
        // has no effect.
        if (shootDownSR == null) return;

        shootDownSR.sortingOrder = 1;
        archerBackSR.sortingOrder = 0;

		shootLeftObj.GetComponent<SpriteRenderer>().sortingOrder = 1;
		idleObj.GetComponent<SpriteRenderer>().sortingOrder = 1;
		archerSide.GetComponent<SpriteRenderer>().sortingOrder = 0;

	}

    public void Shoot(float angle, float fireRate)
    {
        // Below 45 shoots up, above 135 shoots down, and 45 to 135 inclusive shoots left; e.g. 30
        // shoots up. A NaN angle matches no branch, so nothing changes.
        if(angle < 45)
        {
            shootDownAnimtr.speed = fireRate;
            ShootUp();
        }
        else if(angle > 135)
        {
            shootDownAnimtr.speed = fireRate;
            ShootDown();
        }
        else if (angle >= 45 && angle <= 135)
        {
            shootLeftAnimtr.speed = fireRate;
            ShootLeft();
        }
    }

    public void Idle()
    {
        archerSide.SetActive(true);
        idleObj.SetActive(true);
        shootLeftObj.SetActive(false);
        shootDownObj.SetActive(false);
        archerBack.SetActive(false);
    }

    void ShootLeft()
    {
        archerSide.SetActive(true);
        idleObj.SetActive(false);
        shootLeftObj.SetActive(true);
        shootDownObj.SetActive(false);
        archerBack.SetActive(false);

        shootLeftAnimtr.SetTrigger("Shoot");
    }

    void ShootDown()
    {
        archerSide.SetActive(true);
        idleObj.SetActive(false);
        shootLeftObj.SetActive(false);
        // Puts the shot sprite one above the back sprite, e.g. back at 0 gives 1.
        shootDownSR.sortingOrder = archerBackSR.sortingOrder + 1;
        shootDownObj.SetActive(true);
        
        archerBack.SetActive(false);
        shootDownAnimtr.SetTrigger("Shoot");
    }

    void ShootUp()
    {
        archerSide.SetActive(false);
        idleObj.SetActive(false);
        shootLeftObj.SetActive(false);
        shootDownObj.SetActive(true);
        // Puts the shot sprite one below the active back sprite, e.g. 0 gives -1, so the back
        // covers it.
        shootDownSR.sortingOrder = archerBackSR.sortingOrder - 1;
        archerBack.SetActive(true);

		shootDownAnimtr.SetTrigger("Shoot");
    }
}

/*
 * Moves a pooled arrow in a straight line to a target point and applies its hit there. Fire stores
 * the start point, target, damage and faction, turns the arrow toward the target and shows it.
 * Update then steps it along its local right axis on each unpaused frame until it has covered the
 * stored distance. On arrival it reports to the target castle, stops, and deactivates itself a
 * second later.
 */
using UnityEngine;

public class Arrow : MonoBehaviour {

	Vector2 startPos, targetPos;
    public Castle targetCastle;
	bool fired = false;
	int damage;
	Factions faction;
    KnightStream knightStream;
    float distance;
    float speed;

    ObjectPooler arrowSoundPooler, arrowSwooshPooler;
    Archer archer;
    Transform myTransform;

    void Start()//after Awake()
	{
        myTransform = transform;
        Transform poolers = GameObject.Find("GameMaster/Poolers").transform;
        arrowSoundPooler = poolers.Find("ArrowSoundPooler").GetComponent<ObjectPooler>();
        arrowSwooshPooler = poolers.Find("ArrowSwooshPooler").GetComponent<ObjectPooler>();
    }

    void OnEnable()
    {
        // Read again on every activation because pooled arrows are reused; the renderer stays
        // hidden until Fire.
        speed = Settings.arrowSpeed;
        GetComponent<Renderer>().enabled = false;
    }

	public void Fire (Vector2 targetPos, KnightStream knightStream, Castle targetCastle, int damage, Factions attackerFac, Archer archer)
	{
		startPos = myTransform.position;
		this.targetPos = targetPos;
		this.targetCastle = targetCastle;
		fired = true;
		this.damage = damage;
		this.faction = attackerFac;
        this.knightStream = knightStream;
        distance = Vector2.Distance(startPos, targetPos);
        GetComponent<Renderer>().enabled = true;
        this.archer = archer;

        if (Settings.soundOn)
        {
            GameObject sound = arrowSwooshPooler.GetPooledObject();
            sound.SetActive(true);
            sound.SendMessage("PlayIt");
        }
		
		Vector2 dif = targetPos - startPos;
		// Vector2.Angle is unsigned (0 to 180), so it is negated for targets to the left. Ninety
		// minus it points local right at the target, e.g. dif (-1,0) gives cW -90 and z 180.
		float cW = Vector2.Angle(Vector2.up, dif);
		if (dif.x < 0)
			cW = -cW;
        
        myTransform.localEulerAngles = new Vector3(0.0f, 0.0f, (90.0f-cW));      
    }

	void DeactivateMe()
	{
		gameObject.SetActive(false);
	}

	void Update ()
	{
		if(!Settings.gamePaused)
		{
			if(fired)
			{
                myTransform.position += myTransform.right * speed * Time.deltaTime;
                // Compares distance travelled, not closeness to the target, so the arrow can pass
                // the target by up to one frame's step.
                if (Vector2.Distance(startPos, myTransform.position) >= distance)
                {
                    if (Settings.soundOn)
                    {
                        GameObject sound = arrowSoundPooler.GetPooledObject();
                        sound.SetActive(true);
                        sound.SendMessage("PlayIt");
                    }
                    // With a knight stream, the castle resolves the hit at the target point;
                    // without one, the castle itself takes the damage.
                    if (knightStream)
                        targetCastle.ArrowHit(archer, knightStream, targetPos, damage, faction);
                    else    
                        targetCastle.ApplyDamage(faction, damage);

                    Invoke("DeactivateMe", 1);
					// Clearing this stops movement and keeps the hit from repeating during the
					// one-second wait.
					fired = false;
				}
			}
		}
	}
}

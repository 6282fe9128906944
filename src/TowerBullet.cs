using UnityEngine;

/// <summary>
/// Flies at the target each frame. If the target is gone, it flies to where the target was last
/// seen and removes itself there. On touching the target it deals twr's dmg to the target's
/// EnemyHp.
/// </summary>
public class TowerBullet : MonoBehaviour
{
    public float Speed; //bullet speed
    public Transform target; //bullet target position
    public GameObject impactParticle; // bullet hit effect
    public Vector3 impactNormal; //used to rotate the impact effect
    private Vector3 lastBulletPosition; //this variable is to keep the last bullet positiong it is for turrets that can destory themself
    public Tower twr; //the turret script which the bullet is coming from we need it to deal the particular turret's damage amount

    /// <summary>
    /// Delay in seconds, 0.05, before the bullet object is destroyed.
    /// </summary>
    float destroyDelay = 0.05f;
   
    // Update is called once per frame
    private void Update()
    {

        if (target) // if target is avaiable
        {
       
            transform.LookAt(target); //rotate the bullet toward the target
            transform.position = Vector3.MoveTowards(transform.position, target.position, Time.deltaTime * Speed); // move to target
            lastBulletPosition = target.transform.position; // keep the last target positiong if it's destroyed
        }
        else // when target destroyed before bullet has arrived it will move to the last target position
        {
            // With no target ever set, lastBulletPosition is still Vector3.zero, so the bullet
            // heads for the world origin.
            transform.position = Vector3.MoveTowards(transform.position, lastBulletPosition, Time.deltaTime * Speed); // move to target

            // MoveTowards lands exactly on the end point once it is within one step, so this
            // equality is reached rather than overshot.
            if (transform.position == lastBulletPosition) // if it's reaches to target position destroy itself
            {
               Destroy(gameObject,destroyDelay);
                if (impactParticle != null)
                {
                    impactParticle = Instantiate(impactParticle, transform.position, Quaternion.FromToRotation(Vector3.up, impactNormal));
                    Destroy(impactParticle, 3f);
                }

            }
        }
    }

    private void OnTriggerEnter(Collider other)
    {

        if (other.gameObject.transform == target) // if bullet hits the target deal damage
        {
            // The target must carry EnemyHp; GetComponent gives null otherwise and the call
            // throws.
            target.GetComponent<EnemyHp>().Dmg(twr.dmg); //this component was required on the target instead of using public gameobject and collect component cus every single turret can hold this compennet even different variatons
            Destroy(gameObject,destroyDelay); // destory this bullet to prevent target destroyed condition with else if(target)
            // Unlike the other branch, the effect spawns at the target's position, not at the
            // bullet's.
            impactParticle = Instantiate(impactParticle, target.transform.position, Quaternion.FromToRotation(Vector3.up, impactNormal)); // holder variable to instantiate the effect in this game object and delete it after wih 3s waith
            impactParticle.transform.parent = target.transform; // assing the impact particle effect to the target so if the target destroyed it will destroy the effect too
            Destroy(impactParticle, 3f); // destroy the particle

        }
    }
}

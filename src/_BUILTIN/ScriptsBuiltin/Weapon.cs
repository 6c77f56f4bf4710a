/*
 * Handles a weapon held by a character. At start it climbs the hierarchy to the owner that carries
 * Ia or MainCharacterControl, picks the left or right attack-hit animator value from the bones it
 * passes, and stops its collider from hitting the owner's own colliders. Melee hits only land
 * while the weapon is selected and that value is above zero, and damage is then routed by the
 * target's tag. Shoot fires one projectile each time the same value rises, which lastAttackHit
 * tracks across calls.
 */
using UnityEngine;

public class Weapon : MonoBehaviour
{

    public enum ProjectileType
    {
        Arrow,
        Bomb,
        Laser
    }

    public ProjectileType projectileType;

    public float damage = 1.0f;
    public float impactPower = 3.0f;
    [HideInInspector]
    public int hitNumber = 1;
    public float range = 30;
    public float speed = 30;

    [HideInInspector]
    public bool selected;

    GameObject topParent;
    string attackHitName;
    Collider[] selfColliders;
    Animator animator;
    float lastAttackHit;
    float attackHit;

    // Use this for initialization
    void Start()
    {
        topParent = gameObject;
        // Stops at the first object with Ia or MainCharacterControl, or past the root, which
        // leaves topParent null. Higher bones overwrite earlier matches, so the match nearest the
        // owner wins.
        while (topParent != null && topParent.GetComponent<Ia>() == null && topParent.GetComponent<MainCharacterControl>() == null)
        {
            if (topParent.name == "hand_r")
                attackHitName = "AttackHitR";
            if (topParent.name == "hand_l" || topParent.name == "lowerArm_l" || topParent.name == "arm_l")
                attackHitName = "AttackHitL";

            topParent = topParent.transform.parent != null ? topParent.transform.parent.gameObject : null;
        }

        if (topParent != null)
        {
            selfColliders = topParent.GetComponentsInChildren<Collider>();
            foreach (Collider c in selfColliders)
                if (c != collider && collider != null)
                    Physics.IgnoreCollision(collider, c);

            animator = topParent.GetComponentInChildren<Animator>();
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (topParent == null)
            return;
        if (Utils.UpperTag(other.gameObject) == Utils.UpperTag(gameObject))  
            return;
        if (other.isTrigger) return;

        if (selected && attackHitName != null && animator.GetFloat(attackHitName) > 0)
        {
            // Turns a negative sum positive: an instance ID of -5000 with hitNumber 1 gives -4999,
            // which becomes 4999.
            int instanceId = this.GetInstanceID() + hitNumber;
            instanceId = instanceId > 0 ? instanceId : -instanceId;
            
            GameObject target = Utils.GetUpperTaggedObject(other.gameObject);

            Debug.Log("weapon " + Utils.GetFullName(gameObject) + " " + Utils.GetFullName(other.gameObject));
            
            Vector3 direction = target.transform.position - topParent.transform.position;
            direction.Normalize();
            
            
            if (target.tag == "Guard")
            {
                Ia ia = Utils.GetGuard(other.gameObject).GetComponent <Ia> ();
                ia.SetDamage(damage, direction * impactPower, instanceId, name);
            }
            else if (target.tag == "Player")
            {
                // The hit is dropped when the collider that was touched belongs to a different
                // object than the tagged player.
                if (target != other.gameObject)
                    return;
                
                MainCharacterControl ia = Utils.GetPlayer(other.gameObject).GetComponent<MainCharacterControl>();
                ia.Damage(damage, direction * impactPower, instanceId, name);
            }
            else if (target.tag == "Breakable")
            {
                target.GetComponent<Breakable>().Damage(damage);
            }
            else if (target.transform.root.name.Contains("Generated") )
            {
                // Hitting geometry under a root whose name contains Generated spawns a sound echo
                // with radius 5 and a hit burst at the weapon's position.
                GameObject echo = Utils.Instantiate(Resources.Load("Prefabs/Utils/SoundEcho"), this.transform.position, Quaternion.identity);
                echo.GetComponent<SoundEcho>().radius = 5.0f;
                Utils.Instantiate("Prefabs/Effects/Particles/hitBurst", transform.position, Quaternion.identity);  
            }

        }
    }

  
    public bool Shoot(Vector3 origin, Vector3 target)
    {
        if (selected && attackHitName != null)
        {
            attackHit = animator.GetFloat(attackHitName);
            // Fires only on the call where the value rises from zero or below to above zero. While
            // it stays above zero, Shoot returns false until the value drops again.
            if (lastAttackHit <= 0.0f && attackHit > 0.0f)
            {
                GameObject projectile = Utils.Instantiate(Resources.Load<GameObject>(projectileType == ProjectileType.Laser ? "Prefabs/Items/laserProjectile" : "Prefabs/Items/arrowRoot"));

                projectile.transform.position = origin;

                Vector3 v0 = (target - projectile.transform.position).normalized;
                projectile.transform.LookAt(projectile.transform.position + v0);
                projectile.GetComponent<Projectile>().v0 = v0 * speed;
                projectile.GetComponent<Projectile>().origin = topParent;
                projectile.GetComponent<Projectile>().range = range;
                lastAttackHit = attackHit;
                return true;
            }
            else
            {
                // Still updated when nothing fires, so the next call can detect the next rise.
                lastAttackHit = attackHit;
                return false;
            }
        }
        else
        {
            return false;
        }
    }
}

/*
 * Moves a projectile each physics step and works out what it hits. FixedUpdate first raycasts
 * ahead along the velocity v0 for the distance covered in this step. On a hit, the projectile is
 * either hidden and destroyed later or, for a magnetic arrow, bounced; effects, a SoundEcho sized
 * by type and damage or triggers follow. Then a projectile that is still visible moves forward.
 * Magnetic arrows fly straight until range, and the others start to fall once past range. Whether
 * the first mesh renderer is enabled serves as the flag for "still flying".
 */
using UnityEngine;

public class Projectile : MonoBehaviour
{

  public enum ProjectileType
  {
    Stone,
    Arrow,
    Bomb,
    Fruit,
    MagneticArrow,
    Max
  };

  /// <summary>
  /// v0 is the current velocity in units per second; reflection and gravity change it in place
  /// during flight.
  /// </summary>
  public Vector3 v0;
  private Vector3 speed;
  /// <summary>
  /// range is the travel distance before the projectile starts to fall, or before a magnetic arrow
  /// vanishes; distance accumulates toward it.
  /// </summary>
  public float range;
  private float distance;
  /// <summary>
  /// origin is the shooter: hits on its own hierarchy are ignored, and a guard origin switches the
  /// raycast to the guard projectile mask.
  /// </summary>
  public GameObject origin;
  public ProjectileType type;
  /// <summary>
  /// Gathered once in Start; FixedUpdate reads element 0, so the hierarchy needs at least one
  /// MeshRenderer.
  /// </summary>
  private MeshRenderer[] meshRenderers;

  void Start()
  {
    meshRenderers = GetComponentsInChildren<MeshRenderer>();
  }

  void FixedUpdate()
  {
    // While paused, both collision checks and movement are skipped.
    if (MasterManager.Get().pause) return;

    RaycastHit hit;

    // The ray covers one step of travel: for example, speed 20 with a 0.02 s step checks 0.4
    // units.
    float raycastDistance = v0.magnitude * Time.deltaTime;

    LayerMask layermask = Utils.projectileMask;
    if( origin != null && Utils.GetGuard(origin) != null )
      layermask = Utils.projectileFromGuardMask;

    // The ray starts 0.2 units behind the projectile so that a surface it already touches is still
    // found; a hidden projectile no longer collides.
    if (meshRenderers[0].enabled && Physics.Raycast(transform.position - v0.normalized * 0.2f, v0, out hit, raycastDistance, layermask))
    {
      if (origin == null || !hit.transform.IsChildOf(origin.transform))
      {
        if (type != ProjectileType.MagneticArrow)
        {
          // All types except the magnetic arrow stop here: renderers are hidden and particle
          // emission is switched off, and the object itself is destroyed 10 seconds later.
          foreach (MeshRenderer mesh in meshRenderers)
            mesh.enabled = false;

          foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>())
            p.enableEmission = false;

          DestroyObject(gameObject, 10.0f);
        }
        else
        {
          // The velocity is mirrored about the surface normal and the model is turned to face the
          // new direction.
          v0 = Vector3.Reflect(v0, hit.normal);
          transform.rotation = Quaternion.LookRotation(v0);
        }

        
          
        
        MouseCameraControl mcm = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<MouseCameraControl>();
        
        GameObject echo;
        // Only a switch with an empty key that reports itself switchable is activated.
        if (hit.transform.parent != null && hit.transform.parent.tag == "Switch")
        {
          Switch s = hit.transform.parent.GetComponent<Switch>();
          if (s.key == string.Empty && s.IsSwitchable())
          {
            s.ActiveSwitch();
          }
        }
        
        // The water case comes before the stone and arrow branches, so stones and arrows that land
        // in water deal no damage; the bomb and fruit blocks below still run.
        if (hit.collider.tag == "Water")
        {
          Utils.Instantiate(Resources.Load("Prefabs/Effects/waterRipples"), hit.point, Quaternion.identity);
          Utils.Instantiate(Resources.Load("Prefabs/Effects/waterSplash"), hit.point, Quaternion.Euler(0, Random.Range(0, 360), 0));

          if (type == ProjectileType.Bomb)
            Utils.Instantiate("Prefabs/Effects/Particles/Water/hugeWaterSplashDroplets", hit.point, Quaternion.identity);
          else
            Utils.Instantiate(Resources.Load("Prefabs/Utils/lightWaterSplashSound"), hit.point, Quaternion.identity);

          echo = Utils.Instantiate(Resources.Load("Prefabs/Utils/SoundEcho"), hit.point, Quaternion.identity);
          // Stones get a 25 echo and arrows a 10 echo; other types keep the radius the prefab
          // sets.
          if (type == ProjectileType.Stone)
            echo.GetComponent<SoundEcho>().radius = 25.0f;
          else if (type == ProjectileType.Arrow)
            echo.GetComponent<SoundEcho>().radius = 10.0f;
        }
        else if (type == ProjectileType.Stone)
        {
          Utils.Instantiate(Resources.Load("Prefabs/Effects/Particles/slingStoneBreak"), hit.point, Quaternion.identity);

          echo = Utils.Instantiate(Resources.Load("Prefabs/Utils/SoundEcho"), hit.point, Quaternion.identity);
          echo.GetComponent<SoundEcho>().radius = 25.0f;

          // echo is reused to hold the guard that was hit; stones pass 0 damage and a vector of
          // length 3 along the flight direction.
          echo = Utils.GetGuard(hit.collider.gameObject);
          if (echo)
          {
            Ia ia = echo.GetComponent<Ia>();
            ia.SetDamage(0, v0.normalized * 3.0f);
          }
          else if (hit.collider.tag == "Breakable")
          {
            hit.collider.GetComponent<Breakable>().Damage(1);
          }
        }
        else if (type == ProjectileType.Arrow)
        {
          Utils.Instantiate(Resources.Load("Prefabs/Effects/Particles/Smoke/zenSmoke"), hit.point, Quaternion.identity);
          Utils.Instantiate(Resources.Load("Prefabs/Utils/punchSound"), hit.point, Quaternion.identity);

          echo = Utils.Instantiate(Resources.Load("Prefabs/Utils/SoundEcho"), hit.point, Quaternion.identity);
          echo.GetComponent<SoundEcho>().radius = 10.0f;


          // Arrows check the player first (1 damage), then guards (5), then breakables (4).
          echo = Utils.GetPlayer(hit.collider.gameObject);
          if (echo)
          {
            MainCharacterControl mcc = echo.GetComponent<MainCharacterControl>();
            mcc.Damage(1, v0.normalized * 7.0f, -1, "arrow");
          }
          else
          {
            echo = Utils.GetGuard(hit.collider.gameObject);
            if (echo)
            {
              Ia ia = echo.GetComponent<Ia>();
              ia.SetDamage(5, v0.normalized * 7.0f);
            }
            else if (hit.collider.tag == "Breakable")
            {
              hit.collider.GetComponent<Breakable>().Damage(4);
            }
          }
        }
        


        // This check is separate from the water case above, so a bomb that lands in water still
        // explodes.
        if (type == ProjectileType.Bomb)
        {
          Debug.Log("Boom");
          // The camera buzz is 0.2 times a factor that Utils derives from the bomb's distance to
          // the camera.
          mcm.SetBuzz(0.2f * Utils.PowerFromDistanceToCam(30, transform.position), 2);
          Utils.Instantiate(Resources.Load("Prefabs/Effects/Particles/Smoke/bombSmoke"), hit.point, Quaternion.identity);
          Utils.Instantiate(Resources.Load("Prefabs/Effects/Particles/Explosion/explosionBurst"), hit.point, Quaternion.identity);
          Utils.Instantiate(Resources.Load("Prefabs/Sounds/bombSound"), hit.point, Quaternion.identity);

          echo = Utils.Instantiate(Resources.Load("Prefabs/Utils/SoundEcho"), hit.point, Quaternion.identity);
          echo.GetComponent<SoundEcho>().radius = 50.0f;

          // Every guard, player or breakable collider on the guard or player layers within 5 units
          // is handled, each with a vector of length 15.
          Collider[] hitColliders = Physics.OverlapSphere(hit.point, 5.0f, (int)Utils.guardMask | (int)Utils.playerMask);


          GameObject ennemy;
          foreach (Collider c in hitColliders)
          {
            if (c.GetComponent<Ia>() != null)
            {
              Debug.Log("heard by " + c.name);
              echo = c.gameObject;
              // The guard hit directly is pushed along the flight direction; other guards are
              // pushed away from the bomb's position.
              if (echo == Utils.GetGuard(hit.collider.gameObject))
              {
                echo.GetComponent<Ia>().SetDamage(20, v0.normalized * 15.0f);
              }
              else
              {
                echo.GetComponent<Ia>().SetDamage(20, (echo.transform.position - transform.position).normalized * 15.0f);
              }
            }
            else if ((ennemy = Utils.GetPlayer(c.gameObject)) != null)
            {
              ennemy.GetComponent<MainCharacterControl>().Damage(1, (ennemy.transform.position - transform.position).normalized * 15.0f, Time.frameCount, "bomb");
            }
            else if (c.tag == "Breakable")
            {
              c.GetComponent<Breakable>().Damage(5);
            }
          }

          
        }
        else if (type == ProjectileType.Fruit)
        {
          Utils.Instantiate(Resources.Load("Prefabs/Effects/Particles/Smoke/bombSmoke"), hit.point, Quaternion.identity);
          echo = Utils.Instantiate(Resources.Load("Prefabs/Utils/SoundEcho"), hit.point, Quaternion.identity);
          echo.GetComponent<SoundEcho>().radius = 10.0f;


          // A fruit cures an ill animal found through an ancestor tagged Animal and pays its
          // reward; otherwise it damages a Boss ancestor.
          GameObject illAnimal = Utils.GetSpecificUpperTaggedObject(hit.collider.gameObject, "Animal");
          if (illAnimal != null && illAnimal.GetComponent<IllAnimal>().isIll)
          {
            illAnimal.GetComponent<IllAnimal>().SetCured();

            int reward = illAnimal.GetComponent<IllAnimal>().reward;
            SaveData.hero.money += reward;
            // ToString("#") prints nothing for 0, and a negative number carries its own minus
            // sign, so only a positive reward shows " +".
            NotificationManager.Get().AddNotif(MasterManager.Get().globalLocalization.GetLine("money") + (reward > 0 ? " +" : " ") + reward.ToString("#"));
          }
          else if ((echo = Utils.GetSpecificUpperTaggedObject(hit.collider.gameObject, "Boss")))
          {
            echo.GetComponent<LavaGuardian>().Damage(hit);
          }
        }
      }
    }


    // Movement runs only while the projectile is visible, so a hidden one stays where it hit.
    if (meshRenderers[0].enabled)
    {
      if (type == ProjectileType.MagneticArrow)
      {
        this.transform.position += v0 * Time.deltaTime;
        // For magnetic arrows, distance counts the full 3D speed; past range the arrow hides
        // itself and leaves an echo of radius 10.
        distance += v0.magnitude * Time.deltaTime;

        if (distance > range)
        {
          foreach (MeshRenderer mesh in meshRenderers)
            mesh.enabled = false;

          foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>())
            p.enableEmission = false;

          DestroyObject(gameObject, 10.0f);

          GameObject echo = Utils.Instantiate(Resources.Load("Prefabs/Utils/SoundEcho"), transform.position, Quaternion.identity);
          echo.GetComponent<SoundEcho>().radius = 10.0f;
          echo.tag = "Untagged";
        }
      }
      else
      {
        float t = 20.0f;
        // Gravity ramps in over 20 units of horizontal travel past range: 10 units past gives half
        // gravity, and 20 or more gives full; the negative value before range is not used.
        float fleche = Mathf.Min((distance - (range)) / t, 1.0f);
        if (distance > range)
        {
          v0 += Physics.gravity * (fleche) * Time.deltaTime;
        }

        // Only horizontal speed adds to distance, so falling alone does not advance the gravity
        // ramp.
        distance += new Vector3(v0.x, 0.0f, v0.z).magnitude * Time.deltaTime;

        this.transform.position += v0 * Time.deltaTime;
      }
    }
  }
}

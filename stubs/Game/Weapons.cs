// Stand-in for the game's weapon, projectile and explosion components (Landfall.TABS).
using UnityEngine;

namespace Landfall.TABS
{
    public class WeaponHandler : MonoBehaviour
    {
        public Weapon rightWeapon;
        public Weapon leftWeapon;
    }

    // A weapon with a projectile prefab is ranged.
    public class Weapon : MonoBehaviour
    {
        public float maxRange = 3f;
        public float cooldown = 1f;
        public bool startCooldown;
        public int projectileAmount = 1;
        public float spread;
        public float recoil;
        public GameObject projectile;
    }

    // On a projectile: the explosion prefab it spawns on impact.
    public class ProjectileHit : MonoBehaviour
    {
        public GameObject explosion;
    }

    public class MoveTransform : MonoBehaviour
    {
    }

    public class RaycastTrail : MonoBehaviour
    {
    }

    public class Holdable : MonoBehaviour
    {
    }

    public class Explosion : MonoBehaviour
    {
        public float damage;
        public float radius;

        // Deals damage once to each living unit whose aim point is within the radius.
        private void Start()
        {
            if (damage <= 0f)
            {
                return;
            }
            foreach (Unit unit in FindObjectsOfType<Unit>())
            {
                DataHandler data = unit.data;
                if (data == null || data.Dead || data.healthHandler == null)
                {
                    continue;
                }
                Transform aim = data.mainRig != null ? data.mainRig.transform : unit.transform;
                if ((aim.position - transform.position).magnitude <= radius)
                {
                    data.healthHandler.TakeDamage(damage, transform.position, null, DamageType.Default);
                }
            }
        }
    }
}

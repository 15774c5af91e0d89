// Stand-in for the modding library's wrappers (TABSSimp): each setter writes into a copied prefab or blueprint.
using Landfall.TABS;
using UnityEngine;

namespace TABSSimp
{
    public class ModWeapon
    {
        public readonly GameObject internalObject;
        private readonly Weapon weapon;

        internal ModWeapon(GameObject prefab)
        {
            internalObject = prefab;
            weapon = prefab.GetComponent<Weapon>();
        }

        public WeaponType Type { get { return weapon.projectile != null ? WeaponType.Ranged : WeaponType.Melee; } }

        // Null for a melee weapon.
        public ModRanged Ranged { get { return Type == WeaponType.Ranged ? new ModRanged(weapon) : null; } }

        public float Cooldown { set { weapon.cooldown = value; } }
        public float AttackRange { set { weapon.maxRange = value; } }
        public bool StartCooldown { set { weapon.startCooldown = value; } }
    }

    public class ModRanged
    {
        private readonly Weapon weapon;

        internal ModRanged(Weapon weapon)
        {
            this.weapon = weapon;
        }

        public ModProjectile Projectile { get { return new ModProjectile(weapon.projectile); } }

        public int ProjectileAmount { set { weapon.projectileAmount = value; } }
        public float Spread { set { weapon.spread = value; } }
        public float Recoil { set { weapon.recoil = value; } }
    }

    public class ModProjectile
    {
        public readonly GameObject internalObject;

        internal ModProjectile(GameObject prefab)
        {
            internalObject = prefab;
        }

        public float Size { set { internalObject.transform.localScale = Vector3.one * value; } }

        // The projectile's own explosion prefab, or null when it has none.
        public ModExplosion Explosion
        {
            get
            {
                ProjectileHit hit = internalObject.GetComponent<ProjectileHit>();
                return hit != null && hit.explosion != null ? new ModExplosion(hit.explosion) : null;
            }
        }
    }

    public class ModExplosion
    {
        public readonly GameObject internalObject;

        internal ModExplosion(GameObject prefab)
        {
            internalObject = prefab;
        }

        public float Radius { set { internalObject.GetComponentInChildren<Explosion>(true).radius = value; } }
    }

    public class ModUnit
    {
        public readonly UnitBlueprint internalObject;

        internal ModUnit(UnitBlueprint blueprint)
        {
            internalObject = blueprint;
        }

        public float Health { set { internalObject.health = value; } }
        public int Cost { set { internalObject.cost = value; } }
        public float Mass { set { internalObject.mass = value; } }
        public float Speed { set { internalObject.speed = value; } }
        public Texture2D Icon { set { internalObject.icon = value; } }
        public ModWeapon RightWeapon { set { internalObject.rightWeapon = value != null ? value.internalObject : null; } }
    }
}

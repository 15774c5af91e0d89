// Stand-in for the game's unit types (Landfall.TABS): the unit, its data and health, teams and blueprints.
using UnityEngine;

namespace Landfall.TABS
{
    public enum Team
    {
        Red,
        Blue
    }

    public enum DamageType
    {
        Default
    }

    // The unit's name as the game shows it.
    public class Entity
    {
        public string Name;
    }

    // What a unit is made of; GameContent.Spawn builds units from it.
    public class UnitBlueprint
    {
        public Entity Entity = new Entity();
        public float health = 100f;
        public int cost = 100;
        public float mass = 1f;
        public float speed = 1f;
        public Texture2D icon;
        // Weapon prefab copied into each spawned unit.
        public GameObject rightWeapon;
        // Inactive prefab holding the unit's model parts.
        public GameObject model;

        // A copy under another name, sharing the weapon and model prefabs.
        public UnitBlueprint Copy(string name)
        {
            UnitBlueprint copy = (UnitBlueprint)MemberwiseClone();
            copy.Entity = new Entity { Name = name };
            return copy;
        }
    }

    // On the unit's root object.
    public class Unit : MonoBehaviour
    {
        public DataHandler data;
        public UnitBlueprint unitBlueprint;
        public Team Team;
    }

    // On the unit's root object.
    public class DataHandler : MonoBehaviour
    {
        public bool Dead;
        public float health;
        public HealthHandler healthHandler;
        public Rigidbody mainRig;
        // The rig the unit's own weapons aim at.
        public Rigidbody targetMainRig;
    }

    public class HealthHandler : MonoBehaviour
    {
        public DataHandler data;

        // A dead unit takes no more damage.
        public void TakeDamage(float damage, Vector3 point, Unit damager, DamageType type)
        {
            if (data == null || data.Dead)
            {
                return;
            }
            data.health -= damage;
            if (data.health <= 0f)
            {
                data.Dead = true;
            }
        }
    }
}

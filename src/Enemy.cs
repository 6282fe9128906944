/*
 * Holds one public damage value; the sample scene gives this component to the enemy bullet.
 */
using UnityEngine;

public class Enemy : MonoBehaviour
{
    public int Creature_Damage;
}

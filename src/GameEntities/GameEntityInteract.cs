/*
 * Entity subclass that adds no members of its own beyond GameEntity.
 */
using DamageNumbersPro;
using Enums;
using UnityEngine;

namespace GameEntities
{
    public class GameEntityInteract : GameEntity
    {
     
    }
}

/*
 * Unity component that holds one public integer field, dmg.
 */
using UnityEngine;

public class Tower : MonoBehaviour
{
    public int dmg;
}

/*
 * Tracks castle hit points: Dmg_2 subtracts damage, and at zero or below Update retags the object
 * and destroys it.
 */
using UnityEngine;

public class TowerHP : MonoBehaviour
{
    public int CastleHp = 20;

    public void Dmg_2(int DMG_2count)
    {

        CastleHp -= DMG_2count;
    }
    void Update()
    {
        if(CastleHp <= 0)
        {

            gameObject.tag = "Castle_Destroyed";
            Destroy(gameObject);
        }
    }
}

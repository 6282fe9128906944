/*
 * Tracks enemy hit points: Dmg subtracts damage, and once they reach zero or below, Update tags
 * the object "Dead".
 */
using UnityEngine;

public class EnemyHp : MonoBehaviour
{
    public int EnemyHP = 30;

    public void Dmg(int DMGcount)
    {

        EnemyHP -= DMGcount;
    }
    void Update()
    {
        if(EnemyHP <= 0)
        {

            gameObject.tag = "Dead";
        }
    }
}

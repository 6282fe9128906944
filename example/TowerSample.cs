// "TowerSample", a small scene for the tower-defence components (TowerBullet, EnemyBullet, TowerHP and EnemyHp,
// with Tower and Enemy): a tower and an enemy from their prefabs in Assets/TowerSample/, one bullet each way aimed
// at the other side, and beside each a text the scene sets each frame from the component: each side's hit points
// and tag, each bullet's position. Started with `dotnet run --project example -- TowerSample`.
using System;
using TMPro;
using UnityEngine;
using Object = UnityEngine.Object;
using static Example.SceneBuilder;

namespace Example
{
    static class TowerSample
    {
        public static void Build()
        {
            var camera = Root("Main Camera", typeof(Camera));
            camera.tag = "MainCamera";
            camera.SetActive(true);

            var tower = Place("Tower", new Vector3(-5f, 0f, 0f));
            var enemy = Place("Enemy", new Vector3(5f, 0f, 0f));
            var towerBullet = Get<TowerBullet>(Place("TowerBullet", new Vector3(-4f, 0f, 0f)));
            towerBullet.target = enemy.transform;
            towerBullet.twr = Get<Tower>(tower);
            var enemyBullet = Get<EnemyBullet>(Place("EnemyBullet", new Vector3(4f, 0f, 0f)));
            enemyBullet.target = tower.transform;
            enemyBullet.twr = Get<Enemy>(enemy);

            var castle = Get<TowerHP>(tower);
            var creature = Get<EnemyHp>(enemy);
            Label(tower, () => $"HP {castle.CastleHp}, {tower.tag}");
            Label(enemy, () => $"HP {creature.EnemyHP}, {enemy.tag}");
            Label(towerBullet.gameObject, () => $"at {towerBullet.transform.position}");
            Label(enemyBullet.gameObject, () => $"at {enemyBullet.transform.position}");
        }

        static GameObject Place(string prefab, Vector3 position)
        {
            var go = Object.Instantiate(UnityStandIn.Assets.Load<GameObject>($"Assets/TowerSample/{prefab}.json"), position, Quaternion.identity);
            go.name = prefab;
            return go;
        }

        static void Label(GameObject owner, Func<string> show)
        {
            var label = new GameObject("Label", typeof(TextMeshPro), typeof(Readout));
            label.transform.SetParent(owner.transform, false);
            Get<Readout>(label).Show = show;
        }
    }

    // The text beside an object, set after each frame's updates from the component it shows.
    sealed class Readout : MonoBehaviour
    {
        public Func<string> Show;

        void LateUpdate() => GetComponent<TMP_Text>().text = Show();
    }
}

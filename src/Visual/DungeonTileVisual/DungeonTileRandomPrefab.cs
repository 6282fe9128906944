/*
 * Spawns one prefab picked at random from the list as a child at a local offset, and can give this
 * object a random rotation.
 */
using Helpers;
using UnityEngine;
using System.Collections.Generic;

namespace Visual.DungeonTileVisual
{
    public class DungeonTileRandomPrefab : DungeonTileElementBuilder
    {
        [SerializeField] private List<GameObject> _prefabList;
        [SerializeField] private Vector3 _offset;
        [SerializeField] private bool _randomRotation;

        private GameObject _tileObject;

        public override void Build()
        {
            // Random.Range with integers excludes the maximum, so any index from 0 to Count - 1
            // can be picked.
            var prefab = _prefabList[Random.Range(0, _prefabList.Count)];
            // Each Build call adds another instance; the field keeps only the latest.
            _tileObject = Instantiate(prefab, transform);
            _tileObject.transform.localPosition = _offset;

            if (_randomRotation)
                transform.rotation = RotationHelper.RandomRotationQuaternion();
        }
    }
}

/*
 * Draws the run's objectives as a column of widgets. The column is rebuilt from the objective
 * system on game start and at each next dungeon level, and cleared on game end. Visible success
 * conditions come first, then visible ordinary objectives. Each row sits one prefab height below
 * the last, at the reference transform's x. Every created widget is kept in a list so ClearWidget
 * can destroy them all before the next rebuild.
 */
using System.Collections.Generic;
using System.Linq;
using Events;
using UI;
using UnityEngine;
namespace Managers
{
    public class GameObjectiveWidgetManager : MonoBehaviour
    {
        [SerializeField]
        public GameObject _objectiveWidgetPrefab;
        [Tooltip("The row of a run's success condition: a variant of the objective widget with its own icon, colour and tooltip, and the same height. Left empty, success conditions are shown with the objective widget.")]
        [SerializeField]
        public GameObject _successConditionWidgetPrefab;
        [SerializeField]
        public RectTransform _positionReference;
        /// <summary>
        /// This is the height of one row, taken from the objective prefab. Rows from both prefabs
        /// use this spacing.
        /// </summary>
        private float _ySize;
        private List<GameObjectiveWidget> _gameObjectiveWidgetList;

        private void Awake()
        {
            GameEventDispatcher.OnGameStart += OnGameStart;
            GameEventDispatcher.OnDungeonNextLevelStart += OnDungeonNextLevelStart;
            GameEventDispatcher.OnGameEnd += OnGameEnd;

            // Awake runs before any Start, so the handlers are attached early. The row height
            // requires the objective prefab to be assigned here.
            _ySize = _objectiveWidgetPrefab.GetComponent<RectTransform>().sizeDelta.y;
            _gameObjectiveWidgetList = new List<GameObjectiveWidget>();
        }

        private void OnDestroy()
        {
            GameEventDispatcher.OnGameStart -= OnGameStart;
            GameEventDispatcher.OnDungeonNextLevelStart -= OnDungeonNextLevelStart;
            GameEventDispatcher.OnGameEnd -= OnGameEnd;
        }


        public void OnGameStart(GameStartEvent eventData)
        {
            ClearWidget();
            PopulateWidget();
        }

        public void OnDungeonNextLevelStart(DungeonNextLevelStartEvent eventData)
        {
            ClearWidget();
            PopulateWidget();
        }

        public void OnGameEnd(GameEndEvent eventData)
        {
            ClearWidget();
        }

        private void PopulateWidget()
        {
            // Row counter shared by both loops. Starting at -1 gives the first row y = ySize, the
            // second y = 0 and the third y = -ySize, so the rows run downward.
            int position = -1;

            // Success conditions take the top rows, so the target the run is being judged
            // against and the objectives held along the way read as two visibly different
            // things.
            GlobalManager.GameObjectiveSystem.GetSuccessConditionList()
                .Where(o => !o.Invisible)
                .ToList()
                .ForEach(successCondition =>
                {
                    GameObject prefab = _objectiveWidgetPrefab;
                    // Without the dedicated prefab, success conditions fall back to the objective
                    // prefab and a warning is logged for each one.
                    if (_successConditionWidgetPrefab != null)
                    {
                        prefab = _successConditionWidgetPrefab;
                    }
                    else
                    {
                        Debug.LogWarning("GameObjectiveWidgetManager: no success condition widget prefab assigned - success conditions are shown as ordinary objectives. Run Tools/Claude/Success Conditions/Rebuild Scene Objects.", this);
                    }

                    var objectiveWidget = Instantiate(prefab, transform).GetComponent<GameObjectiveWidget>();
                    // x follows the reference transform, and y comes from the row counter times
                    // the row height.
                    objectiveWidget.transform.localPosition = new Vector3(_positionReference.localPosition.x, (-position) * _ySize, 0);
                    objectiveWidget.SetupByGameObjective(successCondition, successCondition: true);
                    _gameObjectiveWidgetList.Add(objectiveWidget);
                    // The counter is not reset between the loops, so ordinary objectives continue
                    // below the success conditions.
                    position += 1;
                });

            GlobalManager.GameObjectiveSystem.GetObjectiveList()
                .Where(o => !o.Invisible)
                .ToList()
                .ForEach(objective =>
                {
                    var objectiveWidget = Instantiate(_objectiveWidgetPrefab, transform).GetComponent<GameObjectiveWidget>();
                    objectiveWidget.transform.localPosition = new Vector3(_positionReference.localPosition.x, (-position) * _ySize, 0);
                    objectiveWidget.SetupByGameObjective(objective, successCondition: false);
                    _gameObjectiveWidgetList.Add(objectiveWidget);
                    position += 1;
                });
        }

        private void ClearWidget()
        {
            // Deactivating first hides the widget at once, because Destroy only takes effect at
            // the end of the frame.
            _gameObjectiveWidgetList.ForEach(objectiveWidget =>
            {
                objectiveWidget.gameObject.SetActive(false);
                Destroy(objectiveWidget.gameObject);
            });
            // Emptying the list keeps the next ClearWidget from touching widgets that are already
            // destroyed.
            _gameObjectiveWidgetList.Clear();
        }
    }
}

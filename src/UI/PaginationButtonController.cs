/*
 * Enables and disables page-navigation buttons to match a pagination source set in the Inspector.
 * Awake casts the source to IPaginationController once. While the component is enabled, each page
 * change makes the previous buttons interactable except on the first page, and the next buttons
 * except on the last.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class PaginationButtonController : MonoBehaviour
    {
        [Header("Pagination Source")]
        [SerializeField] private MonoBehaviour _paginationSource;

        [Header("Buttons")]
        [SerializeField] private List<Button> _previousPageButtons;
        [SerializeField] private List<Button> _nextPageButtons;

        private IPaginationController _paginationController;

        private void Awake()
        {
            _paginationController = _paginationSource as IPaginationController;
            // After a failed cast, OnEnable and OnDisable return early, so the buttons keep
            // whatever state they had.
            if (_paginationController == null)
            {
                Debug.LogError($"PaginationButtonController: '{_paginationSource}' does not implement IPaginationController.", this);
            }
        }

        private void OnEnable()
        {
            if (_paginationController == null)
            {
                return;
            }

            _paginationController.OnPageChanged += RefreshButtons;
            RefreshButtons();
        }

        private void OnDisable()
        {
            if (_paginationController == null)
            {
                return;
            }

            _paginationController.OnPageChanged -= RefreshButtons;
        }

        private void RefreshButtons()
        {
            bool isFirstPage = _paginationController.CurrentPage <= 0;
            // With 3 pages, index 2 is the last. With 0 pages, index 0 counts as both first and
            // last, so both sets are disabled.
            bool isLastPage = _paginationController.CurrentPage >= _paginationController.TotalPages - 1;

            SetButtonsInteractable(_previousPageButtons, !isFirstPage);
            SetButtonsInteractable(_nextPageButtons, !isLastPage);
        }

        private static void SetButtonsInteractable(List<Button> buttons, bool interactable)
        {
            foreach (Button button in buttons)
            {
                if (button != null)
                {
                    button.interactable = interactable;
                }
            }
        }
    }
}

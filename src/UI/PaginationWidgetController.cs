/*
 * Shows the localized word for page followed by current/total, for a pagination source found on
 * another GameObject. The controller is looked up on the first enable and then cached. While
 * enabled, the label is rewritten on each page change.
 */
using Managers;
using TMPro;
using UnityEngine;

namespace UI
{
    public class PaginationWidgetController : MonoBehaviour
    {
        [SerializeField] private GameObject _paginationControllerComponent;
        [SerializeField] private TMP_Text _pageText;

        private IPaginationController _paginationController;

        private void LoadController()
        {
            // Cached after the first success. A failed lookup stays null and is retried on the
            // next enable.
            if (_paginationController != null)
                return;

            _paginationController = _paginationControllerComponent.GetComponent<IPaginationController>();

            if (_paginationController == null)
            {
                Debug.LogError($"PaginationWidgetController: '{_paginationControllerComponent}' does not implement IPaginationController.", this);
            }

        }

        private void OnEnable()
        {
            LoadController();

            if (_paginationController == null)
            {
                return;
            }

            _paginationController.OnPageChanged += UpdatePageText;
            UpdatePageText();
        }

        private void OnDisable()
        {
            if (_paginationController == null)
            {
                return;
            }

            _paginationController.OnPageChanged -= UpdatePageText;
        }

        private void UpdatePageText()
        {
            if (_pageText == null)
            {
                return;
            }

            int totalPages = Mathf.Max(0, _paginationController.TotalPages);
            // The zero-based index becomes one-based and is clamped into range. For example, index
            // 4 with 3 pages shows 3/3, and with no pages the label reads 0/0.
            int currentPage = totalPages == 0 ? 0 : Mathf.Clamp(_paginationController.CurrentPage + 1, 1, totalPages);

            // Fetched on every update, so a language change shows up at the next page change or
            // re-enable.
            string pageWord = GlobalManager.LocalizationManager.GetLocalizedStringOrDefault("ui_page", 0);
            _pageText.text = $"{pageWord} {currentPage}/{totalPages}";
        }
    }
}

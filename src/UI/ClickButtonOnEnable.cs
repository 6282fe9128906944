/*
 * Each enable schedules a click on this object's Button 0.1 s later, and CancelPendingClick drops
 * any click that is still scheduled.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
  public class ClickButtonOnEnable : MonoBehaviour
  {
    private void OnEnable()
    {
      Invoke(nameof(InvokeButtonClick), 0.1f); // Delay to prevent hidden button click on hidden menu
      
    }

    public void CancelPendingClick()
    {
      CancelInvoke(nameof(InvokeButtonClick));
    }

    public void InvokeButtonClick()
    {

      // If there is no Button on this same object, only a warning is logged.
      if (TryGetComponent<Button>(out var button))
      {
        button.onClick.Invoke();
      }
      else
      {
        Debug.LogWarning("No Button component found on this GameObject. Cannot invoke click on enable.");
      }
    }
  }
}

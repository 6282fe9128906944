/*
 * Deactivates its object when the nearest EncounterController on itself or a parent terminates. If
 * no controller is found, it logs a warning and deactivates at once.
 */
using Encounters;
using Enums;
using UnityEngine;

namespace Utils
{
  public class LinkToEncounterPresence : MonoBehaviour
  {
    private EncounterController _encounterController;
    
    // Start is called before the first frame update
    private void Start()
    {
      _encounterController = GetComponentInParent<EncounterController>();

      if (_encounterController == null)
      {
        Debug.LogWarning("LinkToEncounterPresence: No encounter controller found in parent.");
        gameObject.SetActive(false);
      }
      else
      {
        _encounterController.OnTerminate += OnEncounterTerminate;
      }
    }

    private void OnDestroy()
    {
      if (_encounterController != null)
      {
        _encounterController.OnTerminate -= OnEncounterTerminate;
      }
    }

    private void OnEncounterTerminate(EncounterController encounterController, EncounterOutcome a)
    {
      encounterController.OnTerminate -= OnEncounterTerminate;
      // The handler unsubscribes first, and `this != null` uses Unity's destroyed-object check, so
      // a destroyed component never reaches its game object.
      if (this != null && gameObject.activeSelf)
      {
        gameObject.SetActive(false);
      }
    }
  }
}

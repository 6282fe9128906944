// Stand-in for the DamageNumbersPro package (closed source; follows what the project calls): Spawn clones the prefab with its text
// (drawn by the prefab's TextMeshPro, when it has one), FadeOut destroys it shortly after, ClearActive destroys the live ones.
using System.Collections.Generic;
using UnityEngine;

namespace DamageNumbersPro
{
    public enum DNPType { Normal }

    public class DamageNumber : MonoBehaviour
    {
        const float FadeSeconds = 0.3f;
        static readonly List<DamageNumber> s_Active = new List<DamageNumber>();

        [SerializeField] string m_text;
        [SerializeField] Color m_color = Color.white;
        // Seconds before a spawned number fades by itself; 0 keeps it until FadeOut or ClearActive.
        [SerializeField] float m_lifetime;
        public Transform followedTarget;

        public DamageNumber Spawn(Vector3 newPosition, string newText) =>
            Spawned(Instantiate(this, newPosition, Quaternion.identity), newText);

        public DamageNumber SpawnGUI(RectTransform rectParent, Vector2 anchoredPosition, string newText)
        {
            var number = Instantiate(this, rectParent, false);
            if (number.transform is RectTransform rect) rect.anchoredPosition = anchoredPosition;
            return Spawned(number, newText);
        }

        static DamageNumber Spawned(DamageNumber number, string text)
        {
            number.m_text = text;
            var label = number.GetComponentInChildren<TMPro.TMP_Text>(true);
            if (label != null) label.text = text;
            s_Active.Add(number);
            if (number.m_lifetime > 0f) Destroy(number.gameObject, number.m_lifetime + FadeSeconds);
            return number;
        }

        public void SetColor(Color newColor) => m_color = newColor;

        public void FadeOut() => Destroy(gameObject, FadeSeconds);

        public static void ClearActive(DNPType type)
        {
            foreach (var number in s_Active)
            {
                if (number != null) Destroy(number.gameObject);
            }
            s_Active.Clear();
        }
    }
}

using System.Text;
using TMPro;
using UnityEngine;

namespace Cards.Upgrades
{
    // The level a card carries, drawn on its card face beside its name.
    //
    // The base card is level zero and displays no roman numeral at all; level one
    // shows II, as the base card counts as the first.
    public static class CardUpgradeMark
    {
        // The numeral for the card's level: empty for the base card.
        public static string Text(int level)
        {
            // Level 1 gives "II" and level 3 gives "IV"; level 0 and negatives give the empty
            // string.
            return level < 1 ? string.Empty : ToRoman(level + 1);
        }

        // Fills the element with the card's level numeral, hiding it while the card
        // is still the base card.
        public static void Show(TMP_Text mark, CardDefinition definition)
        {
            if (mark == null)
                return;

            // A missing definition shows as the base card, hiding the mark.
            var text = Text(definition != null ? definition.ResolvedLevel : 0);
            mark.text = text;
            // An empty numeral hides the element instead of showing a blank.
            mark.gameObject.SetActive(text.Length > 0);
        }

        // Standard roman numerals with subtractive pairs; empty for zero or less.
        public static string ToRoman(int number)
        {
            if (number <= 0)
                return string.Empty;

            // Values run from largest to smallest, and each subtractive pair sits before the
            // smaller single numeral, which is what makes 4 come out as IV, not IIII.
            int[] values = { 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };
            string[] numerals = { "M", "CM", "D", "CD", "C", "XC", "L", "XL", "X", "IX", "V", "IV", "I" };
            var builder = new StringBuilder();
            for (var i = 0; i < values.Length; i++)
            {
                while (number >= values[i])
                {
                    number -= values[i];
                    builder.Append(numerals[i]);
                }
            }

            return builder.ToString();
        }
    }
}

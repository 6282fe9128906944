/*
 * Carries one name and integer value that the composer sets as a localization global variable
 * before text lookup.
 */
namespace Cards
{
    public readonly struct CardDescriptionVariable
    {
        private readonly string _name;
        private readonly int _value;

        public string Name => _name;
        public int Value => _value;

        public CardDescriptionVariable(string name, int value)
        {
            _name = name;
            _value = value;
        }
    }
}

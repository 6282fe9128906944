namespace Helpers
{
    /// <summary>
    /// Unity layer names and helpers for card objects. Layer indices are read from
    /// the project's layer names at runtime and cached.
    /// </summary>
    public static class LayerHelper
    {
        public const string CardsLayerName = "Cards";

        public const string CardTableLayerName = "CardTable";

        /// <summary>
        /// Layer index for <see cref="CardsLayerName"/>, looked up once.
        /// </summary>
        public static int CardsLayer
        {
            get
            {
                // MinValue marks a layer that has not been looked up. NameToLayer returns -1 for
                // an unknown name, and that -1 is cached as well.
                if (_cardsLayer == int.MinValue)
                {
                    _cardsLayer = UnityEngine.LayerMask.NameToLayer(CardsLayerName);
                }
                return _cardsLayer;
            }
        }

        /// <summary>
        /// Layer index for <see cref="CardTableLayerName"/>, looked up once.
        /// </summary>
        public static int CardTableLayer
        {
            get
            {
                if (_cardTableLayer == int.MinValue)
                {
                    _cardTableLayer = UnityEngine.LayerMask.NameToLayer(CardTableLayerName);
                }
                return _cardTableLayer;
            }
        }

        /// <summary>
        /// True when the layer is either the cards layer or the card table layer.
        /// </summary>
        public static bool IsCardTableSide(int layer)
        {
            // The check against zero keeps an unknown layer (-1) from matching when both names are
            // missing from the project.
            return layer >= 0
                && (layer == CardsLayer || layer == CardTableLayer);
        }

        public static bool IsCardTableSide(UnityEngine.GameObject gameObject)
        {
            // Unity's null check also treats a destroyed object as absent.
            return gameObject != null
                && IsCardTableSide(gameObject.layer);
        }

        /// <summary>
        /// Sets `gameObject` and every descendant to exactly `layer`.
        /// Does nothing for a null object or a negative layer.
        /// </summary>
        public static void SetLayerRecursively(this UnityEngine.GameObject gameObject, int layer)
        {
            if (gameObject == null || layer < 0)
            {
                // A negative layer covers the -1 from an unknown layer name, so objects keep their
                // layers.
                return;
            }

            gameObject.layer = layer;

            UnityEngine.Transform transform = gameObject.transform;
            for (int i = 0; i < transform.childCount; i++)
            {
                // Depth first over the whole hierarchy, inactive children included.
                SetLayerRecursively(transform.GetChild(i).gameObject, layer);
            }
        }

        /// <summary>
        /// Convenience wrapper: move a card (and all its children) to the
        /// card table layer. Equivalently `SetLayerRecursively(gameObject, CardTableLayer)`.
        /// </summary>
        public static void MoveToCardTable(UnityEngine.GameObject gameObject)
        {
            SetLayerRecursively(gameObject, CardTableLayer);
        }

        private static int _cardsLayer = int.MinValue;

        private static int _cardTableLayer = int.MinValue;
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using Cards;
using Cards.Shelves;
using Cards.Upgrades;
using UnityEngine;

[CreateAssetMenu(menuName = "DcgAssets/Card Database")]
public class CardDatabase : ScriptableObject
{
	// Library shelf definitions are assets under a Resources folder named after this constant. The
	// card-to-shelf mapping is derived from the card lists of those shelves.
	private const string ShelfResourcesFolder = "LibraryShelves";

	/// <summary>
	/// Only cards with a non-None id are kept here, and only the first prefab seen for each id.
	/// </summary>
	private Dictionary<Enums.CardId, CardDefinition> _index;
	private Dictionary<Enums.HeroId, List<CardDefinition>> _byHero;

	private List<LibraryShelfDefinition> _shelves;
	private Dictionary<Enums.LibraryShelfId, LibraryShelfDefinition> _shelfById;
	private Dictionary<Enums.LibraryShelfId, List<CardDefinition>> _cardsByShelf;
	private Dictionary<Enums.CardId, LibraryShelfDefinition> _shelfByCard;

	public void Init()
	{
		_index = new Dictionary<Enums.CardId, CardDefinition>();
		// GetPrefab and GetAllCardIds read this index without a null check, so they need Init to
		// have run. Calling Init again rebuilds every index from scratch.
		GameObject[] prefabs = Resources.LoadAll<GameObject>("Cards/HeroCardDefinitions");
		foreach (GameObject prefab in prefabs)
		{
			if (prefab.TryGetComponent(out CardDefinition def))
			{
				// Cards left at None are skipped without a log entry.
				if (def.CardId != Enums.CardId.NONE)
				{
					if (_index.ContainsKey(def.CardId))
					{
						Debug.LogError($"CardDatabase : Duplicate card id {def.CardId} found in prefab {prefab.name}. This will cause issues when trying to retrieve card definitions.");
					}
					else
					{
						_index[def.CardId] = def;
					}
				}
			}
			else { Debug.LogError($"CardDatabase : Card prefab {prefab.name} does not have a CardDefinition component"); }
		}

		// BuildShelfIndexes resolves cards through GetPrefab, so it must run after the index above
		// is filled.
		BuildHeroIndex();
		BuildShelfIndexes();

		Debug.Log($"CardDatabase : Loaded {_index.Count} card definitions out of {prefabs.Length} prefabs, and {_shelves.Count} library shelves");
	}

	// The base prefab for a card, without any level applied.
	public CardDefinition GetPrefab(Enums.CardId cardId)
	{
		// Null for an id no loaded prefab carries, including None.
		_index.TryGetValue(cardId, out CardDefinition def);
		return def;
	}

	// The same card at a specific level, as resolved by CardUpgradeResolver from the base prefab.
	public CardDefinition GetResolved(Enums.CardId cardId, int level) => CardUpgradeResolver.Resolve(GetPrefab(cardId), level);

	private void BuildHeroIndex()
	{
		_byHero = new Dictionary<Enums.HeroId, List<CardDefinition>>();

		// Sort cards by their CardId for consistent ordering.
		List<CardDefinition> cards = new List<CardDefinition>(_index.Values);
		cards.Sort((a, b) => a.CardId.CompareTo(b.CardId));
		foreach (CardDefinition card in cards)
		{
			if (!_byHero.TryGetValue(card.HeroId, out List<CardDefinition> list))
			{
				// Only heroes owning at least one card get a list; others fall back to the empty
				// array in GetCardsByHero.
				_byHero[card.HeroId] = list = new List<CardDefinition>();
			}
			list.Add(card);
		}
	}

	// Loads every library shelf asset and works out, per shelf and per card, which shelf owns it. A card
	// listed by more than one shelf belongs to the first one in shelf-id order, and the conflict is reported.
	private void BuildShelfIndexes()
	{
		_shelves = new List<LibraryShelfDefinition>();
		_shelfById = new Dictionary<Enums.LibraryShelfId, LibraryShelfDefinition>();
		_cardsByShelf = new Dictionary<Enums.LibraryShelfId, List<CardDefinition>>();
		_shelfByCard = new Dictionary<Enums.CardId, LibraryShelfDefinition>();

		foreach (LibraryShelfDefinition shelf in Resources.LoadAll<LibraryShelfDefinition>(ShelfResourcesFolder))
		{
			if (shelf.Id == Enums.LibraryShelfId.NONE)
			{
				Debug.LogError($"CardDatabase : Library shelf '{shelf.name}' has no id and was skipped.", shelf);
				continue;
			}

			if (_shelfById.TryGetValue(shelf.Id, out LibraryShelfDefinition existing))
			{
				Debug.LogError($"CardDatabase : Library shelves '{existing.name}' and '{shelf.name}' share the id {shelf.Id}; only '{existing.name}' is used.", shelf);
				continue;
			}

			_shelfById[shelf.Id] = shelf;
			_shelves.Add(shelf);
		}

		// Enum-declaration order.
		_shelves.Sort((a, b) => a.Id.CompareTo(b.Id));

		// Walking shelves in sorted order is what makes the lowest shelf id win a card that
		// several shelves list.
		foreach (LibraryShelfDefinition shelf in _shelves)
		{
			List<CardDefinition> cards = new List<CardDefinition>();
			foreach (Enums.CardId cardId in shelf.Cards)
			{
				CardDefinition card = GetPrefab(cardId);
				if (card == null)
				{
					Debug.LogWarning($"CardDatabase : Library shelf {shelf.Id} lists card {cardId}, which the card database does not load; skipped.", shelf);
					continue;
				}

				if (_shelfByCard.TryGetValue(cardId, out LibraryShelfDefinition owner))
				{
					// A card repeated within the same shelf is dropped silently; only clashes
					// between shelves are reported.
					if (owner != shelf)
					{
						Debug.LogError($"CardDatabase : Card {cardId} is listed by Library shelves {owner.Id} and {shelf.Id}; it belongs to {owner.Id}.", shelf);
					}
					continue;
				}

				_shelfByCard[cardId] = shelf;
				cards.Add(card);
			}

			// Shelf contents are reordered by CardId regardless of the order the shelf lists them.
			cards.Sort((a, b) => a.CardId.CompareTo(b.CardId));
			_cardsByShelf[shelf.Id] = cards;
		}
	}

	/// <summary>
	/// Empty for a hero without cards or before Init.
	/// </summary>
	public IReadOnlyList<CardDefinition> GetCardsByHero(Enums.HeroId heroId) => _byHero != null && _byHero.TryGetValue(heroId, out List<CardDefinition> list) ? list : Array.Empty<CardDefinition>();

	// Every library shelf the database loaded, in shelf-id order. Empty before Init.
	public IReadOnlyList<LibraryShelfDefinition> GetShelves() => _shelves ?? (IReadOnlyList<LibraryShelfDefinition>)Array.Empty<LibraryShelfDefinition>();

	// The shelf's definition, or null when the id is not a loaded shelf or the database has not been
	// initialized.
	public LibraryShelfDefinition GetShelf(Enums.LibraryShelfId shelfId) => _shelfById != null && _shelfById.TryGetValue(shelfId, out LibraryShelfDefinition shelf) ? shelf : null;

	// The library shelf a card belongs to: the one that lists it. Null for a card no shelf lists.
	public LibraryShelfDefinition GetShelfOf(Enums.CardId cardId) => _shelfByCard != null && _shelfByCard.TryGetValue(cardId, out LibraryShelfDefinition shelf) ? shelf : null;

	// Every card one shelf contains, in CardId order. Empty for an unknown shelf.
	public IReadOnlyList<CardDefinition> GetCardsByShelf(Enums.LibraryShelfId shelfId) => _cardsByShelf != null && _cardsByShelf.TryGetValue(shelfId, out List<CardDefinition> cards) ? cards : Array.Empty<CardDefinition>();

	public List<Enums.CardId> GetAllCardIds()
	{
		// Order follows the dictionary, not CardId; callers needing sorted ids must sort them.
		List<Enums.CardId> cardIds = new List<Enums.CardId>(_index.Count);
		foreach (KeyValuePair<Enums.CardId, CardDefinition> kvp in _index)
		{
			cardIds.Add(kvp.Key);
		}
		return cardIds;
	}
}

/*
 * Shows one account value as text, chosen by the inspector field and read through a table of
 * getter closures built in Awake. OnEnable subscribes to account load events, plus vault slot
 * changes when showing gold or spendable-XP changes when showing that value, and then refreshes at
 * once. OnDisable removes all of these subscriptions. The text changes only when one of those
 * events fires or Refresh is called directly.
 */
using System;
using System.Collections.Generic;
using Enums;
using Inventory;
using Managers;
using Player;
using TMPro;
using UnityEngine;


namespace UI
{
  public class AccountDataWidget : MonoBehaviour
  {
    [SerializeField]
    private TMP_Text _text;
    [SerializeField]
    private AccountDataField _field;
    private AccountData _accountData;
    /// <summary>
    /// The closures read _accountData when they are invoked, not when they are built, so the table
    /// can exist before the account data is fetched. Gold reads guild resources instead and returns
    /// an empty string while the managers are missing.
    /// </summary>
    private Dictionary<AccountDataField, Func<string>> _getters;
    private ItemContainer _watchedVault;

    private void Awake()
    {
      // Unity runs Awake before the first OnEnable, so the Refresh call there always finds this
      // table.
      _getters = new()
      {
        { AccountDataField.GuildName, () => _accountData.GuildName },
        { AccountDataField.GuildLevel, () => _accountData.GuildLevel.ToString() },
        { AccountDataField.Px, () => _accountData.Xp.ToString() },
        { AccountDataField.Gold, () => GlobalManager.Instance == null || GlobalManager.GuildLogic == null ? string.Empty : GlobalManager.GuildLogic.GetResourceAmount(GuildResourceTypeEnum.GOLD).ToString() },
        { AccountDataField.TotalGamesPlayed, () => _accountData.TotalGamesPlayed.ToString() },
        { AccountDataField.TotalGamesWon, () => _accountData.TotalGamesWon.ToString() },
        { AccountDataField.TotalGamesLost, () => _accountData.TotalGamesLost.ToString() },
        { AccountDataField.TotalGamesRetreated, () => _accountData.TotalGamesRetreated.ToString() },
        { AccountDataField.TotalExploredTileCount, () => _accountData.TotalExploredTileCount.ToString() },
        { AccountDataField.SelectedHeroId, () => _accountData.SelectedHeroId.ToString() },
        { AccountDataField.SpendableXp, () => _accountData.SpendableXp.ToString() },
      };
    }

    private void OnEnable()
    {
      AccountData.OnLoaded += Refresh;
      if (_field == AccountDataField.Gold)
      {
        _watchedVault = ResolveVault();
        if (_watchedVault != null)
        {
          _watchedVault.OnSlotChanged += OnVaultSlotChanged;
        }
      }
      if (_field == AccountDataField.SpendableXp)
      {
        AccountData.OnSpendableXpChanged += Refresh;
      }
      Refresh();
    }

    private void OnDisable()
    {
      AccountData.OnLoaded -= Refresh;
      // This is removed unconditionally, because removing a handler that was never added leaves
      // the event unchanged.
      AccountData.OnSpendableXpChanged -= Refresh;
      if (_watchedVault != null)
      {
        _watchedVault.OnSlotChanged -= OnVaultSlotChanged;
        _watchedVault = null;
      }
    }

    private void OnVaultSlotChanged(int slotIndex)
    {
      Refresh();
    }

    private static ItemContainer ResolveVault()
    {
      // Returns null before the managers exist. Gold then shows empty until a later refresh, and
      // vault changes won't refresh it until the next enable.
      if (GlobalManager.Instance == null || GlobalManager.GuildLogic == null)
      {
        return null;
      }

      return GlobalManager.GuildLogic.VaultItemContainer;
    }

    public void Refresh()
    {
      if (_accountData == null)
      {
        // The account data is fetched once and then cached, so later refreshes keep this instance.
        _accountData = GlobalManager.GameContext.AccountData;
      }

      if (_text == null)
      {
        Debug.LogWarning("AccountDataWidget: _text is null, cannot refresh.");
        return;
      }

      // _field must be a key of the table, otherwise this lookup throws KeyNotFoundException.
      _text.text = _getters[_field]();
    }
  }
}

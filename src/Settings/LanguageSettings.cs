using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

namespace Settings {
    /// The account language, applied to the game's shared locale selector.
    public static class LanguageSettings {
        public const string FallbackCode = "en";
        const string ItalianCode = "it";

        /// <summary>
        /// Every code here must also be a locale the install ships, or Select only logs a warning.
        /// </summary>
        public static readonly IReadOnlyList<SettingChoice> Choices = new[] {
            new SettingChoice( FallbackCode, text: "English" ),
            new SettingChoice( ItalianCode, text: "Italiano" ),
        };

        /// Select by code: English for every device language the game has no translation for.
        public static string SystemCode() => Application.systemLanguage == SystemLanguage.Italian ? ItalianCode : FallbackCode;

        /// Selects the language once localization is up.
        public static void Apply( string code ) => WhenLocalizationReady( () => Select( code ) );

        /// An account's language replaces the one in use; an account without one - or
        /// with one no install ships - records the language in use.
        public static void OnAccountLoaded( string storedCode ) => WhenLocalizationReady( () => {
            // A null or unshipped stored code never changes the locale.
            if ( storedCode != null && FindLocale( storedCode ) != null ) {
                Select( storedCode );
                SettingsService.Notify( "game.language" );
            } else {
                if ( storedCode != null ) Debug.LogWarning( $"SETTINGS : The account's language '{storedCode}' is not shipped - keeping the one in use." );
                // The language in use is written back to the account, so the next load finds a
                // valid value.
                SettingsService.RecordAccountValue( "game.language", CurrentCode() );
                SettingsService.Notify( "game.language" );
            }
        } );

        /// Which language is in use - a code that is not shipped reads as the system one.
        public static string CurrentCode() {
            var locale = LocalizationSettings.SelectedLocale;
            var code = locale != null ? locale.Identifier.Code : null;
            // A selected locale outside Choices, or none at all, reports the system code instead.
            foreach ( var choice in Choices )
                if ( choice.Value == code ) return code;
            return SystemCode();
        }

        static void Select( string code ) {
            var locale = FindLocale( code );
            if ( locale == null ) {
                Debug.LogWarning( $"SETTINGS : Language '{code}' is not shipped." );
                return;
            }
            // Assigning only on change avoids a locale-changed event when the same language is
            // picked again.
            if ( LocalizationSettings.SelectedLocale != locale ) LocalizationSettings.SelectedLocale = locale;
        }

        static Locale FindLocale( string code ) => LocalizationSettings.AvailableLocales?.GetLocale( new LocaleIdentifier( code ) );

        /// <summary>
        /// Runs the action at once if initialization is done, otherwise once on completion; either
        /// way, only once.
        /// </summary>
        static void WhenLocalizationReady( Action action ) {
            var init = LocalizationSettings.InitializationOperation;
            if ( init.IsDone ) action();
            else init.Completed += _ => action();
        }
    }
}

using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using DeviceSavedFieldValue = System.String;// DeviceSavedFieldValue - device-saved settings store raw strings ("true", "0.5", "low")

namespace Settings {
    public enum SettingKind {
        BOOL,
        FLOAT,
        CHOICE,
    }

    /// One pick of a CHOICE option: the value that is stored, and either a localization
    /// key or literal text for its label.
    public readonly struct SettingChoice {
        /// <summary>
        /// Compared by exact, case-sensitive string equality in TryNormalize.
        /// </summary>
        public readonly DeviceSavedFieldValue Value;
        public readonly string LabelKey;
        public readonly string Text;
        public readonly Color? Tint;

        public SettingChoice( DeviceSavedFieldValue value, string labelKey = null, string text = null, Color? tint = null ) {
            Value = value;
            LabelKey = labelKey;
            Text = text;
            Tint = tint;
        }
    }

    /// Declarative description of one setting: its value kind with its range or choices,
    /// and where the value is edited and applied.
    ///
    /// Value contract (stored strings are always the invariant round-trip form, so a save
    /// file is valid in any culture): BOOL parses case-insensitively; FLOAT is clamped to
    /// [min, max]; CHOICE exactly one of its values.
    public sealed class SettingDefinition {
        public string Key { get; }
        public SettingsTab Tab { get; }
        public SettingScope Scope { get; }
        public SettingKind Kind { get; }

        public float Min { get; private set; }
        /// <summary>
        /// Max defaults to 1 and Min to 0; only Float sets them.
        /// </summary>
        public float Max { get; private set; } = 1f;

        readonly DeviceSavedFieldValue _defaultValue;
        Func<DeviceSavedFieldValue> _defaultProvider;
        IReadOnlyList<SettingChoice> _choices;
        Func<IReadOnlyList<SettingChoice>> _choiceProvider;
        /// <summary>
        /// When null, the option counts as available.
        /// </summary>
        Func<bool> _isAvailable;

        public Action<string> Apply { get; private set; }
        /// Reads the value currently in effect, for settings the platform can change
        /// without going through the service (window mode, resolution).
        public Func<string> ReadLive { get; private set; }
        /// Display operations can ask the platform to restore the previous window mode if
        /// no positive confirmation arrives.
        public bool ConfirmsDisplayChange { get; private set; }

        SettingDefinition( string key, SettingsTab tab, SettingScope scope, SettingKind kind, DeviceSavedFieldValue defaultValue ) {
            Key = key;
            Tab = tab;
            Scope = scope;
            Kind = kind;
            _defaultValue = defaultValue;
        }

        public static SettingDefinition Bool( string key, SettingsTab tab, SettingScope scope, bool defaultValue )
            => new SettingDefinition( key, tab, scope, SettingKind.BOOL, FormatBool( defaultValue ) );

        public static SettingDefinition Float( string key, SettingsTab tab, SettingScope scope, float defaultValue, float min, float max )
            => new SettingDefinition( key, tab, scope, SettingKind.FLOAT, FormatFloat( defaultValue ) ) { Min = min, Max = max };

        public static SettingDefinition Choice( string key, SettingsTab tab, SettingScope scope, DeviceSavedFieldValue defaultValue, IReadOnlyList<SettingChoice> choices )
            => new SettingDefinition( key, tab, scope, SettingKind.CHOICE, defaultValue ) { _choices = choices };

        /// Choices computed on demand (resolutions, wall bar colors).
        public static SettingDefinition Choice( string key, SettingsTab tab, SettingScope scope, DeviceSavedFieldValue defaultValue, Func<IReadOnlyList<SettingChoice>> choiceProvider )
            => new SettingDefinition( key, tab, scope, SettingKind.CHOICE, defaultValue ) { _choiceProvider = choiceProvider };

        /// The value the service falls back to at first boot and reset, computed per
        /// device (render scale depends on the platform).
        public SettingDefinition DefaultingTo( Func<DeviceSavedFieldValue> defaultProvider ) {
            _defaultProvider = defaultProvider;
            return this;
        }

        public SettingDefinition AppliedBy( Action<DeviceSavedFieldValue> apply ) {
            Apply = apply;
            return this;
        }

        public SettingDefinition ReadingLiveValue( Func<DeviceSavedFieldValue> readLive ) {
            ReadLive = readLive;
            return this;
        }

        public SettingDefinition ConfirmingDisplayChange() {
            ConfirmsDisplayChange = true;
            return this;
        }

        /// Whether the option applies on THIS device.
        public SettingDefinition AvailableWhen( Func<bool> isAvailable ) {
            _isAvailable = isAvailable;
            return this;
        }

        public bool IsAvailable => _isAvailable == null || _isAvailable();

        /// Visible in the panel but not adjustable (e.g. ambient volume).
        public SettingDefinition Disabled() { IsDisabled = true; return this; }
        public bool IsDisabled { get; private set; }

        /// Values that also apply while the control is being dragged (audio levels).
        public SettingDefinition TickingWhenMoved() { TicksWhenMoved = true; return this; }
        public bool TicksWhenMoved { get; private set; }

        /// <summary>
        /// A provider always wins over the fixed default given to the factory.
        /// </summary>
        public string GetDefault() => _defaultProvider != null ? _defaultProvider() : _defaultValue;

        /// <summary>
        /// With neither choices nor a provider, the list is empty and every CHOICE value is
        /// rejected.
        /// </summary>
        public IReadOnlyList<SettingChoice> GetChoices() => _choiceProvider != null ? _choiceProvider() : _choices ?? System.Array.Empty<SettingChoice>();

        /// Validates and canonicalizes one raw stored value (loaded files, restored account settings).
        /// Float values are clamped to the range.
        public bool TryNormalize( string raw, out string value ) {
            value = null;
            // A null raw value is always rejected, whatever the kind.
            if ( raw == null ) return false;

            switch ( Kind ) {
                case SettingKind.BOOL:
                    // bool.TryParse accepts "True" or "FALSE" and trims spaces; the result is
                    // rewritten as lowercase "true" or "false".
                    if ( !bool.TryParse( raw, out var b ) ) return false;
                    value = FormatBool( b );
                    return true;

                case SettingKind.FLOAT:
                    // NaN and infinity are rejected rather than clamped, since they have no place
                    // in the range.
                    if ( !float.TryParse( raw, NumberStyles.Float, CultureInfo.InvariantCulture, out var f ) || float.IsNaN( f ) || float.IsInfinity( f ) ) return false;
                    // Clamped and rounded to at most three decimals, e.g. "1.2" becomes "1" and
                    // "0.33333" becomes "0.333".
                    value = FormatFloat( Math.Clamp( f, Min, Max ) );
                    return true;

                default: // CHOICE
                    foreach ( var choice in GetChoices() )
                        if ( choice.Value == raw ) {
                            value = raw;
                            return true;
                        }
                    return false;
            }
        }

        // --- Shared format/parse so the service and the UI agree on the wire form ---

        public static string FormatBool( bool value ) => value ? "true" : "false";
        /// <summary>
        /// "0.###" drops trailing zeros: 0.5 gives "0.5", 1 gives "1", 0.35 gives "0.35".
        /// </summary>
        public static string FormatFloat( float value ) => value.ToString( "0.###", CultureInfo.InvariantCulture );
        /// <summary>
        /// Exact lowercase match, so any other string, including "True", reads as false; pass
        /// values through TryNormalize first.
        /// </summary>
        public static bool ParseBool( string value ) => value == "true";
        /// <summary>
        /// An unparsable value reads as 0, so a broken volume string means silence.
        /// </summary>
        public static float ParseFloat( DeviceSavedFieldValue value ) => float.TryParse( value, NumberStyles.Float, CultureInfo.InvariantCulture, out var f ) ? f : 0f;
    }
}

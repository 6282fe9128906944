/*
 * Derives stable 32-bit values from strings and small slot numbers, all keyed to the running
 * application version. Index hashes text with FNV-1a over its UTF-8 bytes, and Scramble applies
 * the MurmurHash3 32-bit finalizer. Prepare combines the two once into a base value and one odd
 * weight per slot. Every public member calls Prepare first, so callers need no setup order. Reset
 * only clears the ready flag, and the next access recomputes everything.
 */
using UnityEngine;

namespace Telemetry
{
    internal static class RunSeedTable
    {
        private const uint TableSalt = 3739654608;

        public const int SlotTurn = 1;
        public const int SlotKill = 2;
        public const int SlotGold = 3;
        public const int SlotPx = 4;
        public const int SlotPlay = 5;
        public const int SlotDiscard = 6;

        private const int SlotCount = 6;

        /// <summary>
        /// Sized SlotCount + 1 so slots 1 to 6 index directly; entry 0 is never filled and stays
        /// zero, and any slot above SlotCount throws.
        /// </summary>
        private static readonly uint[] _weights = new uint[SlotCount + 1];

        private static bool _ready;
        private static uint _base;
        private static uint _epoch;

        /// <summary>
        /// Runs at Unity's SubsystemRegistration stage, so the tables are rebuilt on each entry to
        /// play mode even when statics survive because domain reload is off.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void Reset()
        {
            _ready = false;
        }

        private static void Prepare()
        {
            if (_ready) return;

            // Application.version feeds the epoch, so a different build version changes the base,
            // every weight and every value derived from them.
            _epoch   = Index(Application.version);
            _base    = Scramble(TableSalt ^ _epoch);
            for (int slot = 1; slot <= SlotCount; slot++)
                _weights[slot] = Scramble(_base + (uint)slot) | 1u;
            _ready   = true;
        }

        public static uint Epoch
        {
            get
            {
                Prepare();
                return _epoch;
            }
        }

        public static uint Weight(int slot)
        {
            Prepare();
            return _weights[slot];
        }

        public static uint CardWeight(int slot, string cardId)
        {
            Prepare();
            // Mixes the card id into the slot weight, so two different cards in the same slot give
            // different weights; the result is forced odd like the slot weights.
            return Scramble(_weights[slot] ^ Index(cardId)) | 1u;
        }

        public static uint RunBase(string runId)
        {
            Prepare();
            // Same formula as InstallBase, so one string yields the same value through either
            // method.
            return Scramble(_base ^ Index(runId));
        }

        public static uint InstallBase(string installId)
        {
            Prepare();
            return Scramble(_base ^ Index(installId));
        }

        public static uint Roll(params uint[] values)
        {
            Prepare();
            // With no values the loop is skipped and the result is Scramble(_base).
            uint x = _base;
            foreach (uint value in values)
            {
                x = Scramble(x ^ value);
                x = x * 5u + 3864292196u; // one affine round, so ordered folds do not commute
            }
            return Scramble(x);
        }

        public static uint Index(string text)
        {
            uint h = 0x811C9DC5u;
            // Null and empty strings both return the FNV offset basis, so they index identically.
            if (string.IsNullOrEmpty(text)) return h;
            for (int i = 0; i < text.Length; i++)
            {
                uint c = text[i];
                if (c < 0x80u)
                {
                    h = (h ^ c) * 0x01000193u;
                }
                else if (c < 0x800u)
                {
                    // Two-byte UTF-8 form; e.g. 'é' (U+00E9) feeds byte 0xC3, then 0xA9.
                    h = (h ^ (0xC0u | (c >> 6))) * 0x01000193u;
                    h = (h ^ (0x80u | (c & 0x3Fu))) * 0x01000193u;
                }
                else if (char.IsHighSurrogate(text[i]) && i + 1 < text.Length && char.IsLowSurrogate(text[i + 1]))
                {
                    c = (uint)char.ConvertToUtf32(text[i], text[i + 1]);
                    i++;
                    h = (h ^ (0xF0u | (c >> 18))) * 0x01000193u;
                    h = (h ^ (0x80u | ((c >> 12) & 0x3Fu))) * 0x01000193u;
                    h = (h ^ (0x80u | ((c >> 6) & 0x3Fu))) * 0x01000193u;
                    h = (h ^ (0x80u | (c & 0x3Fu))) * 0x01000193u;
                }
                else
                {
                    // A lone surrogate with no partner is hashed as U+FFFD, the UTF-8 replacement
                    // character, in three bytes.
                    if (char.IsSurrogate(text[i])) c = 0xFFFDu;
                    h = (h ^ (0xE0u | (c >> 12))) * 0x01000193u;
                    h = (h ^ (0x80u | ((c >> 6) & 0x3Fu))) * 0x01000193u;
                    h = (h ^ (0x80u | (c & 0x3Fu))) * 0x01000193u;
                }
            }
            return h;
        }

        private static uint Scramble(uint x)
        {
            x ^= x >> 16;
            x *= 0x85EBCA6Bu;
            x ^= x >> 13;
            x *= 0xC2B2AE35u;
            x ^= x >> 16;
            return x;
        }
    }
}

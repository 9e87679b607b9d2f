/*
 * Unit tests pin down the text cleanup, time formatting, cosmetic appearance encoding and player
 * colour lookup by feeding each pure static helper fixed inputs and comparing exact output
 * strings. Appearance cases round-trip through Decode then Encode, so one string comparison checks
 * parsing, range resets and field order together.
 */
using System;
using LastLie.Art;
using LastLie.Utilities;
using Xunit;

namespace LastLie.Tests
{
    public class TextUtilTests
    {
        [Theory]
        [InlineData(null, 10, 40, "")]
        [InlineData("  Bob  ", 10, 40, "Bob")]
        [InlineData("\u0001 Bo\u0007b\n", 10, 40, "Bob")]    // controls dropped before trimming
        [InlineData("a<b>c", 10, 40, "a‹b›c")]               // no rich-text tags
        [InlineData("abcdef", 3, 40, "abc")]                 // char cap
        [InlineData("ééé", 10, 4, "éé")]                     // UTF-8 byte cap
        public void Sanitize_scrubs_trims_and_caps(string input, int maxChars, int maxBytes, string expected)
        {
            Assert.Equal(expected, TextUtil.Sanitize(input, maxChars, maxBytes));
        }

        [Theory]
        [InlineData(null, "Player")]
        [InlineData(" \t\n ", "Player")]
        [InlineData("ABCDEFGHIJKLMNOPQRST", "ABCDEFGHIJKLMNOP")]        // 16 chars
        [InlineData("éééééééééééééééé", "éééééééééééééé")]              // 29 bytes: 14 x 2
        public void SanitizeName_caps_and_falls_back_to_Player(string input, string expected)
        {
            Assert.Equal(expected, TextUtil.SanitizeName(input));
        }

        [Theory]
        [InlineData(-5f, "0:00")]
        [InlineData(0f, "0:00")]
        [InlineData(0.2f, "0:01")]   // rounds up
        [InlineData(59.5f, "1:00")]
        [InlineData(61f, "1:01")]
        [InlineData(600f, "10:00")]
        public void FormatTime_is_minutes_and_padded_seconds_rounded_up(float seconds, string expected)
        {
            Assert.Equal(expected, TextUtil.FormatTime(seconds));
        }
    }

    public class AppearanceTests
    {
        [Theory]
        [InlineData(null, "0,0,0,0,0")]
        [InlineData("7,3,2,4,3", "7,3,2,4,3")]       // highest valid index of each slot
        [InlineData("1,2", "1,2,0,0,0")]             // short
        [InlineData("x,2,-1,256,1", "0,2,0,0,1")]    // malformed / out of byte range
        [InlineData("8,4,3,5,4", "0,0,0,0,0")]       // one past each catalog end
        public void Decode_reads_field_order_and_resets_bad_parts(string encoded, string expected)
        {
            Assert.Equal(expected, Appearance.Decode(encoded).Encode());
        }

        [Theory]
        [InlineData(CosmeticSlot.Tone)]
        [InlineData(CosmeticSlot.Hair)]
        [InlineData(CosmeticSlot.Outfit)]
        [InlineData(CosmeticSlot.Hat)]
        [InlineData(CosmeticSlot.Accessory)]
        public void Sanitized_resets_only_the_out_of_range_slot(CosmeticSlot slot)
        {
            var valid = new Appearance { Tone = 1, Hair = 1, Outfit = 1, Hat = 1, Accessory = 1 };
            // Count(slot) is one past the last valid index, so only this slot is out of range.
            var bad = valid.With(slot, (byte)CosmeticCatalog.Count(slot));
            // Confirms With really changed the value, so the final check cannot pass on an
            // unchanged copy.
            Assert.NotEqual(valid, bad);
            // The other four slots keep their value 1; only the bad slot drops to 0.
            Assert.Equal(valid.With(slot, 0), bad.Sanitized());
        }

        [Fact]
        public void Random_stays_in_range_reaches_every_option_and_follows_the_seed()
        {
            var maxSeen = new Appearance();
            for (int seed = 0; seed < 300; seed++)
            {
                var a = Appearance.Random(new Random(seed));
                // An appearance that Sanitized leaves unchanged has every slot inside its catalog.
                Assert.Equal(a, a.Sanitized());
                // A second generator with the same seed must give an equal appearance.
                Assert.Equal(a, Appearance.Random(new Random(seed)));
                foreach (CosmeticSlot slot in Enum.GetValues(typeof(CosmeticSlot)))
                    if (a.Get(slot) > maxSeen.Get(slot)) maxSeen = maxSeen.With(slot, a.Get(slot));
            }
            // Over 300 seeds each slot's highest value must be exactly its last catalog index:
            // reached, and never passed.
            foreach (CosmeticSlot slot in Enum.GetValues(typeof(CosmeticSlot)))
                Assert.Equal(CosmeticCatalog.Count(slot) - 1, maxSeen.Get(slot));
        }

        [Fact]
        public void Parallel_colour_tables_match_name_tables()
        {
            // Colour arrays are read at the same index as their name arrays, so the lengths must
            // match.
            Assert.Equal(CosmeticCatalog.Tones.Length, CosmeticCatalog.ToneColors.Length);
            Assert.Equal(CosmeticCatalog.Hats.Length, CosmeticCatalog.HatColors.Length);
            Assert.Equal(PlayerColors.Names.Length, PlayerColors.Palette.Length);
        }
    }

    public class PlayerColorsTests
    {
        [Theory]
        [InlineData(9, "338CFA")]    // wraps to blue, six digits, no '#'
        [InlineData(-1, "338CFA")]   // negative uses the absolute value
        public void Hex_wraps_any_index_into_the_palette(int index, string expected)
        {
            // Index 9 and index -1 both land on the same entry as index 1.
            Assert.Equal(expected, PlayerColors.Hex(index));
        }
    }
}

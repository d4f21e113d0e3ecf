/*
 * Checks MKCBEFF, a record of nine fields that read back as null until set, which Write turns into
 * a buffer of type MkBir or MkStdBir and Load, Save and LoadFromFile read back. Filled gives every
 * field one in-range value and AssertFilled checks exactly those values, so tests that change,
 * write or reload a filled object all compare against the same set. Calls report through an int: 0
 * on success, 0x30 for a type other than the two, and another nonzero code for other failures,
 * with Write's out buffer left null when it fails.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace ActiveMKit_Enroll.Tests
{
    public class CBEFFTests
    {
        /// <summary>
        /// The two type codes that Write, Load and Save take; 7 serves below as a type that is
        /// neither.
        /// </summary>
        private const int MkBir = 1, MkStdBir = 2;

        private static MKCBEFF Filled()
        {
            // Every value lies inside the range its setter accepts, so none of them is dropped.
            return new MKCBEFF
            {
                FormatOwner = 0x0101u,
                FormatType = 0x0201u,
                EncryptionOptions = 1,
                IntegrityOptions = 0,
                BiometricType = 8,
                ProcessedLevel = 4,
                Purpose = 3,
                Quality = 77,
                BiometricDataBlock = new byte[] { 1, 2, 3, 4 }
            };
        }

        private static void AssertFilled(MKCBEFF cbeff)
        {
            Assert.Equal(0x0101u, cbeff.FormatOwner);
            Assert.Equal(0x0201u, cbeff.FormatType);
            // The fields read back as object, so each value is cast before being compared with an
            // int.
            Assert.Equal(1, (int)cbeff.EncryptionOptions);
            Assert.Equal(0, (int)cbeff.IntegrityOptions);
            Assert.Equal(8, (int)cbeff.BiometricType);
            Assert.Equal(4, (int)cbeff.ProcessedLevel);
            Assert.Equal(3, (int)cbeff.Purpose);
            Assert.Equal(77, (int)cbeff.Quality);
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, cbeff.BiometricDataBlock);
        }

        private static void AssertUnset(MKCBEFF cbeff)
        {
            // Nine nulls compared element by element with the nine fields, so every field must
            // read as null.
            Assert.Equal(new object[9], new[] { cbeff.FormatOwner, cbeff.FormatType, cbeff.EncryptionOptions, cbeff.IntegrityOptions,
                cbeff.BiometricType, cbeff.ProcessedLevel, cbeff.Purpose, cbeff.Quality, cbeff.BiometricDataBlock });
        }

        [Fact]
        public void Each_field_reads_back_as_set_and_null_while_unset()
        {
            AssertUnset(new MKCBEFF());
            AssertFilled(Filled());
        }

        [Fact]
        public void FormatType_reads_back_without_a_format_owner()
        {
            // A field reads back on its own; FormatType needs no FormatOwner set beside it.
            Assert.Equal(0x0201u, new MKCBEFF { FormatType = 0x0201u }.FormatType);
        }

        [Theory]
        [InlineData(MkBir)]
        [InlineData(MkStdBir)]
        public void Write_then_Load_of_the_same_type_gives_every_field_back(int type)
        {
            object buffer;
            // The buffer comes back as an object through the out parameter, and Load takes it in
            // the same form.
            Assert.Equal(0, Filled().Write(type, out buffer));
            MKCBEFF loaded = new MKCBEFF();

            Assert.Equal(0, loaded.Load(buffer, type));

            AssertFilled(loaded);
        }

        [Fact]
        public void Write_and_Load_refuse_an_unknown_type_a_missing_field_and_a_wrong_or_cut_buffer()
        {
            object buffer, standard;
            // An unknown type gives 0x30 and no buffer.
            Assert.Equal(0x30, Filled().Write(7, out buffer));
            Assert.Null(buffer);
            // A record with only a format type and a data block lacks fields Write needs, so it
            // must fail with no buffer.
            Assert.NotEqual(0, new MKCBEFF { FormatType = 1u, BiometricDataBlock = new byte[] { 1 } }.Write(MkBir, out buffer));
            Assert.Null(buffer);

            Filled().Write(MkBir, out buffer);
            Filled().Write(MkStdBir, out standard);
            MKCBEFF cbeff = new MKCBEFF();
            // Each type's buffer must be refused when read as the other type.
            Assert.NotEqual(0, cbeff.Load(buffer, MkStdBir));
            Assert.NotEqual(0, cbeff.Load(standard, MkBir));
            // A MkStdBir buffer cut to its first 20 bytes must be refused.
            Assert.NotEqual(0, cbeff.Load(((byte[])standard).Take(20).ToArray(), MkStdBir));
            // The type is checked as in Write: 0x30 for type 7 even with a good buffer.
            Assert.Equal(0x30, cbeff.Load(standard, 7));
        }

        [Fact]
        public void Clear_unsets_every_field()
        {
            MKCBEFF cbeff = Filled();

            cbeff.Clear();

            AssertUnset(cbeff);
        }

        [Fact]
        public void An_out_of_range_value_is_ignored()
        {
            MKCBEFF cbeff = Filled();

            // Each value is just past its range (the owner needs more than 16 bits, the quality
            // more than 100); the setter drops it and the field keeps its value, so AssertFilled
            // still passes.
            cbeff.FormatOwner = 0x10000u;
            cbeff.Purpose = 9;
            cbeff.Quality = 101;

            AssertFilled(cbeff);
        }

        [Fact]
        public void Save_writes_what_Write_makes_and_LoadFromFile_reads_it_back()
        {
            string path = Path.GetTempFileName();
            object buffer;
            Filled().Write(MkStdBir, out buffer);
            MKCBEFF loaded = new MKCBEFF();

            Assert.Equal(0, Filled().Save(MkStdBir, path));
            // Save must write exactly the bytes Write makes for the same type.
            Assert.Equal((byte[])buffer, File.ReadAllBytes(path));
            Assert.Equal(0, loaded.LoadFromFile(path, MkStdBir));

            AssertFilled(loaded);
            File.Delete(path);
        }
    }
}

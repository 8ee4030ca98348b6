/*
 * Round-trips IPv4 values through the TypeConverter registered for the type, between uint, int and
 * dotted text. Also checks that malformed text converts to null rather than throwing.
 */
namespace ObdaLor.Tests.Solmevel
{
    using System.ComponentModel;
    using NUnit.Framework;
    using global::Solmevel;

    [TestFixture]
    public class IPv4TypeConverterTest
    {
        private readonly TypeConverter converter = TypeDescriptor.GetConverter(typeof(IPv4));

        [Test]
        public void ConvertsBothWays()
        {
            // On a little-endian machine 0x0100007F is 127.0.0.1 (the converter's own comment).
            Assert.AreEqual("127.0.0.1", converter.ConvertToString(converter.ConvertFrom(0x0100007Fu)));
            Assert.AreEqual(0x0100007Fu, converter.ConvertTo(converter.ConvertFrom("127.0.0.1"), typeof(uint)));

            Assert.AreEqual(3232235796u, converter.ConvertTo(converter.ConvertFrom(3232235796u), typeof(uint)));
            // All 32 bits set, read as a signed int, give -1.
            Assert.AreEqual(-1, converter.ConvertTo(converter.ConvertFrom(uint.MaxValue), typeof(int)));
            Assert.AreEqual("10.200.0.255", converter.ConvertToString(converter.ConvertFrom("10.200.0.255")));
        }

        [Test]
        public void UnparsableTextGivesNull()
        {
            // Each entry breaks one rule: wrong part count, an octet over 255, letters, an empty
            // part, a leading space or a leading zero.
            foreach (var text in new[] { "", "1.2.3", "1.2.3.4.5", "256.1.1.1", "a.b.c.d", "1..2.3", " 1.2.3.4", "01.2.3.4" })
                Assert.IsNull(converter.ConvertFrom(text), text);
        }
    }
}

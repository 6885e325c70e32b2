using System;
using System.Linq;
using Xunit;

namespace InSim.Tests
{
    public class EncoderTests
    {
        [Fact]
        public void InitPacketCarriesPortFlagsPasswordAndName()
        {
            byte[] p = Encoder.ISI(1, "pass", 28999, 0, "app", true);
            Assert.Equal(new byte[] { 44, 1, 1, 0, 71, 113, 36, 0, 0, 0, 100, 0 }, p.Take(12));
            Assert.Equal("pass\0", System.Text.Encoding.ASCII.GetString(p, 12, 5));
            Assert.Equal("app\0", System.Text.Encoding.ASCII.GetString(p, 28, 4));
            Assert.Equal(32, Encoder.ISI(1, "", 0, 0, "", false)[6]);
        }

        [Fact]
        public void TinyAndSmallRequestsCarryTypeSubtypeAndValue()
        {
            Assert.Equal(new byte[] { 4, 3, 1, 1 }, Encoder.VER());
            Assert.Equal(new byte[] { 8, 4, 1, 2, 4, 3, 2, 1 }, Encoder.SSG(0x01020304));
        }

        // The text fills the field up to its cap, and the field's last byte stays zero.
        static void AssertText(byte[] packet, int size, int type, int offset, int cap)
        {
            Assert.Equal(new byte[] { (byte)size, (byte)type }, packet.Take(2));
            Assert.Equal(size, packet.Length);
            Assert.All(packet.Skip(offset).Take(cap), b => Assert.Equal((byte)'x', b));
            Assert.All(packet.Skip(offset + cap), b => Assert.Equal(0, b));
        }

        [Fact]
        public void MessagesCarryTheirTextUpToTheCapOfTheirField()
        {
            string text = new string('x', 200);
            byte[] bytes = Enumerable.Repeat((byte)'x', 200).ToArray();
            AssertText(Encoder.MST(0, text), 68, 13, 4, 63);
            AssertText(Encoder.MST(0, bytes), 68, 13, 4, 63);
            AssertText(Encoder.MSX(0, text), 100, 39, 4, 95);
            AssertText(Encoder.MSX(0, bytes), 100, 39, 4, 95);
            AssertText(Encoder.MTC(0, 3, 4, text), 72, 14, 8, 63);
            AssertText(Encoder.MTC(0, 3, 4, bytes), 72, 14, 8, 63);
            AssertText(Encoder.MSL(5, text), 132, 40, 4, 127);
            AssertText(Encoder.MSL(5, bytes), 132, 40, 4, 127);
            Assert.Equal(new byte[] { 3, 4 }, Encoder.MTC(0, 3, 4, "").Skip(4).Take(2));
            Assert.Equal(5, Encoder.MSL(5, "")[3]);
        }

        [Fact]
        public void TextGoesOutInTheGamesCodePage()
        {
            Assert.Equal(new byte[] { (byte)'c', (byte)'a', (byte)'f', 0xE9, 0 }, Encoder.MST(0, "café").Skip(4).Take(5));
        }

        [Fact]
        public void ButtonCaptionIsDelimitedByZerosAndTextPaddedToFourBytes()
        {
            byte[] p = Encoder.BTN(1, 10, 20, 30, 40, 5, 6, 7, 8, "Cap", "Go");
            Assert.Equal(new byte[] { 20, 45, 1, 5, 6, 0, 7, 8, 10, 20, 30, 40, 0, (byte)'C', (byte)'a', (byte)'p', 0, (byte)'G', (byte)'o', (byte)' ' }, p);
            Assert.Equal(new byte[] { 16, 45, 1, 5, 6, 0, 7, 8, 10, 20, 30, 40, (byte)'G', (byte)'o', (byte)' ', (byte)' ' }, Encoder.BTN(1, 10, 20, 30, 40, 5, 6, 7, 8, "", "Go"));
        }

        [Fact]
        public void CameraDeleteAndScreenshotPacketsLayTheirFieldsOut()
        {
            byte[] p = Encoder.CPP(1, -2, 0x01020304, 3, 0x1234, 5, 6, 7, 8, 1.0f, 0x0102, 0x0304);
            Assert.Equal(new byte[] { 32, 9, 1, 0, 0xFE, 0xFF, 0xFF, 0xFF, 4, 3, 2, 1, 3, 0, 0, 0, 0x34, 0x12, 5, 0, 6, 0, 7, 8 }, p.Take(24));
            Assert.Equal(1.0f, BitConverter.ToSingle(p, 24));
            Assert.Equal(new byte[] { 2, 1, 4, 3 }, p.Skip(28));
            Assert.Equal(new byte[] { 8, 8, 1, 0, 7, 8, 0, 0 }, Encoder.SCC(1, 7, 8));
            Assert.Equal(new byte[] { 8, 42, 1, 2, 3, 4, 0, 0 }, Encoder.BFN(1, 2, 3, 4));
            Assert.Equal(new byte[] { 40, 49, 1, 0 }, Encoder.SSH(1, 0, 0, 0, 0, 0, 0).Take(4));
        }
    }
}

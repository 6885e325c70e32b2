using System.Text;

namespace InSim
{
    /// <summary>
    /// The game's default text code page, Windows-1252: one byte a character.
    /// </summary>
    public class CodePage
    {
        static readonly Encoding encoding;

        static CodePage()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            encoding = Encoding.GetEncoding(1252);
        }

        public static int GetBytes(string s, int charIndex, int charCount, byte[] bytes, int byteIndex)
        {
            return encoding.GetBytes(s, charIndex, charCount, bytes, byteIndex);
        }
    }
}

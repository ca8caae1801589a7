// Stand-in for the host editor's KernFileIO library: the text stream that objects save, load and
// export through. Each string is one line, so LoadStringW reads back what WriteString wrote.
using System.IO;

namespace KernFileIO
{
    public class KernFileIO
    {
        private readonly TextWriter m_writer;
        private readonly TextReader m_reader;

        public KernFileIO(TextWriter writer)
        {
            m_writer = writer;
        }

        public KernFileIO(TextReader reader)
        {
            m_reader = reader;
        }

        public void WriteString(string str)
        {
            m_writer.WriteLine(str);
        }

        /// <summary>Reads the next string; null at the end of the stream.</summary>
        public void LoadStringW(ref string str)
        {
            str = m_reader.ReadLine();
        }
    }
}

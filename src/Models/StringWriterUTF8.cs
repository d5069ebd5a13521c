/*
 * A StringWriter whose Encoding property returns the encoding given to its constructor instead of
 * the base UTF-16, optionally writing into a supplied StringBuilder.
 */
using System.Text;

namespace DalveRia.Models
{
    public class StringWriterUTF8 : System.IO.StringWriter
    {
        private Encoding encoding;

        public StringWriterUTF8(Encoding encoding) : base()
        {
            this.encoding = encoding;
        }

        public StringWriterUTF8(StringBuilder builder, Encoding encoding) : base(builder)
        {
            this.encoding = encoding;
        }

        public override Encoding Encoding => encoding;
    }
}

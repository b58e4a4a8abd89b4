/*
 * A StringWriter whose Encoding reports UTF-8 instead of the default UTF-16.
 */
using System.IO;
using System.Text;

namespace Peldera.SourceResolver.Infrastructure.Utils;

public sealed class Utf8StringWriter : StringWriter
{
    public override Encoding Encoding => Encoding.UTF8;
}

/*
 * Trims trailing characters found in blacklist (spaces by default) in place and returns the same
 * builder. E.g. "ab;; " with ';' and ' ' scans back to index 1 and sets Length to 2.
 */
using System.Linq;
using System.Text;
using Peldera.Infra;

namespace Peldera.SourceResolver.Infrastructure.Utils;

public static class StringBuilderExtensions
{
    public static StringBuilder TrimEnd(this StringBuilder sb, params char[] blacklist)
    {
        if (blacklist.IsNullOrEmpty())
        {
            blacklist = [' '];
        }

        if ((sb == null) || (sb.Length == 0))
        {
            return sb;
        }

        int index;
        for (index = sb.Length - 1; index >= 0; index--)
        {
            if (!blacklist.Contains(sb[index]))
            {
                break;
            }
        }

        if (index < (sb.Length - 1))
        {
            sb.Length = index + 1;
        }

        return sb;
    }
}

namespace Peldera.SourceResolver.Pip.Parsers;

public sealed class PipRequirementsParser : IPipRequirementsParser
{
    //sqlalchemy>2.0,<2.1
    //requests[security]==2.32.0
    //fastapi @ https://github.com/tiangolo/fastapi/archive/0.92.0.zip ; python_version>="3" and sys_platform=="behemoth"
    public IEnumerable<string> ParsePackagesNames(IEnumerable<string> requirementsFileLines)
    {
        var lines = new List<string>();
        foreach (var line in requirementsFileLines)
        {
            if (string.IsNullOrWhiteSpace(line))
            {
                continue;
            }

            // Only the text before the first of these characters is kept, so further specifiers
            // and environment markers are dropped.
            var separatedByComma = new[] { line.Split(new[] { ',', ';', '&', '|' })[0] };
            foreach (var sub in separatedByComma)
            {
                if (string.IsNullOrWhiteSpace(sub))
                {
                    continue;
                }

                var parentheses = sub.Replace("(", string.Empty);
                lines.Add(parentheses.Trim());
            }
        }

        var linesWithoutVersions = new List<string>();
        foreach (var line in lines)
        {
            if (string.IsNullOrWhiteSpace(line))
            {
                continue;
            }

            // Everything from the first operator character, "[", "@" or "#" onward is removed, "_"
            // becomes "-", and the result is lowercased. Pieces that begin with an operator
            // produce an empty name.
            var withoutVersions = line.Split(new[] { '=', '>', '<', '~', '!', '@', '#', '[' })[0].Replace("_", "-").ToLower().Trim();
            linesWithoutVersions.Add(withoutVersions);
        }

        return linesWithoutVersions;
    }
}

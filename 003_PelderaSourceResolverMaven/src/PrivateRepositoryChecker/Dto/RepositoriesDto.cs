/*
 * Holds the repository URLs that PrivateRepositoryChecker deserializes from JSON; the
 * parameterless constructor starts the list empty rather than null.
 */
using System.Collections.Generic;
using System.Linq;

namespace Peldera.SourceResolver.Maven.PrivateRepositoryChecker.Dto
{
    public class RepositoriesDto
    {
        public RepositoriesDto()
            : this(Enumerable.Empty<string>())
        {
        }

        public RepositoriesDto(IEnumerable<string> repositories)
        {
            Repositories = repositories;
        }

        public IEnumerable<string> Repositories { get; set; }
    }
}

namespace Peldera.SourceResolver.Carthage.Cache
{
    /// <summary>
    /// Class that represet path and file name of pkg files..
    /// </summary>
    public sealed class RepositoryContentDto
    {
        /// <summary>
        /// Constructor for the the RepositoryContentDto.
        /// </summary>
        /// <param name="name">The file name.</param>
        /// <param name="path">The path for that files.</param>
        public RepositoryContentDto(string name, string path)
        {
            // No validation; either value may be null.
            Name = name;
            Path = path;
        }
        
        /// <summary>
        /// The file name.
        /// </summary>
        public string Name { get; }
        
        /// <summary>
        /// The path for that files.
        /// </summary>
        public string Path { get; }
    }
}

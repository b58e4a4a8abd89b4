/*
 * Lists the six file kinds that the hash-calculation methods accept as input.
 */
namespace Peldera.FileHashing.FileHashesCalculator.FileCleaners
{
    public enum FileType
    {
        JavaScript,
        Ruby,
        Jar,
        Python,
        Dll,
        Php
    }
}

/*
 * Name and key given to the bulk-extension license manager when both are present.
 */
namespace Peldera.MysqlInfra
{
    public interface IZlibLicense
    {
        string Name { get; }

        string Key { get; }
    }
}

/*
 * Holds the input message database path, which by default is relative to the working directory.
 */
namespace CalsaBex.CalreroInputStorage.Options;

public class CalreroInputStorageOptions
{
    public const string DefaultDatabasePath = "./saves/save0/config/haginput-input/haginput-input.db";

    public string DatabasePath { get; set; } = DefaultDatabasePath;
}

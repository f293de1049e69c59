/*
 * Holds the string identifier for the concurrency extension grant type.
 */
namespace CalsaBex.Dlc
{
    public static class DlcGrantTypes
    {
        public const string ConcurrencyExtension = "concurrency-extension";
    }
}

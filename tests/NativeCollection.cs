using Xunit;

namespace BGR.Tests
{
    /// <summary>
    /// The native libraries keep global state: their tests run one after another.
    /// </summary>
    [CollectionDefinition(Name)]
    public class NativeCollection
    {
        public const string Name = "Native libraries";
    }
}

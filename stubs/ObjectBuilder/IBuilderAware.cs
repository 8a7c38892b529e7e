// Stand-in for Microsoft.Practices.ObjectBuilder's IBuilderAware (the library is not served): the
// container calls an object implementing it once it is built and before it is torn down.
namespace Microsoft.Practices.ObjectBuilder
{
    /// <summary>
    /// An object that the container tells when it has been built up and when it is torn down.
    /// </summary>
    public interface IBuilderAware
    {
        void OnBuiltUp(string id);

        void OnTearingDown();
    }
}

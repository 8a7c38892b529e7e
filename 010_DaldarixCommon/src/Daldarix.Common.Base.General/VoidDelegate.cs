namespace Daldarix.Common.Base.General
{
    /// <summary>
    /// A method without arguments or result, for dispatcher calls.
    /// </summary>
    public delegate void VoidDelegate();
}

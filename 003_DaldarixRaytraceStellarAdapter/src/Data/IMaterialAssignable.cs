/*
 * Declares a parameterless contract for objects that can refresh their material.
 */
namespace Daldarix.Raytrace.Stellar.Adapter.Data
{
    public interface IMaterialAssignable
    {
        void UpdateMaterial();
    }
}

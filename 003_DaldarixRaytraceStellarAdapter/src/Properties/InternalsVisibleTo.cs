using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Daldarix.Raytrace.Stellar.Adapter.Tests")]

using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("LANLETRA.ProRender.Tests")]

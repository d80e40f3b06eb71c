// Stand-in for Unity's job system: lets the Collections stand-in hand back completed handles.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Unity.Collections")]

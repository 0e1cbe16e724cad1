using System.Runtime.CompilerServices;

// The tests reach the game's internal classes.
[assembly: InternalsVisibleTo("Tests")]

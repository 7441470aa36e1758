using System.Runtime.CompilerServices;

// The tests start at the work behind the licence check, which the add-in keeps internal.
[assembly: InternalsVisibleTo("TorlaRio.Word.Tests")]

using System.Runtime.CompilerServices;

// The test project drives the program's internal classes.
[assembly: InternalsVisibleTo("EaseTalk.Tests")]

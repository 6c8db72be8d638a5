// The tests drive the program's internal classes (DbHelper, SynableOption, ...).
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("EaseTalk.Tests")]

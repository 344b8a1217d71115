using System.Runtime.CompilerServices;

// The tests run the console's internal tasks.
[assembly: InternalsVisibleTo("Lanletec.Core.Client.Tests")]

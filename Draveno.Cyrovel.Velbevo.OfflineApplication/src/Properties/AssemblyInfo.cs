using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("OfflineApplication.Tests")]

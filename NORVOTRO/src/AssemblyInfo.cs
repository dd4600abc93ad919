using System.Windows;
using System.Windows.Markup;
using System.Reflection;
using System.Resources;
using System.Runtime;
using System.Runtime.Versioning;
using System.Runtime.CompilerServices;

[assembly: AssemblyVersion("2.0.14.0")]
[assembly: AssemblyTitle("BEHPovCvg")]
